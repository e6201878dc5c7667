/*
 * Declares an internal class holding only an empty constructor, with no state or behavior.
 */
using System.Diagnostics.Eventing;
using System.Diagnostics.Eventing.Reader;

using WelmeVio.Traverser;

namespace WelmeVio.BA.WinImage
{
    class RestoreParser
    {
        #region Constructor 

        public RestoreParser()
        {
        }

        #endregion
    }
}
