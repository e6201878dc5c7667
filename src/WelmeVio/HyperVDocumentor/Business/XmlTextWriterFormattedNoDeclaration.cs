/*
 * An XmlTextWriter that indents its output and makes WriteStartDocument do nothing, so no XML
 * declaration is written.
 */
namespace WelmeVio.HyperVDocumentor.Business
{
    using System.IO;
    using System.Xml;

    public class XmlTextWriterFormattedNoDeclaration : XmlTextWriter
    {
        public XmlTextWriterFormattedNoDeclaration(TextWriter w) : base(w)
        {
            Formatting = Formatting.Indented;
        }

        public override void WriteStartDocument()
        {
        }
    }
}
