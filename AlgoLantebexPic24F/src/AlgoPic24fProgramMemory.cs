/*
 * Models a PIC24F program-memory region and attaches programming, reading and verifying operations
 * that run DMA calls on the parameters' serial design object, plus a blank-check pattern object.
 * The region constructor places four configuration-word features in the last sixteen bytes of the
 * region and registers the operation objects. Those objects all share one parameters instance and
 * one memory-map offset. Each transfer turns a slice index into a device address as offset plus
 * slice index times the code-memory page size, so that page size is also the slice size reported
 * to the framework. Validate compares each configuration word with its blank value on the bits
 * outside its mask.
 */
namespace AlgoLantebexPic24F
{
   using System;
   using System.Collections.Generic;
   using System.Collections.ObjectModel;

   using AlgoBase;

   using AlgoFoundation;

   using AlgoPhy;

   using DataIO.Logger;
   using DataIO.Viper.DriverBase.Driver;
   using DataIO.Viper.DriverInterface.Driver;
   using DataIO.Viper.DriverInterface.Driver.SpecialFeature;

   using ViperExceptions;

   /// <summary>The algo PIC 24 F program memory.</summary>
   public class AlgoPic24FProgramMemory : MemoryRegionV4, IRegionValidation
   {
      /// <summary>
      /// configWordMasks must hold at least four entries, ordered word 1 to word 4; a shorter array
      /// throws IndexOutOfRangeException while the features are built.
      /// </summary>
      public AlgoPic24FProgramMemory(string name, long memoryMapOffset, long numberOfWriteBlocks, long minSubRangeSize, IDictionary<string, string> regionFeature, VhdlMB3_V03Api api, AlgoPic24FParameters parameters, uint[] configWordMasks)
         : base(name, numberOfWriteBlocks, minSubRangeSize, 0, 0xFF, minSubRangeSize, false, memoryMapOffset, regionFeature)
      {
         // The field is static, so every instance shares it; it is assigned here before the
         // config-word offset below uses it.
         _optionByteLength = 0x10; // bytes

         _parameters = parameters;

         // Points at the last sixteen bytes of the region: with memoryMapOffset 0, 0x100 write
         // blocks and a sub-range size of 0x100, the region ends at 0x10000 and this gives 0xFFF0.
         long configWordsMemoryMapOffset = memoryMapOffset + (numberOfWriteBlocks * minSubRangeSize) - _optionByteLength;
         // Word 1 takes the highest four bytes and word 4 the lowest, so with the example above
         // word 1 starts at 0xFFFC, word 2 at 0xFFF8, word 3 at 0xFFF4 and word 4 at 0xFFF0, with
         // no overlap.
         this.ConfigWord1 = new ImageSpecialFeature(configWordMasks[0], configWordsMemoryMapOffset + 12, 4);
         this.ConfigWord2 = new ImageSpecialFeature(configWordMasks[1], configWordsMemoryMapOffset + 8, 4);
         this.ConfigWord3 = new ImageSpecialFeature(configWordMasks[2], configWordsMemoryMapOffset + 4, 4);
         this.ConfigWord4 = new ImageSpecialFeature(configWordMasks[3], configWordsMemoryMapOffset + 0, 4);
         // All three operations get the same parameters and base offset, so a change to the
         // parameters' page size shifts program, read and verify addressing together.
         this.Operations.Add(new AlgoPic24FWriteProgramMemory(api, parameters, memoryMapOffset));
         this.Operations.Add(new AlgoPic24FReadProgramMemory(api, parameters, memoryMapOffset));
         this.Operations.Add(new AlgoPic24FVerifyProgramMemory(api, parameters, memoryMapOffset));

         // The blank-check object goes in BlankCheckOperation rather than Operations, and it takes
         // no configuration-word masks.
         this.BlankCheckOperation.Add(new AlgoPic24FBlankCheckProgramMemory(api, parameters, memoryMapOffset));
      }

      [Configurable("Configuration Word 1", ConfigurationAccess.ReadWrite, "Configuration Word 1", "TALNORIO", ConfigurationPresentation.HexString)]
      public ImageSpecialFeature ConfigWord1 { get; set; }

      [Configurable("Configuration Word 2", ConfigurationAccess.ReadWrite, "Configuration Word 2", "TALNORIO", ConfigurationPresentation.HexString)]
      public ImageSpecialFeature ConfigWord2 { get; set; }

