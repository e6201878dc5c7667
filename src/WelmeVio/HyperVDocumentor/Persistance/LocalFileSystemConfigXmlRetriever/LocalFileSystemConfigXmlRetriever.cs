using System;
using System.IO;
using System.Xml.XPath;
using WelmeVio.HyperVDocumentator.Utility;

namespace WelmeVio.HyperVDocumentor.Persistance.LocalFileSystemConfigXmlRetriever
{
    /// <summary>
    /// Walks the XML files of one folder (the host's virtual machine or security configuration
    /// folder) in name order, or the one file when the path names a file.
    /// </summary>
    public class LocalFileSystemConfigXmlRetriever : IConfigXmlRetriever
    {
        private readonly string[] _files;
        private int _index = -1;
        private Stream _current;

        public LocalFileSystemConfigXmlRetriever(string path)
        {
            if (File.Exists(path))
            {
                _files = new[] { path };
            }
            else
            {
                _files = Directory.GetFiles(path, "*.xml");
                Array.Sort(_files, StringComparer.OrdinalIgnoreCase);
            }
            DiagnosticHelperUtility.WriteTraceLine(string.Format("Found {0} configuration files in:{1}", _files.Length, path));
        }

        public bool HasNextConfigXmlFile
        {
            get { return _index + 1 < _files.Length; }
        }

        public int Count
        {
            get { return _files.Length; }
        }

        public bool MoveNext()
        {
            if (!HasNextConfigXmlFile)
                return false;
            _index++;
            return true;
        }

        public void MovePrevious()
        {
            if (_index > 0)
                _index--;
        }

        /// <summary>
        /// Opens the current file for reading while Hyper-V may hold it open for writing.
        /// </summary>
        public XPathDocument GetCurrent()
        {
            CloseCurrent();
            DiagnosticHelperUtility.WriteTraceLine("Reading configuration file:" + _files[_index]);
            _current = new FileStream(_files[_index], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return new XPathDocument(_current);
        }

        public void Dispose()
        {
            CloseCurrent();
        }

        private void CloseCurrent()
        {
            if (_current != null)
            {
                _current.Dispose();
                _current = null;
            }
        }
    }
}
