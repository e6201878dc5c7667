/*
 * Defines the zip exception raised when a binary is not recognized as a self-extractor module,
 * with a default message.
 */
namespace WelmeVio.Data.Legacy.Zip.Sfx
{
public class InvalidSfxModuleException : ZipException
{
  private const string m_defaultMessage = "The binary could was not recognized as an Xceed SFX binary.";

  public InvalidSfxModuleException()
      : base( m_defaultMessage )
  {
  }

  public InvalidSfxModuleException( string message )
      : base( message )
  {
  }
}
} //WelmeVio.Data.Legacy.Zip.Sfx
