/*
 * Defines numbered processor kinds starting at 1; no member is zero.
 */
using WelmeVio;
using System.Management;


namespace WelmeVio.BA.WebServices {
  public enum ProcessorType : int {
    Other = 1,
    Unknown = 2,
    CentralProcessor = 3,
    MathProcessor = 4,
    DSPProcessor = 5,
    VideoProcessor = 6,
  }
}
