/*
 * Central monitoring result codes; Okay is 0 and Exception is the only negative value (-1).
 */
using System;

namespace WelmeVio.BA.SupportedApplications.CentralMonitoring {

  public enum ResultEnum {
    Exception = -1,
    Okay = 0,
    NoAuthority = 1,
    Relocated = 2,
    ResendLater = 3,
    Abort = 4,
    AbortPermanently = 5,
    BadResponse = 6,
    BadRelocate  = 7
  }
}
