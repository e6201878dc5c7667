using System.Security;

namespace WelmeVio.HyperVDocumentator.Utility
{
    public static class XmlSerializationHelperService
    {
        /// <summary>
        /// Escapes the characters XML reserves (&amp; &lt; &gt; " ') so a value can be written
        /// inside an element that is built as text; null becomes an empty string.
        /// </summary>
        public static string ReplaceIllegalCharacters(string value)
        {
            if (value == null)
                return string.Empty;
            return SecurityElement.Escape(value);
        }
    }
}
