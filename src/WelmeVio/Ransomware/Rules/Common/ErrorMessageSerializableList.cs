/*
 * String list that data-contract serialization writes with an empty namespace, each entry as an
 * ErrorMessage element.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace WelmeVio.Ransomware.Rules.Common
{
    [CollectionDataContract(Namespace = "", ItemName = "ErrorMessage")]
    public class ErrorMessageSerializableList : List<string>
    {
        public ErrorMessageSerializableList()
        {
        }

        /// <summary>
        /// Starts the list with the given messages.
        /// </summary>
        public ErrorMessageSerializableList(IEnumerable<string> errorMessages) : base(errorMessages)
        {
        }
    }
}
