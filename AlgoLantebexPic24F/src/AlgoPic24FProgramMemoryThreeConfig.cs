using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using AlgoBase;
using AlgoFoundation;
using AlgoPhy;
using DataIO.Logger;
using DataIO.Viper.DriverBase;
using DataIO.Viper.DriverBase.Driver;
using DataIO.Viper.DriverInterface;
using DataIO.Viper.DriverInterface.Driver;
using DataIO.Viper.DriverInterface.Driver.SpecialFeature;
using ViperExceptions;

namespace AlgoLantebexPic24F
{
    public class AlgoPic24FProgramMemoryThreeConfig : MemoryRegionV4, IRegionValidation
    {
        private AlgoPic24FParameters _parameters;

        /// <summary>
        /// Length of Option Bytes
        /// </summary>
        protected static long _optionByteLength;

        [Configurable("Configuration Word 1", ConfigurationAccess.ReadWrite, "Configuration Word 1", "TALNORIO", ConfigurationPresentation.HexString)]
        public ImageSpecialFeature ConfigWord1 { get; set; }

        [Configurable("Configuration Word 2", ConfigurationAccess.ReadWrite, "Configuration Word 2", "TALNORIO", ConfigurationPresentation.HexString)]
        public ImageSpecialFeature ConfigWord2 { get; set; }

        [Configurable("Configuration Word 3", ConfigurationAccess.ReadWrite, "Configuration Word 3", "TALNORIO", ConfigurationPresentation.HexString)]
        public ImageSpecialFeature ConfigWord3 { get; set; }

        /// <summary>
        /// Program memory region with three configuration words at its end
        /// </summary>
        /// <param name="name"></param>
        /// <param name="memoryMapOffset"></param>
        /// <param name="numberOfWriteBlocks"></param>
        /// <param name="minSubRangeSize"></param>
        /// <param name="regionFeature"></param>
        /// <param name="api"></param>
        /// <param name="parameters"></param>
        /// <param name="configWordMasks"></param>
        public AlgoPic24FProgramMemoryThreeConfig(string name, long memoryMapOffset, long numberOfWriteBlocks, long minSubRangeSize, IDictionary<string, string> regionFeature, VhdlMB3_V03Api api, AlgoPic24FParameters parameters, uint[] configWordMasks)
            : base(name, numberOfWriteBlocks, minSubRangeSize, 0, 0xff, minSubRangeSize, false, memoryMapOffset, regionFeature)
        {
            // This field is static, so every instance shares it. Each constructor sets it back to
            // 12 before the address below uses it.
            _optionByteLength = 12;

            _parameters = parameters;

            // The three words sit in the last 12 bytes of the region. For example, offset 0, 256
            // blocks of 0x100 bytes gives 0x10000 - 12 = 0xFFF4.
            long configAddr = memoryMapOffset + numberOfWriteBlocks * minSubRangeSize - _optionByteLength;

            // Word 1 takes the highest four bytes and Word 3 the lowest, so the words run in
            // reverse order of address.
            ConfigWord1 = new ImageSpecialFeature(configWordMasks[0], configAddr + 8, 4);
            ConfigWord2 = new ImageSpecialFeature(configWordMasks[1], configAddr + 4, 4);
            ConfigWord3 = new ImageSpecialFeature(configWordMasks[2], configAddr, 4);

            Operations.Add(new AlgoPic24FWriteProgramMemory(api, parameters, memoryMapOffset));
            Operations.Add(new AlgoPic24FReadProgramMemory(api, parameters, memoryMapOffset));
            Operations.Add(new AlgoPic24FVerifyProgramMemory(api, parameters, memoryMapOffset));
            BlankCheckOperation.Add(new AlgoPic24FBlankCheckProgramMemory(api, parameters, memoryMapOffset));
        }

