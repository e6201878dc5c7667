/*
 * Serializable release kinds, numbered from Stable (0) through Beta (4).
 */
using System;

namespace WelmeVio.BA.WebServices {
  [Serializable]
  public enum ProductInfoReleaseType {
    Stable,
    Latest,
    Critical,
    Upgrade,
    Beta
  }
}
