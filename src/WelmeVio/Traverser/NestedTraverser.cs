/*
 * Every query first makes sure the inner traverser exists, calling CreateTraverser when the field
 * is null, then returns the inner traverser's answer unchanged. BaseTraverser likewise returns the
 * inner traverser's base, not this wrapper. Subclasses built with the parameterless constructor
 * must override CreateTraverser to assign traverser, because the base version leaves it null and
 * the forwarded call would then fail.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace WelmeVio.Traverser
{
	// Abstract base class for traversers that wrap another traverser.
    // Forwards to the nested traverser, creating it on demand.
	public abstract class NestedTraverser : Traverser, IDisposable
    {
		protected Traverser traverser;

        public NestedTraverser(Traverser traverser)
        {
            this.traverser = traverser;
        }

		/// <summary>
		/// Leaves traverser null so a subclass can put off building it until the first forwarded
		/// call.
		/// </summary>
		protected NestedTraverser()
		{
		}

        public override Path GetPath()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.GetPath();
        }

        public override Path.Component GetName()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.GetName();
        }

        public override bool DirectoryExists()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.DirectoryExists();
        }

        public override bool FileExists()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.FileExists();
        }

        public override FileInfo GetFileInfo()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.GetFileInfo();
        }

        public override Traverser BaseTraverser
        {
            get
            {
                if (traverser == null)
                    CreateTraverser();
                return traverser.BaseTraverser;
            }
        }

        public override IFileDictionary GetFiles()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.GetFiles();
        }

        public override IEnumerator<Traverser> GetEnumerator()
        {
            if (traverser == null)
                CreateTraverser();
            return traverser.GetEnumerator();
        }

		/// <summary>
		/// Disposes the inner traverser only if one has been created and it implements IDisposable;
		/// it does not create one and leaves the field set.
		/// </summary>
		public virtual void Dispose()
		{
			if (traverser is IDisposable d)
				d.Dispose();
		}

        protected virtual void CreateTraverser()
        {
        }
    }
}