        #region Validation
        public bool Validate(ref Collection<DriverValidationError> errors)
        {
            bool error = false;

            // The array has four slots, but only the first three are filled and read.
            var configWord = new ImageSpecialFeature[4];
            configWord[0] = ConfigWord1;
            configWord[1] = ConfigWord2;
            configWord[2] = ConfigWord3;

            for (int i = 0; i < 3; i++)
            {
                uint temp = 0;
                for (int j = 0; j < 4; j++)
                {
                    temp <<= 8;
                    // The four bytes are built up from Data[3] down to Data[0], so Data[3] lands
                    // in the top byte. Bytes 01 02 03 04 give 0x04030201.
                    temp += configWord[i].GetData().Data[3 - j];
                }

                // Only bits outside the mask are checked. They must match the blank value, and
                // bits inside the mask may take any value.
                if ((temp & ~_parameters.ConfigWordMasks[i]) != (_parameters.ConfigWordBlank[i] & ~_parameters.ConfigWordMasks[i]))
                {
                    errors.Add(new DriverValidationError(200,
                                                         $"Invalid value in Configuration Word {i + 1} - Configuration Word mask is: 0x{_parameters.ConfigWordMasks[i]:X8}. Current Value: 0x{temp:X8}"));
                    error = true;
                }
            }

            // A verify-only job cannot read a code-protected part, so this fails validation too.
            if (Convert.ToInt32(_parameters.AlgoRef.JobProcessEnum) == (int)JobProgVerifyProcessPic24F.VerifyOnly &&
                (ConfigWord1.GetData().Data[1] & 0x20) != 0x20)
            {
                errors.Add(new DriverValidationError(200,
                                                     "Invalid Value in Configuration Word 1 - GPC bit cannot be set for a verify only operation (External reads are disabled)"));
                error = true;
            }

            // The method returns true when a word has bits outside its mask that differ from
            // blank, or when a verify-only job meets code protection.
            return error;
        }
        #endregion

        /// <summary>
        /// This is the program memory region write operation.
        /// </summary>
        [Serializable]
        public class AlgoPic24FWriteProgramMemory : IConsumeDataV3
        {
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

            private AlgoPic24FParameters _params;
            private VhdlMB3_V03Api _api;
            private bool _enabled = true;
            private long _memoryMapOffset;


            /// <summary>
            /// This is the standard constructor. It takes in the driver interface the operation will use, the device parameters
            /// and the memory map offset.
            /// </summary>
            /// <param name="api">The hardware api to use when communicating with the device.</param>
            /// <param name="parameters">The device handler which will be needed to determine various information about the device.</param>
            /// <param name="memoryMapOffset">The amount added or subtracted from the start of the memory region to any slice address (e.g. slice data, bytecode data, etc)</param>
            public AlgoPic24FWriteProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
            {
                _params = parameters;
                _api = api;
                _memoryMapOffset = memoryMapOffset;
            }

            /// <summary>
            /// A slice is one code-memory page, and every address here is built from a slice index
            /// times this size.
            /// </summary>
            public long SliceSize => _params.CodeMemoryPageSize;

            public void BeginWrite(IMultiSlice slice)
            {
                Logger.Info($"DUT{_params.DutId} **** PIC24F WRITE **** - Length: 0x{slice.Length:X8}, NumOfSlice: 0x{slice.NumberOfSlices:X8}, SliceOffset: 0x{slice.SliceOffset:X8}");

                // The device address is the region offset plus the slice index times the page
                // size, cast to 32 bits. This is the byte address, with no halving.
                _params.AlgoSerialDesignPic24F.StartProgramDma((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);
            }

            public void EndWrite(IMultiSlice slice)
            {
                Logger.Info($"DUT{_params.DutId} - PROGRAM - Program Memory - EndWrite: Size: 0x{(uint)slice.NumberOfSlices:X8}, Offset: 0x{(uint)slice.SliceOffset:X8} - BufferSize: 0x{(uint)slice.Length:X8}");

                // This must use the same address and length that BeginWrite started the DMA with.
                // A failed response stops the job with a program error.
                MbApiResponse response = _params.AlgoSerialDesignPic24F.WaitForDmaOperation((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);

                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.PROGRAM_ERROR, "Flash Program Error - !!! - Response: " + response.ResponseString);
                }
            }

            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
            }

