/*
 * Recovery selection kinds, numbered 0 to 2 by declaration order.
 */
namespace WelmeVio.BA.WebAPI.Models
{
  public enum RecoverySelectionType
  {
    Files,
    Folders,
    VSS
  }
}
