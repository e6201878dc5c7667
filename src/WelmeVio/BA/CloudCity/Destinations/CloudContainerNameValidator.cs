/*
 * Checks a cloud container name against length, character and hyphen rules. It appends one
 * localizable message line for each rule broken and returns true only when no message was added. A
 * blank name gets only the not-specified message.
 */
namespace WelmeVio.BA.CloudCity.Destinations {
  using System.Text;
  using System.Text.RegularExpressions;
  using WelmeVio.Text;
  using WelmeVio.Globalization;
  
  public class CloudContainerNameValidator {
#region Shared members
    static string lsNoContainerName = "not specified";
    static string lsLentghIsOutsideOf3and63 = "should be within 3..63 characters long";
    static string lsBadCharacter = "only latin lowercase letters, numbers and hyphens are allowed";
    static string lsHyphenRules = "every hyphen (-) character must be immediately preceded and followed by a letter or number";

    static CloudContainerNameValidator() {
      LocalizedSettings.Load( typeof( CloudContainerNameValidator ) );
    }
#endregion Shared members
    public CloudContainerNameValidator() {
    }
    public virtual bool Validate( string containerName, bool includePeriodChar, out string errors ) {
      StringBuilder errorsBuilder = new StringBuilder();
      if( containerName.IsNullOrWhiteSpace() ) {
        errorsBuilder.AppendLine(
            lsNoContainerName
        );
      } else {
        var length = containerName.Length;
        if( length < 3 || length > 63 ) {
          errorsBuilder.AppendLine(
            lsLentghIsOutsideOf3and63
          );
        }
        var allowedChars = includePeriodChar ? "a-z0-9." : "a-z0-9";
        // The hyphen is listed last in the class, so it is literal. When includePeriodChar is
        // true, periods are allowed as well.
        if( !Regex.IsMatch( containerName, string.Format( "^[{0}-]*$", allowedChars ) ) ) {
          errorsBuilder.AppendLine(
            lsBadCharacter
          );
        } else {
          // Runs only when every character is allowed. Each hyphen must sit between allowed
          // characters, so "my-box" passes while "-box", "box-" and "my--box" fail.
          if( !Regex.IsMatch( containerName, string.Format( "^[{0}]+(-[{1}]+)*$", allowedChars, allowedChars ) ) ) {
            errorsBuilder.AppendLine(
              lsHyphenRules
            );
          }
        }
      }
      errors = errorsBuilder.ToString();
      return errors.IsNullOrEmpty();
    }
  }
}
