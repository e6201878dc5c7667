using System.Collections.Generic;

namespace WelmeVio.BA.WebAPI.Models
{
    /// <summary>
    /// Asks the server to run the named validators against Model.
    /// </summary>
    public class ValidationRequest
    {
        public object Model { get; set; }
        public List<string> ValidatorsRequired { get; set; }
        public string DataContext { get; set; }  // used to provide context for the validation (e.g. the BackupScheme, the BackupDestination)
        public string OperationContext { get; set; }  // used to differentiate the basic check "DestinationNotNull" in the DoBackup validation vs, DoRestore Validation. One will have an LazarusFileCatalogue, the other won't. 
    }
}
