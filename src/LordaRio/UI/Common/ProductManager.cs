using System;
using System.IO;
using System.Xml;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// The product's resource settings: one XML document beside the program (Product.xml), whose
    /// elements are read by their path under the root, e.g. "Options/Customization/Colors/FontColor".
    /// </summary>
    public static class ProductManager
    {
        private static readonly object _lock = new object();
        private static XmlDocument _resources;

        public static string ResourceFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Product.xml");

        /// <summary>
        /// Loaded once; a missing file throws XmlNotFoundException.
        /// </summary>
        private static XmlDocument Resources
        {
            get
            {
                lock (_lock)
                {
                    if (_resources == null)
                    {
                        if (!File.Exists(ResourceFile))
                        {
                            throw new XmlNotFoundException("Resource file not found: " + ResourceFile);
                        }
                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        doc.Load(ResourceFile);
                        _resources = doc;
                    }
                    return _resources;
                }
            }
        }

        /// <summary>
        /// False when the file or the element is missing or can't be read.
        /// </summary>
        public static bool ReadResource(string xmlPath, out string value)
        {
            value = null;
            try
            {
                XmlNode node = Resources.DocumentElement.SelectSingleNode(xmlPath);
                if (node == null)
                {
                    return false;
                }
                value = node.InnerText;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Whether the product lets a database that broke off be opened again from its messages
        /// (Options/CanReloadFile is "true").
        /// </summary>
        public static bool CanReloadFile
        {
            get
            {
                string value;
                bool canReload;
                return ReadResource("Options/CanReloadFile", out value) && bool.TryParse(value, out canReload) && canReload;
            }
        }

        /// <summary>
        /// The support page the messages' "support" link opens (App/Urls/Support).
        /// </summary>
        public static string SupportUrl
        {
            get { return ReadResource("App/Urls/Support"); }
        }

        /// <summary>
        /// Throws ResourceNotExistsException when the element is missing.
        /// </summary>
        public static string ReadResource(string xmlPath)
        {
            string value;
            if (!ReadResource(xmlPath, out value))
            {
                throw new ResourceNotExistsException("Resource does not exist: " + xmlPath);
            }
            return value;
        }
    }
}
