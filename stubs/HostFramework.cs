// Stand-in for the device-programmer host framework (AlgoFoundation, ViperExceptions, DataIO.Logger,
// AlgoBase, AlgoPhy, DataIO.Viper.DriverBase and DataIO.Viper.DriverInterface). It is not the
// framework's code: it holds only the types and members that the driver, the example host and the
// tests call, written from those callers, so that the driver builds and runs without the host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoFoundation
{
    public enum ErrorCodes
    {
        CommunicationsError,
        FpgaError,
        NvmError,
        UnlockError,
        VerificationError,
        InvalidDriver,
        AlgoErrorDebugOperation,
        PROGRAM_ERROR,
        VERIFICATION_ERROR,
        READ_ERROR,
        Internal_Tool_Error,
        Erasing_Error,
        Read_Config_Failed,
        HARDWARE_ERROR,
        DEVICE_ID_ERROR
    }

    public enum ManufacturerList
    {
        Microchip
    }
}

namespace ViperExceptions
{
    public class ViperException : Exception
    {
        public ViperException(ErrorCodes errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ErrorCodes ErrorCode { get; }
    }
}

namespace DataIO.Logger
{
    public class DAIOLogger
    {
        /// <summary>
        /// Writes the line to the console; the arguments fill the message's {0}, {1}, ... places.
        /// </summary>
        public void Info(string message, params object[] args)
        {
            Console.WriteLine(args.Length == 0 ? message : string.Format(message, args));
        }
    }

    public static class DAIOLogManager
    {
        public static DAIOLogger GetCurrentClassLogger()
        {
            return new DAIOLogger();
        }
    }
}

namespace AlgoPhy
{
    public class FpgaDesign
    {
        public static DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
    }

    public enum VoltageLevels
    {
        Vdd_3_3V
    }

    public class MbApiResponse
    {
        public bool Fail { get; set; }
        public string ResponseString { get; set; }
    }

    /// <summary>
    /// A program for the programmer's embedded processor.
    /// </summary>
    public interface IMicroBlaze
    {
        byte[] GetByteCode();
    }

    /// <summary>
    /// The register interface of the embedded processor in the programmer's FPGA.
    /// </summary>
    public interface IAlgoFpgaMB3_V03
    {
        uint MBReadMemory(uint address, bool extra);
        void MBWriteMemory(uint data, uint address, bool extra);

        /// <summary>
        /// Loads a program into the embedded processor; a non-empty one starts it.
        /// </summary>
        void LoadProgram(byte[] byteCode);
    }
}

namespace AlgoBase
{
    public class AlgoVersioning
    {
        public AlgoVersioning(string version)
        {
        }
    }

    /// <summary>
    /// The base of every driver the host loads: identity, regions, operations and the checks the
    /// host runs.
    /// </summary>
    public abstract class BaseAlgo
    {
        public Enum JobProcessEnum { get; set; }
        public DriverReleaseStatus ReleaseStatus { get; set; }
        public AlgoVersioning AlgoVersioning { get; set; }

        public string Name { get; set; }
        public string DriverFeature { get; set; }
        public string Keywords { get; set; }
        public string MemorySize { get; set; }
        public string DeviceMenuName { get; set; }
        public string PartNamesString { get; set; }
        public string DevicePackage { get; set; }
        public string AdapterListString { get; set; }
        public string FootNotes { get; set; }

        public int AlgoTypeVersion { get; set; }
        public int Version { get; set; }
        public int AlgoFlavor { get; set; }

        public ManufacturerList Manufacturer { get; set; }
        public VoltageLevels IoVoltageLevels { get; set; }
        public uint DeviceId { get; set; }
        public byte[] ChipId { get; set; }
        public ulong DriverId { get; set; }
        public string[] PinResourceFilter { get; set; }

        public int DutId { get; set; }
        public object FpgaApi { get; set; }
        public VhdlMB3_V03Api FpgaApiMb3V03 { get; set; }

        public List<string> AdapterIds { get; set; }
        public List<string> PartNames { get; set; }

        public List<MemoryRegionV4> MemoryRegions { get; } = new List<MemoryRegionV4>();
        public List<IRun> PreRegionOperations { get; } = new List<IRun>();
        public List<IRun> PreRegionOperationsSet2 { get; } = new List<IRun>();
        public List<IRun> PostRegionOperations { get; } = new List<IRun>();
        public List<IRun> PostRegionOperationsSet2 { get; } = new List<IRun>();
        public IRun EraseOperation { get; set; }
        public IRun PowerUp { get; set; }
        public IRun PowerDown { get; set; }

        /// <summary>
        /// The job image, as the host hands it in.
        /// </summary>
        public IList<MemoryRange> MemoryRanges { get; } = new List<MemoryRange>();

        /// <summary>
        /// Packs the four into one number: the device ID in the upper 32 bits, then the version in
        /// 16 bits, the type version and the flavour in 8 bits each.
        /// </summary>
        public static ulong CalculateDriverId(uint deviceId, int version, int algoTypeVersion, int algoFlavor)
        {
            return ((ulong)deviceId << 32) | ((ulong)(ushort)version << 16) | ((ulong)(byte)algoTypeVersion << 8) | (byte)algoFlavor;
        }

        public List<string> CreateAdapterListFromAdapterString(string adapters)
        {
            return new List<string>(adapters.Split(','));
        }

        public List<string> CreatePartNamesListFromPartNamesString(string partNames)
        {
            return new List<string>(partNames.Split(','));
        }

