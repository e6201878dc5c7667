/*
 * Cursor over a sequence of config XML files, each exposed as an XPathDocument; the cursor is
 * disposable.
 */
using System;
using System.Xml.XPath;

namespace WelmeVio.HyperVDocumentor.Persistance
{
    public interface IConfigXmlRetriever : IDisposable
    {
        bool HasNextConfigXmlFile { get; }

        int Count { get; }

        bool MoveNext();

        void MovePrevious();

        XPathDocument GetCurrent();
    }
}
