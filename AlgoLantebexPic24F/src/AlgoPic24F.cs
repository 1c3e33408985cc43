using AlgoFoundation;
using AlgoPhy;
using AlgoBase;
using AlgoSerialDesignTalnorioPic24F;
using DataIO.Logger;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface.Driver;
using ViperExceptions;

using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using ViperException = ViperExceptions.ViperException;
using System.Collections.Generic;
using System;


#pragma warning disable 1591
namespace AlgoLantebexPic24F
{
    #region Job Algo

    /// <summary>
    /// Implements a generic PIC24F class
    /// </summary>
    public class AlgoPic24F : BaseAlgo, IDriverOperationQueue, IDriverJobChecksumOverride
    {
        public AlgoPic24F()
        {
            // The job always starts in ProgrammingVerify mode, with the BCE process unused.
            JobProcessEnum = JobProgVerifyProcessPic24F.ProgrammingVerify;
            JobBceProcessEnum = JobBceProcessPic24F.NoInUse;
            ReleaseStatus = DriverReleaseStatus.Alpha;
            AlgoVersioning = new AlgoVersioning(DriverVersion);
            AlgoPic24FData = new AlgoPic24FData(this);
            this.JobChecksumModeName = "PIC24 Checksum";
        }
        private const string DriverVersion = "MB_3_V03";


       

        #region Common Variables
        public Enum JobBceProcessEnum { get; set; }


        public AlgoPic24FData AlgoPic24FData { get; set; }

        public AlgoPic24FParameters AlgoPic24FParameters { get; set; }
        #endregion

        #region Configurable Variables

        [MemoryRegion("PIC24F")]
        public MemoryRegionV4 ProgramMemory { get; set; }

        [MemoryRegion("PIC24F")]
        public MemoryRegionV4 FlashConfigWords { get; set; }



        [Configurable("FLASH size in Pages", ConfigurationAccess.ReadOnly, "Size of one Page that can be programmed")]
        public uint FlashSizeInPages { get; set; }



        [Configurable("Page Size for Programming Memory in Bytes", ConfigurationAccess.ReadOnly, "Programming Memory Page Size in words.")]
        public uint FlashPageSize { get; set; }




        public UInt16[] ConfigWordMasks { get; set; }


        public uint[] ChecksumConfigMask { get; set; }



        public UInt32 DeviceSpeedHz { get; set; }



        public string ExecCodeBinaryName { get; set; }



        public uint ExecCodeApplicationId { get; set; }



        #endregion

        #region Init Functions
        public override void Init()
        {
        }
        #endregion

        public override string CollectDeviceInfo()
        {
            throw new NotImplementedException();
        }

        #region Driver Queue Functions

        public virtual Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
        {
            throw new NotImplementedException();
        }
        public virtual string CalculateJobChecksum()
        {
            throw new NotImplementedException();
        }
        #endregion

        /// <summary>
        /// The value is fixed in the constructor and used as the checksum mode name.
        /// </summary>
        public string JobChecksumModeName{ get; }
    }

    #endregion

    #region Data

    public class AlgoPic24FData
    {
        public AlgoPic24F Ref;

        private IAlgoFpgaMB3_V03 _api;
        private AlgoPic24FParameters _params;


        public AlgoPic24FData(AlgoPic24F classRef)
        {
            Ref = classRef;
        }


        /// <summary>
        /// This must be called before any other method here, because _api and _params stay null
        /// until then.
        /// </summary>
        public void Init(IAlgoFpgaMB3_V03 api, AlgoPic24FParameters parameters)
        {
            _api = api;
            _params = parameters;
        }