        /// <summary>
        /// Lets every operation of the lists add its errors; true when any error was added.
        /// </summary>
        public bool ValidateOperations(ref Collection<DriverValidationError> errors, params List<IRun>[] operationLists)
        {
            int before = errors.Count;
            foreach (List<IRun> operations in operationLists)
            {
                foreach (IRun operation in operations)
                {
                    operation.Validate(errors);
                }
            }
            return errors.Count > before;
        }

        public virtual bool Validate(ref Collection<DriverValidationError> errors)
        {
            return false;
        }

        public virtual bool DoContinuityTest()
        {
            return false;
        }

        public virtual bool DoEmptySocketTest()
        {
            return false;
        }

        public abstract void Init();

        public abstract string CollectDeviceInfo();
    }
}

namespace DataIO.Viper.DriverBase.Driver
{
    /// <summary>
    /// A memory region of the device: numberOfBlocks blocks of blockSize bytes at memoryMapOffset in
    /// the job image, with the operations that work on it.
    /// </summary>
    public class MemoryRegionV4 : IMemoryRegion
    {
        public MemoryRegionV4(string name, long numberOfBlocks, long blockSize, long firstBlock, byte blankValue, long minSubRangeSize, bool readOnly, long memoryMapOffset, IDictionary<string, string> regionFeature)
        {
            Name = name;
            NumberOfBlocks = numberOfBlocks;
            BlockSize = blockSize;
            MemoryMapOffset = memoryMapOffset;
        }

        public string Name { get; }
        public long NumberOfBlocks { get; }
        public long BlockSize { get; }
        public long MemoryMapOffset { get; }

        public ArrayList Operations { get; } = new ArrayList();
        public ArrayList BlankCheckOperation { get; } = new ArrayList();
    }
}

namespace DataIO.Viper.DriverInterface.Driver
{
    public interface IRun
    {
        string Name { get; }
        void Run();
        bool Validate(Collection<DriverValidationError> errors);
    }

    public interface IDriverOperationQueue
    {
        Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions);
    }

    public interface IDriverJobChecksumOverride
    {
        string CalculateJobChecksum();
        string JobChecksumModeName { get; }
    }

    public enum DriverOperationType
    {
        StartAction,
        Erase,
        Program,
        Verify,
        Read
    }

    public enum ExecutionFlowType
    {
        Execute,
        Read
    }

    public enum DriverReleaseStatus
    {
        Alpha,
        DevReleaseSet
    }

    /// <summary>
    /// One step of a job: an operation to run, or a region step over the given regions.
    /// </summary>
    public class DriverOperation
    {
        public DriverOperation(DriverOperationType operationType, IRun operation, int[] regions)
        {
            OperationType = operationType;
            Operation = operation;
            Regions = regions;
        }

        public DriverOperationType OperationType { get; }
        public IRun Operation { get; }
        public int[] Regions { get; }
    }

    [Serializable]
    public class DeviceParameters<T1, T2>
    {
        public DeviceParameters(T1 count, T2 resource)
        {
            Count = count;
            Resource = resource;
        }

        public T1 Count { get; }
        public T2 Resource { get; }
    }

    public struct FlashResource
    {
    }

    public class DriverValidationError
    {
        public DriverValidationError(int reason, string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    /// <summary>
    /// NumberOfSlices slices of SliceSize bytes, starting at slice SliceOffset, in Data.
    /// </summary>
    public interface IMultiSlice
    {
        long Length { get; }
        long NumberOfSlices { get; }
        long SliceOffset { get; }
        byte[] Data { get; }
    }

    public interface IMemoryRegion
    {
    }

    /// <summary>
    /// A region operation that takes the image from the host, slice by slice.
    /// </summary>
    public interface IConsumeDataV3
    {
        string Name { get; }
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void BeginWrite(IMultiSlice slice);
        void EndWrite(IMultiSlice slice);
        void EndRange(int[] rangeCrc);
    }

    /// <summary>
    /// A region operation that hands the device's contents to the host, slice by slice.
    /// </summary>
    public interface IProduceDataV3
    {
        long SliceSize { get; }
        void BeginRange(IMemoryRegion region, long startSliceIndex);
        void Read(IMultiSlice dataSlice);
        void EndRange(int[] rangeCrc);
    }

    public interface IRepeatDataV3
    {
    }

    public interface IRegionValidation
    {
        bool Validate(ref Collection<DriverValidationError> errors);
    }

    public class MemoryRange
    {
        public Stream UserDataStream { get; set; }
    }

    public enum ConfigurationAccess
    {
        ReadOnly,
        ReadWrite = 300
    }

    public enum ConfigurationPresentation
    {
        HexString = 17
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigurableAttribute : Attribute
    {
        public ConfigurableAttribute(string name, ConfigurationAccess access, string description)
        {
        }

        public ConfigurableAttribute(string name, ConfigurationAccess access, string description, string owner, ConfigurationPresentation presentation)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class MemoryRegionAttribute : Attribute
    {
        public MemoryRegionAttribute(string family)
        {
        }
    }
}

namespace DataIO.Viper.DriverInterface.Driver.SpecialFeature
{
    /// <summary>
    /// A piece of the job image (length bytes at address) that the driver reads, such as a
    /// configuration word; the host fills its data from the image.
    /// </summary>
    public class ImageSpecialFeature
    {
        private readonly ImageSpecialFeatureData _data;

        public ImageSpecialFeature(uint mask, long address, int length)
        {
            Mask = mask;
            Address = address;
            Length = length;
            _data = new ImageSpecialFeatureData { Data = new byte[length] };
        }

        public uint Mask { get; }
        public long Address { get; }
        public int Length { get; }

        public ImageSpecialFeatureData GetData()
        {
            return _data;
        }
    }

    public class ImageSpecialFeatureData
    {
        public byte[] Data { get; set; }
    }
}
