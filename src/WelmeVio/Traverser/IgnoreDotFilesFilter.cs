/*
 * Rejects names starting with a dot, optionally keeping dot-directories or applying the rule only
 * at the top level.
 */
namespace WelmeVio.Traverser
{
    using System;

    public class IgnoreDotFilesFilter : Filter
    {
        public bool Recursive { set { recursive = value; } }
        public bool FilterDirectories { set { filterDirectories = value; } }
        bool recursive = true;
        bool filterDirectories = true;

        protected override bool FilterFile (Path.Component fileName) { return !fileName.Name.StartsWith("."); }
        /// <summary>
        /// With FilterDirectories set false, every directory passes.
        /// </summary>
        protected override bool FilterDirectory (Path.Component fileName) { return !filterDirectories || !fileName.Name.StartsWith("."); }
        protected override Filter GetSubdirectoryFilter (Path.Component fileName) {
            // Reusing this instance carries the rule into every subdirectory; otherwise
            // subdirectories get Filter.True instead.
            if (recursive) return this;
            return Filter.True;
        }
    }
}
