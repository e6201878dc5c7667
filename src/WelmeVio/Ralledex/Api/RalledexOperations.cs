/*
 * Turns the numeric operation codes reported by the service into readable descriptions. The static
 * constructor numbers a fixed list starting from 1. GetDescription, used by OperationProgressInfo,
 * looks a code up and formats any unknown one.
 */
using System.Collections.Generic;

namespace WelmeVio.Ralledex.Api
{
    public static class RalledexOperations
    {

        public static readonly string UnknownOperation = "Unknown operation ({0}).";

        static Dictionary<int, string> _operationDescriptions;

        static RalledexOperations()
        {

            _operationDescriptions = new Dictionary<int, string>();

            // Array position decides the code: 1 is "Starting the operation", 8 is "Checking
            // file-system" and 13 is "Waiting for consistency purposes". Inserting or reordering
            // entries renumbers every later code.
            string[] operationDescriptions = new string[]
            {
                "Starting the operation",
                "Initialising",
                "Reconstructing",
                "Acquiring the list of file-system object changes",
                "Acquiring the list of file-system file changes",
                "Finalising",
                "Erasing old revisions",
                "Checking file-system",
                "Repairing file-system",
                "Defragmenting file-system",
                "Synchronising file-systems",
                "Synchronising file-system to S3",
                "Waiting for consistency purposes"
            };

            int i = 1;

            foreach (string desc in operationDescriptions)
            {
                _operationDescriptions.Add(i++, desc);
            }

        }


        public static string GetDescription(int operationCode)
        {
            string desc;

            if (!_operationDescriptions.TryGetValue(operationCode, out desc))
            {
                // Codes not in the list, such as 0 or 14, get formatted text, e.g. "Unknown
                // operation (14).".
                desc = string.Format(RalledexOperations.UnknownOperation, operationCode);
            }
            return desc;
        
        }



    }
}
