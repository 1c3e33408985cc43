using System;
using System.ComponentModel;

namespace AlgoLantebexPic24F
{
  ///<summary>Enum that lists the different batch command operations</summary>
  public enum JobBceProcessPic24F
  {
    /// <summary>
    /// This is a placeholder member. No batch operation is defined.
    /// </summary>
    [Description("NoInUse")]
    NoInUse
  }

  ///<summary>Enum that lists the different commands to be sent via batch command file</summary>
  public enum JobProgVerifyProcessPic24F
  {
    /// <summary>
    /// The order is significant: the driver compares the job setting to these ordinals, and 0
    /// (ProgrammingVerify) is the only job that erases.
    /// </summary>
    [Description("Erase, Program and Verify")]
    ProgrammingVerify,

    [Description("Verify Only")]
    VerifyOnly
  }

}