            public void EndRange(int[] rangeCrc)
            {
            }

            public bool Validate(Collection<DriverValidationError> errors)
            {
                // This operation adds no validation errors of its own.
                return false;
            }

            public bool Optional => true;
            public bool Enabled { get => _enabled; set { _enabled = value; } }
            public string Name => "Program";
            public bool ModifiesDevice => true;

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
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
        /// This is the program memory verify operation.
        /// </summary>
        [Serializable]
        public class AlgoPic24FVerifyProgramMemory : IConsumeDataV3
        {
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

            private AlgoPic24FParameters _params;
            private VhdlMB3_V03Api _api;
            private bool _enabled = true;
            private long _memoryMapOffset;

            /// <summary>
            /// This is the standard constructor. It takes in the driver interface the operation will use, the device parameters
            /// and the memory map offset.
            /// </summary>
            /// <param name="api">The hardware api to use when communicating with the device.</param>
            /// <param name="parameters">The device handler which will be needed to determine various information about the device.</param>
            /// <param name="memoryMapOffset">The amount added or subtracted from the start of the memory region to any slice address (e.g. slice data, bytecode data, etc)</param>
            public AlgoPic24FVerifyProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
            {
                _params = parameters;
                _api = api;
                _memoryMapOffset = memoryMapOffset;
            }

            public long SliceSize => _params.CodeMemoryPageSize;

