/*
 * Pairs a file path with an error code string, both settable after construction, and formats them
 * as text.
 */
using System;
namespace WelmeVio.Traverser
{
    [Serializable]

    public class FileError
    {
        #region Constructor
        public FileError(Path FilePath, string ErrorCode)
        {
            filePath = FilePath;

            errorCode = ErrorCode;
        }
        #endregion Constructor
        #region Properties
        public Path FilePath
        {
            set { filePath = value; }
            get { return filePath; }
        }
        public string ErrorCode
        {
            set { errorCode = value; }
            get { return errorCode; }
        }
        #endregion Properties

        #region Overloadings
        /// <summary>
        /// A path p with code E1 gives "(Path=p , ErrorCode=E1)", using the path's own ToString.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "(Path={0} , ErrorCode={1})",
                filePath,
                errorCode);
        }
        #endregion Overloadings

        #region Variables
        /// <summary>
        /// Both fields can be replaced through the public setters at any time.
        /// </summary>
        private Path filePath;
        private string errorCode;
        #endregion Variables
    }
}