      [Configurable("Configuration Word 3", ConfigurationAccess.ReadWrite, "Configuration Word 3", "TALNORIO", ConfigurationPresentation.HexString)]
      public ImageSpecialFeature ConfigWord3 { get; set; }

      [Configurable("Configuration Word 4", ConfigurationAccess.ReadWrite, "Configuration Word 4", "TALNORIO", ConfigurationPresentation.HexString)]
      public ImageSpecialFeature ConfigWord4 { get; set; }

      /// <summary>
      /// Returns true when at least one configuration word fails, adding one error with code 200
      /// for each failing word, and returns false when all four pass; errors must not be null.
      /// </summary>
      public bool Validate(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
      {
         var badImage = false;
         var configWords = new[] { this.ConfigWord1, this.ConfigWord2, this.ConfigWord3, this.ConfigWord4 };

         for (var cWord = 0; cWord < 4; cWord++)
         {
            // Builds the word little-endian from the feature's first four data bytes: Data {0x12,
            // 0x34, 0x56, 0x78} gives 0x78563412, because Data[3] is shifted in first and ends up
            // as the high byte.
            uint value32 = 0;
            for (var index = 0; index < 4; index++)
            {
               value32 <<= 8;
               value32 += configWords[cWord].GetData().Data[3 - index];
            }

            // Only bits outside the mask are checked, and they must equal the blank value: with
            // mask 0x0000FFFF and blank 0xFFFFFFFF the top sixteen bits must read 0xFFFF, while
            // the low sixteen may hold anything.
            if ((value32 & ~_parameters.ConfigWordMasks[cWord]) != (_parameters.ConfigWordBlank[cWord] & ~_parameters.ConfigWordMasks[cWord]))
            {
               errors.Add(new DriverValidationError(200, $"Invalid value in Configuration Word {cWord + 1} - Configuration Word mask is: 0x{_parameters.ConfigWordMasks[cWord]:X8}. Current Value: 0x{value32:X8}"));
               badImage = true;
            }
         }

         return badImage;
      }

      public bool Test(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
      {
         throw new NotSupportedException();
      }

      protected static long _optionByteLength;

      private AlgoPic24FParameters _parameters;

      [Serializable]
      public class AlgoPic24FWriteProgramMemory : IConsumeDataV3
      {
         protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

         public AlgoPic24FWriteProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
         {
            _params = parameters;
            _api = api;
            _memoryMapOffset = memoryMapOffset;
         }

         #region LUMENX1358.2 - Program Memory page size variability
         /// <summary>
         /// One slice is one code-memory page, which is why the transfer methods below multiply
         /// SliceOffset by this same page size to get a byte address.
         /// </summary>
         public long SliceSize { get => _params.CodeMemoryPageSize; }
         #endregion

         /// <summary>
         /// Only starts the program transfer; EndWrite must then be called with the same slice so
         /// the wait uses the same address and length.
         /// </summary>
         public void BeginWrite(IMultiSlice slice)
         {
            Logger.Info($"DUT{_params.DutId} **** PIC24F WRITE **** - Length: 0x{slice.Length:X8}, NumOfSlice: 0x{slice.NumberOfSlices:X8}, SliceOffset: 0x{slice.SliceOffset:X8}");
            // With memoryMapOffset 0x1000, SliceOffset 3 and a page size of 0x100, the transfer
            // starts at 0x1300; address and length are cast to uint, so they must fit in 32 bits.
            _params.AlgoSerialDesignPic24F.StartProgramDma((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);
         }

         public void EndWrite(IMultiSlice slice)
         {
            Logger.Info($"DUT{_params.DutId} - PROGRAM - Program Memory - EndWrite: Size: 0x{slice.NumberOfSlices:X8}, Offset: 0x{slice.SliceOffset:X8} - BufferSize: 0x{slice.Length:X8}");
            // Waits for the transfer begun in BeginWrite and turns a failed response into a
            // ViperException, which stops the operation with the device's response text.
            var rsp = _params.AlgoSerialDesignPic24F.WaitForDmaOperation((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);

            if (rsp.Fail)
            {
               throw new ViperException(ErrorCodes.Internal_Tool_Error, "Flash Program Error - !!! - Response: " + rsp.ResponseString);
            }
         }

         public void BeginRange(IMemoryRegion region, long startSliceIndex) { }

         public void EndRange(int[] rangeCrc) { }

         public void EndRange() => throw new NotSupportedException();

         public bool Validate(Collection<DriverValidationError> errors) => false;

         public bool Optional => true;

         /// <summary>
         /// Starts enabled, so the operation runs unless the caller switches it off.
         /// </summary>
         private bool _enabled = true;

         public bool Enabled { get => _enabled; set => _enabled = value; }

         public string Name => "Program";

         /// <summary>
         /// Of the four operation classes in this region, only this one reports that it changes the
         /// device.
         /// </summary>
         public bool ModifiesDevice => true;

         public virtual bool Test(Collection<DriverValidationError> errors) => false;

         public string Get(string msg) => null;

         public string Put(string cmd) => null;

         private AlgoPic24FParameters _params;

         private VhdlMB3_V03Api _api;

         private long _memoryMapOffset;
      }

      [Serializable]
      public class AlgoPic24FVerifyProgramMemory : IConsumeDataV3
      {
         protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

         public AlgoPic24FVerifyProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
         {
            _params = parameters;
            _api = api;
            _memoryMapOffset = memoryMapOffset;
         }

         #region LUMENX1358.2 - Program Memory page size variability
         public long SliceSize { get => _params.CodeMemoryPageSize; }
         #endregion

         /// <summary>
         /// Unlike programming, a failure to start the verify transfer is raised here as
         /// VERIFICATION_ERROR, before EndWrite is reached.
         /// </summary>
         public void BeginWrite(IMultiSlice slice)
         {
            var response = _params.AlgoSerialDesignPic24F.StartVerifyDma((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);
            if (response.Fail)
            {
               throw new ViperException(ErrorCodes.VERIFICATION_ERROR, "Verify Memory Error - " + response.ResponseString);
            }
         }

         public void EndWrite(IMultiSlice slice)
         {
            Logger.Info($"DUT{_params.DutId} - Verify - Verify Memory - EndWrite: Size: 0x{slice.NumberOfSlices:X8}, Offset: 0x{slice.SliceOffset:X8} - BufferSize: 0x{slice.Length:X8}");
            // A failure during the wait is raised as Internal_Tool_Error instead, so the error
            // code shows whether starting the verify failed or the wait that followed failed.
            var response = _params.AlgoSerialDesignPic24F.WaitForDmaOperation((uint)(_memoryMapOffset + (slice.SliceOffset * _params.CodeMemoryPageSize)), (uint)slice.Length);
            if (response.Fail)
            {
               throw new ViperException(ErrorCodes.Internal_Tool_Error, "Verify Memory Error - !!! - Response: " + response.ResponseString);
            }
         }

         public void BeginRange(IMemoryRegion region, long startSliceIndex) { }

         public void EndRange(int[] rangeCrc) { }

         public void EndRange() => throw new NotSupportedException();

         public bool Validate(Collection<DriverValidationError> errors) => false;

         public bool Optional => true;

         private bool _enabled = true;

         public bool Enabled { get => _enabled; set => _enabled = value; }

         public string Name => "Verify";

         public bool ModifiesDevice => false;

         public virtual bool Test(Collection<DriverValidationError> errors) => false;

         public string Get(string msg) => null;

         public string Put(string cmd) => null;

         private AlgoPic24FParameters _params;

         private VhdlMB3_V03Api _api;

         private long _memoryMapOffset;
      }

      [Serializable]
      public class AlgoPic24FReadProgramMemory : IProduceDataV3
      {
         protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

         public AlgoPic24FReadProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
         {
            _api = api;
            _params = parameters;
            _memoryMapOffset = memoryMapOffset;
         }

         #region LUMENX1358.2 - Program Memory page size variability
         public long SliceSize { get => _params.CodeMemoryPageSize; }
         #endregion

         /// <summary>
         /// Reads the whole multi-slice in one call, passing dataSlice.Data together with the
         /// length; there is no separate wait step, unlike programming and verifying.
         /// </summary>
         public void Read(IMultiSlice dataSlice)
         {
            Logger.Info($"DUT{_params.DutId}  ****  PIC24F Read  ****  - Length: 0x{dataSlice.Length:X}, NumOfSlices: 0x{dataSlice.NumberOfSlices:X}, SliceOffset: 0x{dataSlice.SliceOffset:X}");
            // Uses the same address formula as programming, so reading slice n covers the bytes
            // that writing slice n programs.
            var response = _params.AlgoSerialDesignPic24F.StartReadDma((uint)(_memoryMapOffset + (dataSlice.SliceOffset * _params.CodeMemoryPageSize)), (uint)dataSlice.Length, dataSlice.Data);
            if (response.Fail)
            {
               throw new ViperException(ErrorCodes.Read_Config_Failed, "Read Code Memory Error - Response: " + response.ResponseString);
            }
         }

         /// <summary>
         /// Range start and end only write a log line; reading needs no per-range setup.
         /// </summary>
         public void BeginRange(IMemoryRegion region, long startSliceIndex) => Logger.Info("   DUT{0}  ****   PIC24F Read - Flash  - Begin Range ****", _params.DutId);

         public void EndRange(int[] rangeCrc) => Logger.Info("   DUT{0}  ****   PIC24F Read - Flash  - End Range ****", _params.DutId);

         public void EndRange() => throw new NotSupportedException();

         public bool Optional => true;

         private bool _enabled = true;

         public bool Enabled { get => _enabled; set => _enabled = value; }

         public string Name => "Read";

         public bool ModifiesDevice => false;

         public bool Validate(Collection<DriverValidationError> errors) => false;

         public virtual bool Test(Collection<DriverValidationError> errors) => false;

         public string Get(string msg) => null;

         public string Put(string cmd) => null;

         private AlgoPic24FParameters _params;

         private VhdlMB3_V03Api _api;

         private long _memoryMapOffset;
      }

      [Serializable]
      public class AlgoPic24FBlankCheckProgramMemory : IRepeatDataV3
      {
         protected static readonly DAIOLogger Logger = DAIOLogManager.GetCurrentClassLogger();

         public AlgoPic24FBlankCheckProgramMemory(VhdlMB3_V03Api api, AlgoPic24FParameters parameters, long memoryMapOffset)
         {
            _parms = parameters;
            _api = api;
            _enabled = true;
            // The repeat pattern is three 0xFF bytes followed by 0x00, four bytes in all, matching
            // the fixed RepeatLength.
            _buffer = new byte[4];
            _buffer[0] = 0xFF;
            _buffer[1] = 0xFF;
            _buffer[2] = 0xFF;
            _buffer[3] = 0x00;
            _memoryMapOffset = memoryMapOffset;
         }

         public bool Optional => true;

         private bool _enabled;

         public bool Enabled { get => _enabled; set => _enabled = value; }

         public string Name => "BlankCheck";

         public bool ModifiesDevice => false;

         #region LUMENX1358.2 - Program Memory page size variability
         /// <summary>
         /// Uses the same page-sized slices as the other operations, so blank-check slices line up
         /// with programmed pages.
         /// </summary>
         public long SliceSize { get => _parms.CodeMemoryPageSize; }
         #endregion

         /// <summary>
         /// The setter ignores any value, so the repeat length always stays the 4 bytes of the pattern.
         /// </summary>
         public long RepeatLength { get => 4; set { } }

         private readonly byte[] _buffer;

         /// <summary>
         /// Assignments are ignored here as well, so callers always get the pattern built in the
         /// constructor.
         /// </summary>
         public byte[] RepeatData { get => _buffer; set { } }

         public void BeginWrite(IMultiSlice slice)
         {
            Logger.Info("   DUT{0}  ****   NEW V3 Style Blank Check Flash - BeginWrite  ****  ", _parms.DutId);
            throw new NotSupportedException();
         }

         public void EndWrite(IMultiSlice slice)
         {
            Logger.Info("   DUT{0}  ****   NEW V3 Style Blank Check Flash - EndWrite  ****  ", _parms.DutId);
            throw new NotSupportedException();
         }

         public void BeginRange(IMemoryRegion region, long startSliceIndex)
         {
            Logger.Info("   DUT{0}  ****   Serial Blank Check Flash - BeginRange  ****  ", _parms.DutId);
            throw new NotSupportedException();
         }

         public void EndRange(int[] rangeCrc)
         {
            Logger.Info("   DUT{0}  ****   Serial Blank Check Flash - EndRange **** ", _parms.DutId);
            throw new NotSupportedException();
         }

         public void EndRange() => throw new NotSupportedException();

         public bool Validate(Collection<DriverValidationError> errors) => false;

         public virtual bool Test(Collection<DriverValidationError> errors) => false;

         public string Get(string msg) => null;

         public string Put(string cmd) => null;

         private AlgoPic24FParameters _parms;

         private VhdlMB3_V03Api _api;

         private long _memoryMapOffset;
      }
   }
}
