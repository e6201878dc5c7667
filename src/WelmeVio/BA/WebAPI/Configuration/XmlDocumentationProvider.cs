using System;
using System.Xml.XPath;

namespace WelmeVio.BA.WebAPI.Configuration
{
    /// <summary>
    /// Reads the summaries of the compiler's XML documentation file; the constructor throws when
    /// the file can't be read.
    /// </summary>
    public class XmlDocumentationProvider
    {
        private readonly XPathNavigator _documentNavigator;

        public XmlDocumentationProvider(string documentPath)
        {
            if (documentPath == null)
            {
                throw new ArgumentNullException("documentPath");
            }
            _documentNavigator = new XPathDocument(documentPath).CreateNavigator();
        }

        /// <summary>
        /// The summary of the type, or null when the file has none.
        /// </summary>
        public string GetDocumentation(Type type)
        {
            var typeName = (type.FullName ?? type.Name).Replace('+', '.');
            var summary = _documentNavigator.SelectSingleNode(string.Format("/doc/members/member[@name='T:{0}']/summary", typeName));
            return summary == null ? null : summary.Value.Trim();
        }
    }
}