        /// <summary>
        /// Loads the firmware, completes the handshake, and enters standard ICSP with IcspKey at a
        /// fixed 10 MHz. It then returns the raw device ID read from DeviceIdStartAddress, or 0
        /// when SetupInterface, EnterSelectedIcspMode or ReadId reports a failure.
        /// </summary>
        public UInt32 Pic24FContinuityCheck()
        {
            MicroBlazeHandler.LoadByteCode(_params.AlgoSerialDesignPic24F, _api);
            HandshakeWithMbCodeAtStartup();

            // Setup PIC24F Serial Design lib

            bool failed = _params.AlgoSerialDesignPic24F.SetupInterface(10000000, _params.DataMsbFirst);
            // Enter ICSP Mode
            failed |= _params.AlgoSerialDesignPic24F.EnterSelectedIcspMode(_params.IcspKey);

            // Read out the Device Id from inside the 24F.
            UInt32 readDeviceId;
            failed |= _params.AlgoSerialDesignPic24F.ReadId(_params.DeviceIdStartAddress, out readDeviceId);
            return failed ? 0 : readDeviceId;
        }

        private void HandshakeWithMbCodeAtStartup()
        {
            // This first read of address 0x10 is discarded. Only the reads of address 0 decide the
            // handshake.
            uint value = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_DATA, false);

            // The firmware is polled up to 10 times for its startup signature, with no delay
            // between reads. If the signature is missing after the last read, the check below
            // throws.
            for(int i= 0; i < 10; i++)
            {
                value = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_STATUS_WORD, false);
                if(value == AlgoSerialDesignPic24F.MbRegisters.HS_CODE1)
                {
                    break;
                }
            }

