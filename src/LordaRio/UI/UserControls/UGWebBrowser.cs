namespace LordaRio.UI.UserControls
{
    using System;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// The web browser the messages panel renders its HTML in.
    /// </summary>
    public class UGWebBrowser : WebBrowser
    {
        /// <summary>
        /// The text selected in the shown page (the document's selection range); empty when none.
        /// </summary>
        public string GetSelectedBrowserText()
        {
            if (Document == null || Document.DomDocument == null)
            {
                return string.Empty;
            }

            object dom = Document.DomDocument;
            object selection = dom.GetType().InvokeMember("selection", BindingFlags.GetProperty, null, dom, null);
            if (selection == null)
            {
                return string.Empty;
            }

            object range = selection.GetType().InvokeMember("createRange", BindingFlags.InvokeMethod, null, selection, null);
            if (range == null)
            {
                return string.Empty;
            }

            return range.GetType().InvokeMember("text", BindingFlags.GetProperty, null, range, null) as string ?? string.Empty;
        }
    }
}
