/*
 * Pairs an error message with an ISDSC code, which callers read back through Code.
 */
using System;

namespace WelmeVio {
  /// <summary>
  /// Summary description for ISCSIException.
  /// </summary>
  [Serializable]
  public class ISCSIException : ApplicationException {
    private ISDSC code;
    /// <summary>
    /// Raw numbers are cast straight to ISDSC, keeping values that have no named member.
    /// </summary>
    public ISCSIException(string message, UInt32 code)
      : base(message) {
      this.code = (ISDSC)code;
    }
    public ISCSIException(string message, ISDSC code)
      : base(message) {
      this.code = code;
    }
    public ISCSIException(string message)
      : base(message) {
      // Without a given code, zero is stored.
      code = 0;
    }
    public ISDSC Code {
      get { return code; }
    }
  }
}
