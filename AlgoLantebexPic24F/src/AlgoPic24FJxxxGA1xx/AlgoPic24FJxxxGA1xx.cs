/*
 * Describes one PIC24FJ128GA106 target for the programming driver and turns that description into
 * runnable operations. The constructor fixes device constants such as IDs, page geometry,
 * configuration word masks, blank values and footnote text. Init copies them into a single
 * AlgoPic24FParameters object that the data helper, power objects, program memory region,
 * pre-region operations and erase operation all share. ConstructOperationQueue then orders those
 * operations by list index for an execute or read flow, and Validate checks them.
 * DoEmptySocketTest, ConstructOperationQueue, CalculateJobChecksum and Validate use objects
 * created in Init, so Init runs first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using ViperExceptions;
using DataIO.Viper.DriverInterface.Driver;
using AlgoSerialDesignTalnorioPic24F;



namespace AlgoLantebexPic24F.AlgoPic24FJxxxGA1xx
{
  ///<summary>PIC24FJxxxGA1xx configuration device</summary>
  public class AlgoPic24FJxxxGA1xx : AlgoPic24F, IDriverOperationQueue
  {
    #region Constructors

    /// <summary>
    /// Sets only constant values and does not talk to hardware. DriverId is computed from DeviceId,
    /// Version, AlgoTypeVersion and AlgoFlavor, so that call must stay after those four assignments
    /// or it would be derived from their earlier values.
    /// </summary>
    public AlgoPic24FJxxxGA1xx()
    {
      Name = "PIC24FJxxxGAxxx Support";
      DriverFeature = "Code memory, 3 configuration words";
      Keywords = "PIC24FJ Algo";
      AlgoTypeVersion = 1;
      Version = 0;
      AlgoFlavor = 0;

      Manufacturer = AlgoFoundation.ManufacturerList.Microchip;
      ReleaseStatus = DriverReleaseStatus.DevReleaseSet;
      IoVoltageLevels = AlgoPhy.VoltageLevels.Vdd_3_3V;

      // Multiplied by FlashSizeInPages to size the checksum buffer, and passed to the program
      // memory region as its page size.
      FlashPageSize = 256;
      ExecCodeApplicationId = 0xCB;
      // Passed to the parameters separately from ConfigWordMasks. The two arrays differ in the
      // second and third word (0xF7FF vs 0xF7F3, 0xE1FF vs 0xE0FF), so they are not
      // interchangeable.
      ChecksumConfigMask = new uint[] { 0x7BDF, 0xF7FF, 0xE1FF };

      //Supported devices
      DeviceId = 0xDCB1;
      MemorySize = "128KB";
      DeviceMenuName = "PIC24FJ128GA106-I/PT";
      PartNamesString = "PIC24FJ128GA106-I/PT";
      DevicePackage = "TQFP64";
      AdapterListString = "140118";


      // 688 pages of 256 gives 176128, the byte size of the buffer CalculateJobChecksum fills. The
      // program memory region is also built from page 0 with this page count.
      FlashSizeInPages = 688;

      ChipId = new byte[2] { 0x10, 0x08 };
      DeviceSpeedHz = 1000000;



      // Holds three entries, one per configuration word, in the same order as ConfigWordBlank.
      // Both arrays go into the parameters, and ConfigWordBlank also goes straight to the program
      // memory region.
      ConfigWordMasks = new uint[] { (0x7BDF), (0xF7F3), (0xE0FF) };
      ConfigWordBlank = new uint[] { (0x7FFF), (0xF7FF), (0xFFFF) };

      // Selects the GA10x text from the footnote lookup further down.
      FootNotes = AlgoPic24FJxxxGA1xxFootNotes.getFootNotes(Pic24FDevices.PIC24FJxxxGA10x);

      //Driver ID calculation
      DriverId = CalculateDriverId(DeviceId, Version, AlgoTypeVersion, AlgoFlavor);

      PinResourceFilter = new string[] { "EX3&SKIP", "EX8&SKIP", "EX9&SKIP" };
  }

    #endregion


    #region AlgoPic24FJxxxGA1xx Properties
    /// <summary>
    /// Given three entries in the constructor, one per configuration word, and read in Init when
    /// the parameters object is built.
    /// </summary>
    public uint[] ConfigWordMasks { get; set; }
    public uint[] ConfigWordBlank { get; set; }
    #endregion

    #region Overrides

    /// <summary>
    /// Returns false on every call without touching the device; the socket-level check is done in
    /// DoEmptySocketTest.
    /// </summary>
    public override bool DoContinuityTest()
    {
      return false;
    }

    /// <summary>
    /// Powers the target up only long enough to take one continuity reading, and powers it down
    /// before judging the result. Returns true when the reading is 0 or has all of bits 8 to 11
    /// set, and false for anything else.
    /// </summary>
    public override bool DoEmptySocketTest()
    {
      PowerUp.Run();
      uint continuity = AlgoPic24FData.Pic24FContinuityCheck();
      PowerDown.Run();

      // Examples: 0x0000 gives true, and 0x0F00 and 0x0F35 give true because the masked value
      // equals 0x0F00. 0x0700 and 0x0001 give false because they are nonzero with at least one of
      // bits 8 to 11 clear.
      if ((continuity & 0x0F00) != 0x0F00 && continuity != 0)
        return false;
      return true;
    }

    /// <summary>
    /// Builds all runtime objects from the constants set in the constructor. The parameters object
    /// is created first because the data helper, power objects, memory region and every operation
    /// below receive that same instance.
    /// </summary>
    public override void Init()
    {
      AlgoPhy.FpgaDesign.Logger.Info($"AlgoPic24FJxxxGA1xx.init() created DUT{DutId}");

      AdapterIds = CreateAdapterListFromAdapterString(AdapterListString);
      PartNames = CreatePartNamesListFromPartNamesString(PartNamesString);
      // The as cast gives null when FpgaApi is not a VhdlMB3_V03Api, and that null would then be
      // handed to every object built below.
      FpgaApiMb3V03 = FpgaApi as AlgoPhy.VhdlMB3_V03Api;

      // Create and initialize data, parameters and operations
      AlgoPic24FParameters = new AlgoPic24FParameters
      {
        AlgoRef = this,
        DutId = DutId,
        AlgoSerialDesignPic24F = new AlgoSerialDesignPic24F(FpgaApiMb3V03, AlgoSerialDesignPic24F.ByteCodeSelection.VitisSerialDesignPic24FJGA1),
        ChipId = ChipId,
        ApplicationIdAddress = 0x8007E8,
        ExecCodeApplicationId = ExecCodeApplicationId,
        DeviceSpeedHz = DeviceSpeedHz,
        IcspKey = 0x4D434851,
        EnhancedIcspKey = 0x4D434850,
        DataMsbFirst = false,
        DeviceIdStartAddress = 0xFF0000,
        CodeMemoryPageSize = FlashPageSize,
        FlashSizeInPages = FlashSizeInPages,        
        ConfigWordMasks = ConfigWordMasks,
        ConfigWordBlank = ConfigWordBlank,
        ChecksumConfigMask = ChecksumConfigMask
      };

      // Initialises the shared data helper that DoEmptySocketTest and CalculateJobChecksum later
      // call.
      AlgoPic24FData.Init(FpgaApiMb3V03, AlgoPic24FParameters);
      PowerUp = new AlgoPic24FPowerUp(FpgaApiMb3V03, AlgoPic24FParameters);
      PowerDown = new AlgoPic24FPowerDown(FpgaApiMb3V03, AlgoPic24FParameters);

      IDictionary<string, string> programMemoryAttributes = new Dictionary<string, string>();
      // Covers FlashSizeInPages pages of FlashPageSize starting at page 0, with an empty attribute
      // set, and also receives ConfigWordBlank directly.
      ProgramMemory = new AlgoPic24FProgramMemoryThreeConfig("User Flash Code Memory", 0, FlashSizeInPages, FlashPageSize, programMemoryAttributes,
        FpgaApiMb3V03, AlgoPic24FParameters, ConfigWordBlank);

      // ConstructOperationQueue programs and verifies region index 0 only, and this is the only
      // region this class adds.
      MemoryRegions.Add(ProgramMemory);

      // The order of these five Add calls is relied on, because ConstructOperationQueue fetches
      // the entries by index: 0 ID check, 1 programming executive, 2 power down, 3 power up, 4
      // enter enhanced ICSP. Inserting or reordering an entry shifts which operation runs at each
      // step.
      PreRegionOperations.Add(new AlgoPic24IdCheck(FpgaApiMb3V03, AlgoPic24FParameters));
      PreRegionOperations.Add(new AlgoPic24FProgramExec(FpgaApiMb3V03, AlgoPic24FParameters, AlgoPic24FProgramExec.ExecCode.RIPE_01b_000028));
      PreRegionOperations.Add(new AlgoPic24FPowerDown(FpgaApiMb3V03, AlgoPic24FParameters));
      PreRegionOperations.Add(new AlgoPic24FPowerUp(FpgaApiMb3V03, AlgoPic24FParameters));
      PreRegionOperations.Add(new AlgoPic24FEnterEnhancedIcsp(FpgaApiMb3V03, AlgoPic24FParameters));
      // Queued only for the ProgrammingVerify job in the execute flow.
      EraseOperation = new AlgoPic24FChipErase(FpgaApiMb3V03, AlgoPic24FParameters);
    }


    /// <summary>
    /// Returns a fixed JSON string built from 1 and a new FlashResource; none of this class's
    /// device constants go into it.
    /// </summary>
    public override string CollectDeviceInfo()
    {
      return Newtonsoft.Json.JsonConvert.SerializeObject(new DeviceParameters<int, FlashResource>(1, new FlashResource()));
    }

    /// <summary>
    /// Builds the step list for one run. For Execute with ProgrammingVerify the order is ID check,
    /// erase, programming executive, power down, power up, enter enhanced ICSP, program region 0,
    /// verify region 0, then the post-region operations. VerifyOnly drops the erase and the program
    /// step. For Read, the same start actions are followed by one Read of all enabled regions. Any
    /// other flow type gets only the start actions and the post-region operations.
    /// </summary>
    public override Queue<DriverOperation> ConstructOperationQueue(ExecutionFlowType type, int[] enabledRegions)
    {
      Queue<DriverOperation> OperationQueue = new Queue<DriverOperation>();
      // JobProcessEnum is compared as an int against the JobProgVerifyProcessPic24F values, so any
      // other job value queues no erase, program or verify.
      int job = Convert.ToInt32(JobProcessEnum);
      // The ID check runs first in every flow, before anything can be erased.
      OperationQueue.Enqueue(new DriverOperation(DriverOperationType.StartAction, PreRegionOperations[0], null));
      // Erase sits between the ID check and the programming executive, and is queued only for
      // Execute with ProgrammingVerify.
      if(type == ExecutionFlowType.Execute && job == (int)JobProgVerifyProcessPic24F.ProgrammingVerify)
        OperationQueue.Enqueue(new DriverOperation(DriverOperationType.Erase, EraseOperation, null));
      // Include execution of Pic24 Programming Exec
      OperationQueue.Enqueue(new DriverOperation(DriverOperationType.StartAction, PreRegionOperations[1], null));
      // Power down, power up and enhanced ICSP entry are queued in that order from indices 2, 3
      // and 4, so any region step that follows comes after a fresh power-up and entry.
      OperationQueue.Enqueue(new DriverOperation(DriverOperationType.StartAction, PreRegionOperations[2], null));
      OperationQueue.Enqueue(new DriverOperation(DriverOperationType.StartAction, PreRegionOperations[3], null));
      OperationQueue.Enqueue(new DriverOperation(DriverOperationType.StartAction, PreRegionOperations[4], null));

      if (type == ExecutionFlowType.Execute)
      {
        switch (job)
        {
          case (int)JobProgVerifyProcessPic24F.ProgrammingVerify:
            // When enabledRegions is null or lacks 0, no program or verify is queued, but the
            // start actions above still run.
            if (enabledRegions != null && enabledRegions.Contains(0))
            {
              OperationQueue.Enqueue(new DriverOperation(DriverOperationType.Program, null, new int[] { 0 }));
              OperationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
            }
            break;
          case (int)JobProgVerifyProcessPic24F.VerifyOnly:
            if (enabledRegions != null && enabledRegions.Contains(0))
            {
              OperationQueue.Enqueue(new DriverOperation(DriverOperationType.Verify, null, new int[] { 0 }));
            }
            break;
        }
      }
      else if (type == ExecutionFlowType.Read)
      {
        // Do read operation
        if (enabledRegions != null)
        {
          // Example: enabledRegions {0} queues one Read with {0}, and an empty array throws. A
          // null array queues no read, and the run continues with the post-region operations.
          if (enabledRegions.Length > 0)
            OperationQueue.Enqueue(new DriverOperation(DriverOperationType.Read, null, enabledRegions));
          else
            throw new ViperException(AlgoFoundation.ErrorCodes.InvalidDriver, "ConstructOperationQueue has been called without a region enabled.");
        }
      }

      // Post-region operations are appended as start actions in list order for every flow type,
      // including Read and any unmatched type.
      foreach (DataIO.Viper.DriverInterface.Driver.IRun Operation in PostRegionOperations)
        OperationQueue.Enqueue(new DriverOperation(DriverOperationType.StartAction, Operation, null));

      return OperationQueue;
    }

    /// <summary>
    /// Calculates the checksum along the used FlashSize of the user memory
    /// </summary>
    public override string CalculateJobChecksum()
    {
      // 688 pages times 256 bytes gives a 176128-byte buffer, which GetDataBuffer fills from
      // MemoryRanges before the checksum is taken over it.
      var data = new byte[FlashSizeInPages * FlashPageSize];
      AlgoPic24FData.GetDataBuffer(ref data, MemoryRanges);

     return AlgoPic24FData.CalculateChecksum(ref data, 3, 4);
    }

    public override bool Validate(ref System.Collections.ObjectModel.Collection<DriverValidationError> errors)
    {
      // The non-short-circuit | runs both validations, so errors from each are collected, and the
      // result is true if either one returns true. The cast throws if ProgramMemory is not the
      // three-config region that Init creates.
      return ValidateOperations(ref errors, PreRegionOperations, PreRegionOperationsSet2, PostRegionOperations, PostRegionOperationsSet2)
        | ((AlgoPic24FProgramMemoryThreeConfig)ProgramMemory).Validate(ref errors);
    }
    #endregion
  } // class
  /// <summary>
  /// Holds the configuration register text shown as footnotes, keyed by device family.
  /// </summary>
  public class AlgoPic24FJxxxGA1xxFootNotes
  {
    /// <summary>
    /// Returns one fixed text for each named Pic24FDevices value. The three texts share
    /// Configuration Words 1 and 3 and the notes, and differ only in bits 14-12, 3 and 2 of
    /// Configuration Word 2.
    /// </summary>
    public static string getFootNotes(Pic24FDevices device)
    {
      string footNotes = "";
      switch (device)
      {
        case Pic24FDevices.PIC24FJxxxGA10x:
          footNotes = @"Configuration Register Description
Configuration Word 1:
- bit 15:		Always program bit as '0'.
- bit 14:		JTAGEN - JTAG Enable bit - 1: Enabled (Default), 0: Disabled
- bit 13:		GCP - General Segment Code-Protect bit - 1: Not code-protected (Default), 0: Code-protected
- bit 12:		GWRP - General Segment Write-Protect bit - 1: Not write-protected (Default), 0: Write-protected
- bit 11:		DEBUG - Background Debugger Enable bit - 1: User Mode (Default), 0: Debug Mode
- bit 10:		Always program bit as '1'.
- bit 9-8:		ICS<1:0> - ICD Emulator Pin Placement Select bits - Default '11', see Configuration Bit Description Table.
- bit 7:		FWDTEN - Watchdog Timer Enable bit - 1: Always Enabled (Default), 0: Controlled by user software
- bit 6:		WINDIS - Windowed WDT bit - 1: Non-Window mode (Default), 0: Window mode, FWDTEN must be '1'
- bit 5:		Always program bit as '1'.
- bit 4:		FWPSA - Watchdog Timer Postscaler bits - 1: 1:128 (Default), 0: 1:32
- bit 3-0:		WDTPS<3:0> - Watchdog Timer Prescaler bits - Default '1111', see Configuration Bit Description Table.

Configuration Word 2:
- bit 15:		IESO - Internal External Switchover bit - 1: Enabled (Default), 0: Disabled
- bit 14-12:	Always program bit as '1'.
- bit 11:		Always program bit as '0'.
- bit 10-8:		FNOSC<2:0> - Initial Oscillator Source Selection bits - Default '111', see Configuration bit Description Table.
- bit 7-6:		FCKSM<1:0> - Clock Switching Mode bits - Default '11', see Configuration bit Description Table.
- bit 5:		OSCIOFNC - OSC2 Pin Function bit (except in XT and HS modes) - 1: Clock output (Default), 0: General purpose
- bit 4:		IOL1WAY - IOLOCK Bit One-Way Set Enable bit - 1: Set once (Default), 0: Set and cleared as needed
- bit 3:		Always program bit as '1'.
- bit 2:		Always program bit as '1'.
- bit 1-0:		POSCMD<1:0> - Primary Oscillator Mode Select bits - Default '11', see Configuration Bit Description Table.

Configuration Word 3:
-bit 15:		WPEND - Segment Write Protection End Page Select bit - 1: Protect lower boundary (Default), 0: Protect upper boundary
-bit 14:		WPCFG - Configuration Word Code Page Protection Select bit - 1: Not protected (Default), 0: Protected
-bit 13:		WPDIS - Segment Write Protection Disable bit - 1: Disabled (Default), 0: Enabled
-bit 12-8:		Always program bits as '1'.
-bit 7-0:		WPFP<7:0> - Protected Code Segment Boundary Page bits - Default '11111111', see Configuration Bit Description Table. 

Notes:
Bit 13 General Segment Code-Protect bit in Configuration Word 1 (GCP) cannot be set to 0 in a verify operation. When GCP is set to 0 user program memory is code protected and cannot be read to verify.

Bits 9-8 ICD Emulator Pin Placement Select bits in Configuration Word 1 (ICS<1:0>) have a reserved setting. Do not attempt to program the bits to '00'. See Configuration Bit Description Table

Bits 10-8 Initial Oscillator Source Selection bits in Configuration Word 2 (FNOSC<2:0>) has a reserved setting. Do not attempt to program the bits to '110'. See Configuration Bit Description Table.
";
          break;
        case Pic24FDevices.PIC24FJxxxGB1xx:
          footNotes = @"Configuration Register Description
Configuration Word 1:
- bit 15:		Always program bit as '0'.
- bit 14:		JTAGEN - JTAG Enable bit - 1: Enabled (Default), 0: Disabled
- bit 13:		GCP - General Segment Code-Protect bit - 1: Not code-protected (Default), 0: Code-protected
- bit 12:		GWRP - General Segment Write-Protect bit - 1: Not write-protected (Default), 0: Write-protected
- bit 11:		DEBUG - Background Debugger Enable bit - 1: User Mode (Default), 0: Debug Mode
- bit 10:		Always program bit as '1'.
- bit 9-8:		ICS<1:0> - ICD Emulator Pin Placement Select bits - Default '11', see Configuration Bit Description Table.
- bit 7:		FWDTEN - Watchdog Timer Enable bit - 1: Always Enabled (Default), 0: Controlled by user software
- bit 6:		WINDIS - Windowed WDT bit - 1: Non-Window mode (Default), 0: Window mode, FWDTEN must be '1'
- bit 5:		Always program bit as '1'.
- bit 4:		FWPSA - Watchdog Timer Postscaler bits - 1: 1:128 (Default), 0: 1:32
- bit 3-0:		WDTPS<3:0> - Watchdog Timer Prescaler bits - Default '1111', see Configuration Bit Description Table.

Configuration Word 2:
- bit 15:		IESO - Internal External Switchover bit - 1: Enabled (Default), 0: Disabled
- bit 14-12:	PLLDIV<2:0> - USB 96 MHz PLL Prescaler Select bits - Default '111', see Configuration Bit Description Table
- bit 11:		Always program bit as '0'.
- bit 10-8:		FNOSC<2:0> - Initial Oscillator Source Selection bits - Default '111', see Configuration bit Description Table.
- bit 7-6:		FCKSM<1:0> - Clock Switching Mode bits - Default '11', see Configuration bit Description Table.
- bit 5:		OSCIOFNC - OSC2 Pin Function bit (except in XT and HS modes) - 1: Clock output (Default), 0: General purpose
- bit 4:		IOL1WAY - IOLOCK Bit One-Way Set Enable bit - 1: Set once (Default), 0: Set and cleared as needed
- bit 3:		DISUVREG - Internal USB 3.3V Regulator Disable bit - 1: Disabled (Default), 0: Enabled
- bit 2:		Always program bit as '1'.
- bit 1-0:		POSCMD<1:0> - Primary Oscillator Mode Select bits - Default '11', see Configuration Bit Description Table.

Configuration Word 3:
-bit 15:		WPEND - Segment Write Protection End Page Select bit - 1: Protect lower boundary (Default), 0: Protect upper boundary
-bit 14:		WPCFG - Configuration Word Code Page Protection Select bit - 1: Not protected (Default), 0: Protected
-bit 13:		WPDIS - Segment Write Protection Disable bit - 1: Disabled (Default), 0: Enabled
-bit 12-8:		Always program bits as '1'.
-bit 7-0:		WPFP<7:0> - Protected Code Segment Boundary Page bits - Default '11111111', see Configuration Bit Description Table. 

Notes:
Bit 13 General Segment Code-Protect bit in Configuration Word 1 (GCP) cannot be set to 0 in a verify operation. When GCP is set to 0 user program memory is code protected and cannot be read to verify.

Bits 9-8 ICD Emulator Pin Placement Select bits in Configuration Word 1 (ICS<1:0>) have a reserved setting. Do not attempt to program the bits to '00'. See Configuration Bit Description Table

Bits 10-8 Initial Oscillator Source Selection bits in Configuration Word 2 (FNOSC<2:0>) has a reserved setting. Do not attempt to program the bits to '110'. See Configuration Bit Description Table.
";
          break;
        case Pic24FDevices.PIC24FJxxxGA110:
          footNotes = @"Configuration Register Description
Configuration Word 1:
- bit 15:		Always program bit as '0'.
- bit 14:		JTAGEN - JTAG Enable bit - 1: Enabled (Default), 0: Disabled
- bit 13:		GCP - General Segment Code-Protect bit - 1: Not code-protected (Default), 0: Code-protected
- bit 12:		GWRP - General Segment Write-Protect bit - 1: Not write-protected (Default), 0: Write-protected
- bit 11:		DEBUG - Background Debugger Enable bit - 1: User Mode (Default), 0: Debug Mode
- bit 10:		Always program bit as '1'.
- bit 9-8:		ICS<1:0> - ICD Emulator Pin Placement Select bits - Default '11', see Configuration Bit Description Table.
- bit 7:		FWDTEN - Watchdog Timer Enable bit - 1: Always Enabled (Default), 0: Controlled by user software
- bit 6:		WINDIS - Windowed WDT bit - 1: Non-Window mode (Default), 0: Window mode, FWDTEN must be '1'
- bit 5:		Always program bit as '1'.
- bit 4:		FWPSA - Watchdog Timer Postscaler bits - 1: 1:128 (Default), 0: 1:32
- bit 3-0:		WDTPS<3:0> - Watchdog Timer Prescaler bits - Default '1111', see Configuration Bit Description Table.

Configuration Word 2:
- bit 15:		IESO - Internal External Switchover bit - 1: Enabled (Default), 0: Disabled
- bit 14-12:	Always program bit as '1'.
- bit 11:		Always program bit as '0'.
- bit 10-8:		FNOSC<2:0> - Initial Oscillator Source Selection bits - Default '111', see Configuration bit Description Table.
- bit 7-6:		FCKSM<1:0> - Clock Switching Mode bits - Default '11', see Configuration bit Description Table.
- bit 5:		OSCIOFNC - OSC2 Pin Function bit (except in XT and HS modes) - 1: Clock output (Default), 0: General purpose
- bit 4:		IOL1WAY - IOLOCK Bit One-Way Set Enable bit - 1: Set once (Default), 0: Set and cleared as needed
- bit 3:		Always program bit as '1'.
- bit 2:		I2C2SEL - I2C2 Pin Select bit - 1: Use SCL2/SDA2 pins (Default), 0: Use ASCL2/ASDA2 pins
- bit 1-0:		POSCMD<1:0> - Primary Oscillator Mode Select bits - Default '11', see Configuration Bit Description Table.

Configuration Word 3:
-bit 15:		WPEND - Segment Write Protection End Page Select bit - 1: Protect lower boundary (Default), 0: Protect upper boundary
-bit 14:		WPCFG - Configuration Word Code Page Protection Select bit - 1: Not protected (Default), 0: Protected
-bit 13:		WPDIS - Segment Write Protection Disable bit - 1: Disabled (Default), 0: Enabled
-bit 12-8:		Always program bits as '1'.
-bit 7-0:		WPFP<7:0> - Protected Code Segment Boundary Page bits - Default '11111111', see Configuration Bit Description Table. 

Notes:
Bit 13 General Segment Code-Protect bit in Configuration Word 1 (GCP) cannot be set to 0 in a verify operation. When GCP is set to 0 user program memory is code protected and cannot be read to verify.

Bits 9-8 ICD Emulator Pin Placement Select bits in Configuration Word 1 (ICS<1:0>) have a reserved setting. Do not attempt to program the bits to '00'. See Configuration Bit Description Table

Bits 10-8 Initial Oscillator Source Selection bits in Configuration Word 2 (FNOSC<2:0>) has a reserved setting. Do not attempt to program the bits to '110'. See Configuration Bit Description Table.
";
          break;
        // Reached only for values outside the three named members, such as an integer cast to
        // Pic24FDevices.
        default:
          footNotes = "No Footnotes for selected device";
          break;
      }
      return footNotes;
    }
  }
  /// <summary>
  /// Lists the families getFootNotes knows; the constructor above uses only PIC24FJxxxGA10x.
  /// </summary>
  public enum Pic24FDevices
  {
    PIC24FJxxxGA10x,
    PIC24FJxxxGB1xx,
    PIC24FJxxxGA110,
  }
} // namespace
