/*
 * Writes an overall result to disk as indented XML using a DataContractSerializer. The target
 * directory is created first and NTFS compression is turned on for it. If writing fails, the error
 * is logged, the partly written file is deleted and the exception is rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using WelmeVio.Ransomware.Facades.Logging;
using WelmeVio.Ransomware.Facades.Volume;
using WelmeVio.Ransomware.Rules;
using WelmeVio.Ransomware.Rules.Common;

namespace WelmeVio.Ransomware.Serializers
{
    public class ResultSerializer : IResultSerializer
    {
        private readonly IVolumeFacade volumeFacade;
        private readonly ILoggingFacade loggingFacade;

        public ResultSerializer(IVolumeFacade volumeFacade, ILoggingFacade loggingFacade)
        {
            this.volumeFacade = volumeFacade;
            this.loggingFacade = loggingFacade;
        }

        public void Serialize(IOverallResult result, string xmlFilePath)
        {
            // Directory creation runs outside the try, so a failure there is neither logged nor
            // cleaned up. A path with no directory part gives GetDirectoryName a null result, and
            // CreateDirectory rejects that.
            CreateResultsDirectoryIfRequired(xmlFilePath);

            try
            {
                using (var streamWriter = new StreamWriter(xmlFilePath))
                {
                    var xmlWriterSettings = new XmlWriterSettings
                    {
                        Indent = true
                    };
                    using (XmlWriter xmlWriter = XmlWriter.Create(streamWriter, xmlWriterSettings))
                    {
                        // The serializer is built for the concrete OverallResult type, so a result
                        // object of an unrelated type fails in WriteObject and ends up in the
                        // catch below.
                        var serializer = new DataContractSerializer(typeof(OverallResult));
                        serializer.WriteObject(xmlWriter, result);
                    }
                }
            }
            catch (Exception e)
            {
                loggingFacade.LogError($"Unexpected error serializing result to file '{xmlFilePath}'", e);
                DeleteIncompleteResultFile(xmlFilePath);
                throw;
            }
        }

        private void CreateResultsDirectoryIfRequired(string xmlFilePath)
        {
            string newDirectoryPath = Path.GetDirectoryName(xmlFilePath);
            Directory.CreateDirectory(newDirectoryPath);
            volumeFacade.EnableNtfsCompression(newDirectoryPath);
        }

        [ExcludeFromCodeCoverage]
        private void DeleteIncompleteResultFile(string xmlFilePath)
        {
            // A failed delete is only logged so that the original serialization exception is still
            // the one rethrown.
            try
            {
                File.Delete(xmlFilePath);
            }
            catch (Exception e)
            {
                loggingFacade.LogError($"Unexpected error deleting incomplete result file '{xmlFilePath}'", e);
            }
        }
    }
}
