/*
 * Wraps a DataSet as a forensic source that renders it as XML data plus a separate XSD schema,
 * each under a file name built from the execution key and the data type. The instance disposes the
 * DataSet when it is itself disposed.
 */
using WelmeVio.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace WelmeVio.BA.ForensicData.Sources
{
    /// <summary>
    /// Forensic data source from a <see cref="DataSet"/>.
    /// The provided <see cref="DataSet"/> should not be modified after constructing one or more instances of this class.
    /// </summary>
    public class ForensicDataCollectorDataSetSource : ForensicDataCollectorSource
    {
        private readonly DataSet source;

        public ForensicDataCollectorDataSetSource(DataSet source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            this.source = source;
        }

        public override Dictionary<string, string> GetOutput(string executionKey, ForensicDataType dataType)
        {
            // A DataSet with no tables gives no entries, so nothing is written for it.
            if (source.Tables.Count == 0)
                return new Dictionary<string, string>();

            // For execution key k and type T the entries are named k.T.xml and k.T.xml.xsd;
            // WriteXml in its default mode leaves the schema out, so the schema is written as its
            // own entry.
            return new Dictionary<string, string>
            {
                { $"{executionKey}.{dataType}.xml", GetXml() },
                { $"{executionKey}.{dataType}.xml.xsd", GetXmlSchema() }
            };
        }

        public override void Dispose()
        {
            source.Dispose();
        }

        private string GetXml()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                source.WriteXml(stringWriter);

                return stringWriter.ToString();
            }
        }

        private string GetXmlSchema()
        {
            using (StringWriter stringWriter = new StringWriter())
            {
                source.WriteXmlSchema(stringWriter);

                return stringWriter.ToString();
            }
        }
    }
}
