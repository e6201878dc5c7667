/*
 * Three result kinds, numbered 0 to 2 by declaration order.
 */
namespace WelmeVio.BA.WebAPI.Models
{
  public enum OperationResultType
  {
    Success,
    Warning,
    Error,
  }
}
