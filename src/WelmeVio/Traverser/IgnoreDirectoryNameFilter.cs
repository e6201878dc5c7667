/*
 * Makes a traversal skip directories whose name component equals a given name, while every other
 * directory passes.
 */
namespace WelmeVio.Traverser
{
    using System;

    /// <summary>
    /// IgnoreDirectoryNameFilter is used to ignore a given Directory.
    /// </summary>
    [Serializable]
    public class IgnoreDirectoryNameFilter : Filter
    {
        #region Private Fields

        Path.Component nameToIngore;

        #endregion Private Fields

        #region Public Constructors

        public IgnoreDirectoryNameFilter(Path.Component nameToIgnore)
        {
            this.nameToIngore = nameToIgnore;
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override bool FilterDirectory(Path.Component fileName)
        {
            // Returns false only when the name equals the stored one under Path.Component's ==
            // operator, so ignoring "bin" drops every directory named bin at any depth.
            return !(fileName == nameToIngore);
        }

        #endregion Protected Methods
    }
}