            public void BeginWrite(IMultiSlice slice)
            {
                // Verify and read halve the byte address before passing it on, while program and
                // wait pass it unhalved. Keep each call as it is.
                MbApiResponse response = _params.AlgoSerialDesignPic24F.StartVerifyDma((uint)((_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)) / 2), (uint)slice.Length);

                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.VERIFICATION_ERROR, "Verify Memory Error - " + response.ResponseString);
                }
            }


            public void EndWrite(IMultiSlice slice)
            {
                Logger.Info($"DUT{_params.DutId} - Verify - Verify Memory - EndWrite: Size: 0x{(uint)slice.NumberOfSlices:X8}, Offset: 0x{(uint)slice.SliceOffset:X8} - BufferSize: 0x{(uint)slice.Length:X8}");

                // The wait takes the unhalved address, even though the start call above took half
                // of it.
                MbApiResponse response = _params.AlgoSerialDesignPic24F.WaitForDmaOperation((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);

                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.VERIFICATION_ERROR, "Verify Memory Error - !!! - Response: " + response.ResponseString);
                }
            }

            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
            }

            public void EndRange(int[] rangeCrc)
            {
            }

            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public bool Optional => true;
            public bool Enabled { get => _enabled; set { _enabled = value; } }
            public string Name => "Verify";
            public bool ModifiesDevice => false;

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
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
        /// This is the program memory read operation.
        /// </summary>
        [Serializable]
        public class AlgoPic24FReadProgramMemory : IProduceDataV3
        {
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

            private AlgoPic24FParameters _params;
            private VhdlMB3_V03Api _api;
            private bool _enabled = true;
            private long _memoryMapOffset;

            public long SliceSize => _params.CodeMemoryPageSize;

            /// <summary>
            /// This is the standard read operation constructor. It stores the driver interface, the device parameters
            /// and the memory map offset that the operation will need to use.
            /// </summary>
            /// <param name="api">The hardware api to use when communicating with the device.</param>
            /// <param name="parameters">The device handler which will be needed to determine various information about the device.</param>
            /// <param name="memoryMapOffset">The amount added or subtracted from the start of the memory region to any slice address (e.g. slice data, bytecode data, etc)</param>
            public AlgoPic24FReadProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
            {
                _api = api;
                _params = parameters;
                _memoryMapOffset = memoryMapOffset;
            }

            /// <summary>
            /// Reads the slice from the device into the slice data using the serial read.
            /// </summary>
            /// <param name="dataSlice">The slice that receives the read data.</param>
            public void Read(IMultiSlice dataSlice)
            {
                Logger.Info($"DUT{_params.DutId}  ****  PIC24F Read  ****  - Length: 0x{dataSlice.Length:X}, NumOfSlices: 0x{dataSlice.NumberOfSlices:X}, SliceOffset: 0x{dataSlice.SliceOffset:X}");

                // The read fills dataSlice.Data directly, and any failed response throws a read
                // error.
                MbApiResponse response = _params.AlgoSerialDesignPic24F.StartReadDma((uint)((_memoryMapOffset + (dataSlice.SliceOffset * _params.CodeMemoryPageSize)) / 2), (uint)dataSlice.Length, dataSlice.Data);

                if (response.Fail)
                {
                    throw new ViperException(ErrorCodes.READ_ERROR, "Read Code Memory Error - Response: " + response.ResponseString);
                }
            }

            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                Logger.Info("   DUT{0}  ****   PIC24F Read - Flash  - Begin Range ****", _params.DutId);
            }

            public void EndRange(int[] rangeCrc)
            {
                Logger.Info("   DUT{0}  ****   PIC24F Read - Flash  - End Range ****", _params.DutId);
            }

            public bool Optional => true;
            public bool Enabled { get => _enabled; set { _enabled = value; } }
            public string Name => "Read";
            public bool ModifiesDevice => false;

            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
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
        /// This is the program memory blank check operation.
        /// </summary>
        [Serializable]
        public class AlgoPic24FBlankCheckProgramMemory : IRepeatDataV3
        {
            protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

            private AlgoPic24FParameters _parms;
            private VhdlMB3_V03Api _api;
            private bool _enabled;
            private long _memoryMapOffset;
            readonly byte[] _buffer;

            /// <summary>
            /// This is the standard constructor. It takes in the driver interface the operation will use, the device parameters
            /// and the memory map offset.
            /// </summary>
            /// <param name="api">The hardware api to use when communicating with the device.</param>
            /// <param name="parameters">The device handler which will be needed to determine various information about the device.</param>
            /// <param name="memoryMapOffset">The amount added or subtracted from the start of the memory region to any slice address (e.g. slice data, bytecode data, etc)</param>
            public AlgoPic24FBlankCheckProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
            {
                _parms = parameters;
                _api = api;
                _enabled = true;
                // The blank pattern is FF FF FF 00: three instruction bytes and the phantom byte.
                _buffer = new byte[4];
                _buffer[0] = 0xFF;
                _buffer[1] = 0xFF;
                _buffer[2] = 0xFF;
                _buffer[3] = 0x00;
                _memoryMapOffset = memoryMapOffset;
            }

            public bool Optional => true;
            public bool Enabled { get => _enabled; set { _enabled = value; } }

            public string Name => "BlankCheck";

            public bool ModifiesDevice => false;

            public long SliceSize { get { return _parms.CodeMemoryPageSize; } }

            /// <summary>
            /// The setter does nothing, so the length is always the four bytes of the pattern.
            /// </summary>
            public long RepeatLength { get => 4; set { } }

            /// <summary>
            /// The setter does nothing, so the same four-byte buffer is always returned.
            /// </summary>
            public byte[] RepeatData { get => _buffer; set { } }

            public void BeginWrite(IMultiSlice slice)
            {
                Logger.Info("   DUT{0}  ****   NEW V3 Style Blank Check Flash - BeginWrite  ****  ", _parms.DutId);
            }

            public void EndWrite(IMultiSlice slice)
            {
                Logger.Info("   DUT{0}  ****   NEW V3 Style Blank Check Flash - EndWrite  ****  ", _parms.DutId);
            }


            public void BeginRange(IMemoryRegion region, long startSliceIndex)
            {
                Logger.Info("   DUT{0}  ****   Serial Blank Check Flash - BeginRange  ****  ", _parms.DutId);
            }

            public void EndRange(int[] rangeCrc)
            {
                Logger.Info("   DUT{0}  ****   Serial Blank Check Flash - EndRange **** ", _parms.DutId);
            }

            public bool Validate(Collection<DriverValidationError> errors)
            {
                return false;
            }

            public virtual bool Test(Collection<DriverValidationError> errors)
            {
                return false;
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
    }
}