            if(value != AlgoSerialDesignPic24F.MbRegisters.HS_CODE1)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, "MicroBlaze - ByteCode did not start up");
            }

            // The firmware is only written to after it reports the startup signature. It must then
            // answer with the second signature, or the handshake fails.
            _api.MBWriteMemory(0xF, AlgoSerialDesignPic24F.MbRegisters.MB_API_COMMAND, false);

            for(int i = 0; i < 10; ++i)
            {
                value = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_STATUS_WORD, false);

                if(value == AlgoSerialDesignPic24F.MbRegisters.HS_CODE2)
                {
                    break;
                }
            }

            if(value != AlgoSerialDesignPic24F.MbRegisters.HS_CODE2)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, "MicroBlaze - ByteCode did not react to initial handshake");
            }
        }

        public void GetDataBuffer(ref byte[] dataBytes, IList<MemoryRange> memoryRanges)
        {
            if (memoryRanges.Count > 0)
            {
                // dataBuffer holds whatever ReadBytes returns. If the stream is shorter than
                // CodeMemoryPageSize * FlashSizeInPages bytes, the copy loop below throws
                // IndexOutOfRangeException.
                byte[] dataBuffer;

                // The stream is rewound so the whole image is read regardless of earlier reads.
                // Disposing the BinaryReader also closes UserDataStream, so the stream cannot be
                // read again afterwards.
                memoryRanges[0].UserDataStream.Position = 0;
                using (BinaryReader br = new BinaryReader(memoryRanges[0].UserDataStream))
                {
                    dataBuffer = br.ReadBytes((int)memoryRanges[0].UserDataStream.Length);
                }

                // This copies exactly CodeMemoryPageSize * FlashSizeInPages bytes. The caller's
                // dataBytes must be at least that long. Only the first memory range is used, and
                // an empty list leaves dataBytes untouched.
                for(int i = 0; i < (_params.CodeMemoryPageSize * _params.FlashSizeInPages); ++i)
                {
                    dataBytes[i] = dataBuffer[i];
                }
            }
        }

        /// <summary>
        /// Calculates the Checksum for the Hexfile
        /// </summary>
        /// <param name="dataBytes">A reference for the data byte array.</param>
        /// <param name="numOfConfigWords">Number of irrelevant configuration words</param>
        /// <param name="skipEndBytes">Empty bytes at the end that should be skipped (e.g. unprogram cells that were not part of programming)</param>
        /// <returns></returns>
        public String CalculateChecksum(ref byte[] dataBytes, uint numOfConfigWords, uint skipEndBytes = 0)
        {
            // Checksum is calculated from all mirrored words in data
            // (i.e. all words that have zero in low byte)
            // Calculation should be done on a word-by-word basis
            //
            // Variables used are:
            // Memory / Data blocks = bytes in each NVM or data memory block
            // Config words = number of 24-bit config words
            // i: counter used for image buffer index
            // sum: Sum of checksum, returned in "checksum"


            uint sum = 0;
            // Config words sit at the end of the image, four bytes each. Example: 4 pages of 1024
            // bytes with 2 config words gives 4096 - 8 = 4088, so the data loop covers bytes
            // 0..4087 and the config words start at 4088.
            uint endOfUsedMemory = _params.CodeMemoryPageSize * _params.FlashSizeInPages - numOfConfigWords * 4;

            // Every fourth byte (index 3, 7, 11, ...) is left out, so only the three low bytes of
            // each four-byte word are summed. The loop bound is unsigned, so a skipEndBytes larger
            // than endOfUsedMemory wraps around, and the loop then reads past the buffer.
            for (int i = 0; i < endOfUsedMemory - skipEndBytes; i++)
            {
                // Skip Buffer May be possible that more data than  a hex file is in the buffer.
                if((i+1)%4 != 0) //Omit any of the 0xFF
                {
                    sum += dataBytes[i];
                }
            }
            // Read Config word and store the valid (checksum related) bits to sum var
            for (int j = 0; j < numOfConfigWords; j++)
            {
                // The masks are read in reverse. Config word j uses mask entry (numOfConfigWords -
                // 1 - j), so the last mask applies to the first word at endOfUsedMemory.
                // ChecksumConfigMask must hold at least numOfConfigWords entries.
                sum += dataBytes[endOfUsedMemory + j * 4] & (_params.ChecksumConfigMask[(numOfConfigWords - 1) - j] & 0x00FF);
                // The high byte of the mask is shifted down to apply to the second byte of the
                // word. The third and fourth bytes of each config word never contribute.
                sum += dataBytes[endOfUsedMemory + j * 4 + 1] & ((_params.ChecksumConfigMask[(numOfConfigWords - 1) - j] & 0xFF00) >> 8);
            }

            // Only the low 16 bits are kept. The uint sum wraps silently, and the result is
            // formatted as exactly four upper-case hex digits, for example "0A3F".
            sum = (sum & 0xFFFF);

            return sum.ToString("X4");
        }
    }

    #endregion

    #region Operation

    /// <summary>
    /// Performs a Chip Erase
    /// </summary>
    public class AlgoPic24FChipErase : IRun
    {
        readonly AlgoPhy.VhdlMB3_V03Api _api;

        bool _enabled;
        private AlgoPic24FParameters _params;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public AlgoPic24FChipErase(AlgoPhy.VhdlMB3_V03Api api, AlgoPic24FParameters parameters)
        {
            _api = api;
            _params = parameters;
        }

        public void Run()
        {
            Logger.Info($"DUT{_params.DutId} - Performing Chip Erase");

            // A true return means the erase failed.
            if (_params.AlgoSerialDesignPic24F.ChipErase())
            {
                throw new ViperException(ErrorCodes.FpgaError, $"Error performing Chip Erase");
            }
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // add in optional validation before and after Operation
            return true;
        }

        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Chip Erase"; }
        }

        /// <summary>
        /// Reported as true, because this step erases the chip.
        /// </summary>
        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            // add in optional test before and after operation
            return false;
        }
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }

    /// <summary>
    /// Performs an entry into Enhanced ICSP Programming Mode
    /// </summary>
    [Serializable]
    public class AlgoPic24FEnterEnhancedIcsp : IRun
    {

        readonly AlgoPhy.VhdlMB3_V03Api _api;
        bool _enabled;
        private AlgoPic24FParameters _params;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

        public AlgoPic24FEnterEnhancedIcsp(AlgoPhy.VhdlMB3_V03Api api, AlgoPic24FParameters parameters)
        {
            _api = api;
            _params = parameters;
        }
        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }
        public void Run()
        {
            Logger.Info("Init MicroBlaze");
            // The byte code must be loaded and the handshake completed before the serial interface
            // is set up. Every later step talks through that firmware.
            MicroBlazeHandler.LoadByteCode(_params.AlgoSerialDesignPic24F, _api);
            HandshakeWithMbCodeAtStartup();

            // A true return from the serial design calls means failure throughout this class. Here
            // the interface is clocked at DeviceSpeedHz and always set to MSB first, whatever
            // DataMsbFirst says.
            var status = _params.AlgoSerialDesignPic24F.SetupInterface(_params.DeviceSpeedHz, true);
            if (status)
            { 
                throw new ViperException(ErrorCodes.CommunicationsError, $"Setup Interface Error - Interface was not initialized correctly - Status: {status:X}");
            }

            status = _params.AlgoSerialDesignPic24F.EnterSelectedIcspMode(_params.EnhancedIcspKey);
            if(status)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, $"Enter Enhanced ICSP Error - Device did not successfully enter Enhanced ICSP mode - Status: {status:X}");
            }

            uint sanityCheckResult;
            // The sanity check runs only after Enhanced ICSP entry succeeds. Both its status and
            // the exact value it returns must match, or the step fails.
            status = _params.AlgoSerialDesignPic24F.SanityCheck(out sanityCheckResult);

            if(status)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, "Sanity Check Error - Device did not successfully complete sanity check");
            }
            else if(sanityCheckResult != 0x10000002)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, $"Sanity Check Error - Returned sanity check value did not match expected sanity check value - Expected: 0x10000002, Actual: 0x{sanityCheckResult:X}");
            }

			uint programExecId;
            status = _params.AlgoSerialDesignPic24F.ReadProgExecId(out programExecId);

            if (status)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, $"Program Executive Id Check Error - Device did not successfully read the id");
            }
            else if ((programExecId & 0xFF) != _params.ExecCodeApplicationId)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, $"Program Executive Id Check Error - Returned id value did not match expected id value - Expected: 0x{_params.ExecCodeApplicationId:X2}, Actual: 0x{programExecId:X2}");
            }

        }

        private void HandshakeWithMbCodeAtStartup()
        {
            Logger.Info($"Serial --- Init ByteCode Done.");
            uint value;
            // This read of address 0x10 is discarded. The polling below reads address 0 only.
            value = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_DATA, false);

            // The firmware gets at most 10 polls, with no delay between them, to report its
            // startup signature. Each value read is logged.
            for (int i = 0; i < 10; i++)
            {
                value = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_STATUS_WORD, false);
                Logger.Info($"Serial --- Check if ByteCode is running 1st HS: 0x{value:X8}");
                if (value == AlgoSerialDesignPic24F.MbRegisters.HS_CODE1)
                {
                    break;
                }
            }

            if (value != AlgoSerialDesignPic24F.MbRegisters.HS_CODE1)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, "MicroBlaze - ByteCode did not start up");
            }

            // This write is sent only once the first signature was seen. The second loop then
            // waits for the firmware's response.
            _api.MBWriteMemory(0xF, AlgoSerialDesignPic24F.MbRegisters.MB_API_COMMAND, false);

            for (int i = 0; i < 10; ++i)
            {
                value = _api.MBReadMemory(AlgoSerialDesignPic24F.MbRegisters.MB_STATUS_WORD, false);
                Logger.Info($"Serial --- Check if ByteCode is running 2nd HS: 0x{value:X8}");
                if (value == AlgoSerialDesignPic24F.MbRegisters.HS_CODE2)
                {
                    break;
                }
            }

            if (value != AlgoSerialDesignPic24F.MbRegisters.HS_CODE2)
            {
                throw new ViperException(ErrorCodes.CommunicationsError, "MicroBlaze - ByteCode did not react to initial handshake");
            }

            Logger.Info($"Successfully completed handshake");

        }

        public bool Optional
        {
            get { return false; }
        }
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Enter Enhanced ICSP"; }
        }

    
        #region IRun Members

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }
        #endregion
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public byte[] GetData(byte[] dat) { return null; }

        public byte[] PutData(byte[] dat) { return null; }

        public string Get(string msg) { return null; }

        public string Put(string cmd) { return null; }

    }

    /// <summary>
    /// This class holds all parameters for TalnorioPic24F related to handling Hexfiles - relevant information are:
    /// * IcspKey (ie key to be entered on entering ICSP)
    /// * EnhancedIcspKey
    /// * DataMsbFirst (serial communication direction MSBFirst or LSBFirst)
    /// * ProgramMemoryDelay
    /// * EraseDelay
    /// * DeviceIdStartAddress
    /// * ConfigWordStartAddress
    /// * ChipId
    /// * DeviceSpeedHz
    /// * FlashSizeInPages
    /// * CodeMemoryPageSize
    /// </summary>
    [Serializable]
    public class AlgoPic24FParameters
    {
        public AlgoPic24FParameters()
        {
            AlgoRef = null;
            IsDebug = false;
            DutId = 0;
            JobProcess = 0;

            this.AlgoSerialDesignPic24F = null;
        }

        public AlgoPic24F AlgoRef { get; set; }
        public bool IsDebug { get; set; }
        public int DutId { get; set; }
        public int JobProcess { get; set; }

        /// <summary>
        /// A field rather than a property, and null by default. It must be assigned before any
        /// operation runs, since every IRun step calls through it.
        /// </summary>
        public AlgoSerialDesignPic24F AlgoSerialDesignPic24F;
        /// <summary>
        /// Delay needed between streaming data to program memory (in ms, device specific)
        /// </summary>
        public uint ProgramMemoryDelay { get; set; }

        /// <summary>
        /// Large Delay needed between after programming to let programming complete (in ms, device specific)
        /// </summary>
        public uint EraseDelay { get; set; }

        /// <summary>
        /// Start Address of Device ID, read from device config spec.
        /// </summary>
        public uint DeviceIdStartAddress { get; set; }

        /// <summary>
        /// Start Address of Config Words, read from device config spec - 0x7FFF8.
        /// </summary>
        public uint ConfigWordsStartAddress { get; set; }

        public uint[] ConfigWordMasks { get; set; }


        public uint[] ConfigWordBlank { get; set; }
        public UInt16 ConfigWordProtectionMask { get; set; }

        /// <summary>
        /// If Raise Vpp should be executed before or after the Hold Pin check. Determines direction of logic for status reporting.
        /// </summary>
        public bool RaiseVppFirst { get; set; }

        /// <summary>
        /// Device ID mask.
        /// </summary>
        public uint DeviceIdMask { get; set; }

        /// <summary>
        /// This defines the length of the command packages sent over to the PIC.
        /// </summary>
        public uint CommandBitLength { get; set; }

        /// <summary>
        /// Length of data output after a command.
        /// </summary>
        /// <value>The length of the data.</value>
        public uint DataBitLength { get; set; }

        /// <summary>
        /// Program Memory mask.
        /// </summary>
        public uint ProgramMemoryMask { get; set; }

        /// <summary>
        /// True if the data is transmitted MSB first.
        /// </summary>
        public bool DataMsbFirst { get; set; }

        /// <summary>
        /// True if this devices requires an address when sending a Reset command.
        /// </summary>
        public bool ResetCommandUsesAddress { get; set; }
        /// <summary>
        /// ICSP mode key.
        /// </summary>
        public uint IcspKey { get; set; }

        public uint EnhancedIcspKey { get; set; }

        /// <summary>
        /// True if this device uses byte addressing.
        /// </summary>
        public bool UsesByteAddressing { get; set; }

       
        /// <summary>
        /// Device interface speed frequency in Hz.
        /// </summary>
        public UInt32 DeviceSpeedHz { get; set; }


        //Chip ID
        public byte[] ChipId { get; set; }
        public uint ApplicationIdAddress { get; set; }
        public uint ProgrammingExecutiveAppId { get; set; }



        public string ExecCodeBinaryName { get; set; }



        public uint ExecCodeApplicationId { get; set; }



        public uint FlashSizeInPages { get; set; }


        public uint CodeMemoryPageSize { get; set; }



        public uint[] ChecksumConfigMask { get; set; }

    }

    /// <summary>
    /// Performs a Power Down to remove power from the device.
    /// </summary>
    [Serializable]
    public class AlgoPic24FPowerDown : IRun
    {
        readonly AlgoPhy.VhdlMB3_V03Api _api;

        bool _enabled;
        private AlgoPic24FParameters _parameters;

        public bool DeviceProgrammingSuccessful { get; set; }

        public AlgoPic24FPowerDown(AlgoPhy.VhdlMB3_V03Api api, AlgoPic24FParameters parameters)
        {
            _api = api;
            _enabled = true;
            _parameters = parameters;
        }

        public void Run()
        {
            // EX8 and EX9 are driven low first. After 10 ms EX3 goes low, and after another 1 ms
            // the supplies are cut in the order Vcc, Vpp, Vio.
            _api.SetPin("EX8", false);
            _api.SetPin("EX9", false);
            System.Threading.Thread.Sleep(10);
            _api.SetPin("EX3", false);
            System.Threading.Thread.Sleep(1);
            _api.VccPowerDown();
            _api.VppPowerDown();
            _api.VioPowerDown();
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            return true;
        }

        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Power Down"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            return false;
        }
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }


    }

    /// <summary>
    /// Performs a Power Up to add power to the device.
    /// </summary>
    [Serializable]
    public class AlgoPic24FPowerUp : IRun
    {
        private AlgoPic24FParameters _parameters;
        readonly AlgoPhy.VhdlMB3_V03Api _api;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();


        /// <summary>
        /// VCC Voltage (V)
        /// </summary>
        public float VccVoltage { get; set; }

        /// <summary>
        /// Vio Voltage (V)
        /// </summary>
        public float VioVoltage { get; set; }

        private bool _enabled = true;

        public AlgoPic24FPowerUp(AlgoPhy.VhdlMB3_V03Api api, AlgoPic24FParameters parameter)
        {
            // Both rails default to 3.3 V until the properties are set.
            VccVoltage = 3.3f;
            VioVoltage = 3.3f;
            _api = api;
            _parameters = parameter;
        }

        public void Run()
        {
            // All three pins start low. Vio and Vpp are raised, and Vcc comes up only after a 50
            // ms pause.
            _api.SetPin("EX3", false);
            _api.SetPin("EX8", false);
            _api.SetPin("EX9", false);

            _api.VioPowerUp(VioVoltage);
            _api.VppPowerUp();
            System.Threading.Thread.Sleep(50);
            _api.VccPowerUp(VccVoltage);
        }

        public bool Validate(Collection<DriverValidationError> errors)
        {
            // add in optional validation before and after Operation
            return true;
        }

        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Power Up"; }
        }

        public bool ModifiesDevice
        {
            get { return true; }
        }

        public bool RunSerial
        {
            get { return false; }
        }
        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            // add in optional test before and after operation
            return false;
        }
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }
    }


    /// <summary>
    /// Stores an execution code object accessible from run
    /// </summary>
    [Serializable]
    public class AlgoPic24FProgramExec : IRun
    {

        readonly AlgoPhy.VhdlMB3_V03Api _api;

        bool _enabled;
        private AlgoPic24FParameters _params;
        protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();
        public byte[] buffer;

        public enum ExecCode
        {
            RIPE_01b_000033,
            RIPE_01c_000032,
            RIPE_01b_000028
        }


        /// <summary>
        /// If no selection is given, RIPE_01c_000032 is used. Unknown enum values fall back to the
        /// same image.
        /// </summary>
        public AlgoPic24FProgramExec(AlgoPhy.VhdlMB3_V03Api api, AlgoPic24FParameters parameters, ExecCode selection = ExecCode.RIPE_01c_000032)
        {
            _api = api;
            _params = parameters;

            switch (selection)
            {
                case ExecCode.RIPE_01c_000032:
                    this.buffer = Properties.Resources.RIPE_01c_000032;
                    break;

                case ExecCode.RIPE_01b_000033:
                    this.buffer = Properties.Resources.RIPE_01b_000033;
                    break;

                case ExecCode.RIPE_01b_000028:
                    this.buffer = Properties.Resources.RIPE_01b_000028;
                    break;
                    
                default:
                    this.buffer = Properties.Resources.RIPE_01c_000032;
                    break;
            }
        }


        public bool Validate(Collection<DriverValidationError> errors)
        {
            // add in optional validation before and after Operation
            return true;
        }

        public void Run()
        {
            // The executive image is placed in DRAM at 0x100000 before erase and program run. The
            // program step below runs after this write.
            _api.MBWriteDRAM(this.buffer, 0x100000);

            // Erase Executive Code Memory Space
            if (_params.AlgoSerialDesignPic24F.EraseExecutiveCodeMemory())
            {
                throw new ViperException(ErrorCodes.CommunicationsError, "Erase Error - Unable to erase executive memory space");
            }

            // Program Executive Code Memory Space
            if (_params.AlgoSerialDesignPic24F.ProgramProgrammingExecutive())
            {
                throw new ViperException(ErrorCodes.NvmError, "Program Error - Unable to program executive memory space");
            }

            UInt32 readAppId;
            if (_params.AlgoSerialDesignPic24F.ReadAppId(_params.ApplicationIdAddress, out readAppId))
            {
                throw new ViperException(ErrorCodes.UnlockError, "Read Error - Unable to read executive memory application id");
            }
            else
            {
                // An ID of zero is reported separately from a mismatch. The message ties a zero
                // read to code protection.
                if (readAppId == 0)
                {
                    throw new ViperException(ErrorCodes.VerificationError, $"Verify ID Error - Executive memory application id is zero - Read Value: 0x{readAppId:X8} - If GPC bit is set device is code-protected and cannot be read");
                }
                else if (_params.ExecCodeApplicationId != readAppId)
                {
                    throw new ViperException(ErrorCodes.VerificationError, $"Verify ID Error - Executive memory application id does not match - Expected: 0x{_params.ExecCodeApplicationId:X8}, Actual: 0x{readAppId:X8}");
                }
            }

            // Verify Executive Code Memory Space
            if (_params.AlgoSerialDesignPic24F.VerifyProgrammingExecutive())
            {
                throw new ViperException(ErrorCodes.VerificationError, "Verify Error - Actual value in executive memory does not match expected");
            }
        }

        public bool Optional
        {
            get { return false; }
        }

        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        public string Name
        {
            get { return "Programming Executive"; }
        }

        public bool ModifiesDevice
        {
            get { return false; }
        }

        public bool RunSerial
        {
            get { return false; }
        }

        public virtual bool Test(Collection<DriverValidationError> errors)
        {
            // add in optional test before and after operation
            return false;
        }
        public byte[] GetData(byte[] dat)
        {
            return null;
        }

        public byte[] PutData(byte[] dat)
        {
            return null;
        }

        public string Get(string msg)
        {
            return null;
        }

        public string Put(string cmd)
        {
            return null;
        }


    }


    #endregion
}
#pragma warning restore 1591
