using System;
using System.Linq;
using ViperExceptions;
using AlgoPhy;
using DataIO.Viper.DriverInterface.Driver;

namespace AlgoLantebexPic24F.AlgoPic24FJxxxGA1xx.DebugSupportFiles
{
  /// <summary>
  /// Executes the PIC24FJ Readout from SRAMExecution
  /// </summary>
  [Serializable]
  public class ExecProgramReadout : IRun 
  {
    /// <summary>
    /// The values name executive code images. They are not referenced in this class.
    /// </summary>
    public enum ExecCode
    {
      RIPE_01b_000033,
      RIPE_01c_000032,
    }
    protected static readonly DataIO.Logger.DAIOLogger Logger = DataIO.Logger.DAIOLogManager.GetCurrentClassLogger();
    private readonly VhdlMB3_V03Api _api;
    private bool _enabled;
    private AlgoPic24FParameters _params;

    public byte[] buffer;

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="api">interface to VHDL</param>
    public ExecProgramReadout(VhdlMB3_V03Api api, AlgoPic24FParameters parameters)
    {
      _api = api;
      _params = parameters;
    }

    #region IRunOperation Members
    /// <summary>
    /// Validate
    /// </summary>
    public bool Validate(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
    {
      return true;
    }

    /// <summary>
    ///  Executes the PIC24FJ Readout from SRAMExecution
    /// </summary>
    /// <remarks>
    /// Required initial PIC state:
    ///   VPP = low
    ///   VDD is applied
    ///   RESET is applied
    ///   VPP is high
    ///   The mclr is low
    ///   The SRAM execution code has been downloaded to the PIC via MPPUT (mcstart)
    ///   MPPRUN (runram) has been issued
    /// </remarks>
    public void Run()
    {
      
      // The readout is aborted with 0xD1 when the debug read execution reports a failure. In that
      // case the buffer keeps its previous value.
      if (_params.AlgoSerialDesignPic24F.DebugReadExec().Fail)
      {
        throw new ViperException(AlgoFoundation.ErrorCodes.AlgoErrorDebugOperation, "Debug Error - Unable to complete debug operation - 0xD1");
      }

      // Reads 0x1000 bytes starting at DRAM address 0x100000.
      buffer = _api.MBReadDRAM(0x100000, 0x1000);

      // Prints 16 bytes per line, with an extra gap after the eighth. This relies on the length
      // being a multiple of 16; 0x1000 is.
      for (int i = 0; i < buffer.Length; i += 16)
      {
        for (int d = 0; d < 16; d++)
        {          
          Console.Write($"{buffer[i + d]:X2} ");
          if (d == 7)
            Console.Write("   ");          
        }
        Console.WriteLine();
      }     

    }

    /// <summary>
    /// Flag indicating whether this operation is optional
    /// </summary>
    public bool Optional { get { return false; } }

    /// <summary>
    /// Flag indicating whether this operation is enabled or disabled
    /// </summary>
    public bool Enabled { get { return _enabled; } set { _enabled = value; } }

    /// <summary>
    /// Name
    /// </summary>
    public string Name
    {
      get { return "Programming Executive"; }
    }
    #endregion

    /// <summary>
    /// used by unit tests to validate sequence - 
    /// </summary>
    public bool ModifiesDevice { get { return false; } }

    /// <summary>
    /// is set to true for opeations that are to be executed in series mode
    /// </summary>
    public bool RunSerial { get { return false; } }

    /// <summary>
    /// set to true for operations which will be tested in the series mode
    /// </summary>
    public virtual bool Test(System.Collections.ObjectModel.Collection<DriverValidationError> errors)
    {
      return false;
    }

    /// <summary>
    /// IRunSerialRead
    /// </summary>
    public byte[] GetData(byte[] dat)
    {
      // The serial and debug hooks below return null and do nothing.
      return null;
    }

    /// <summary>
    /// IRunSerialWrite
    /// </summary>
    public byte[] PutData(byte[] dat)
    {
      return null;
    }

    /// <summary>
    /// IRunDebug
    /// </summary>
    public string Get(string msg)
    {
      return null;
    }

    /// <summary>
    /// IRunDebug
    /// </summary>
    public string Put(string cmd)
    {
      return null;
    }
  } // class
} // namespace
