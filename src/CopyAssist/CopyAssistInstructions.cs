/*
 * Describes a file-copy job for the copy engine: a target path, the chosen file selections and
 * whether full source paths are kept, with no single-instance store and no link destinations.
 */
using System;
using System.Collections.Generic;

using WelmeVio.BA.BackupEngines.FileCopy;
using WelmeVio.BA.BackupSchemes;
using WelmeVio.BA.BackupSelections;

using WelmeVio.Collections;
using WelmeVio.Functional;
using WelmeVio.Traverser;

namespace CopyAssist
{
	public class CopyAssistInstructions : FileCopyEngine.Instructions
	{
		public CopyAssistInstructions(Path targetPath, FileSelections fileSelections, bool useFullPath)
			: base("CopyAssist", (List<ReplaceableVariable>) null)
		{
			this.RuntimeInstance = RuntimeInstance.CreateExecutionDictionaryInstance();
			this.RuntimeInstance.BackupPath = String.Empty;
            
			// We do not need to store instances on the target
			base.singleInstanceStore = false;

			this.targetPath = targetPath;
			this.useFullPath = useFullPath;
			this.FileSelections = fileSelections;

			// Fixed to true for every job built here; this constructor offers no way to change it.
			this.copyParentIfSingleFolderIsSelected = true;
		}

		/// <summary>
		/// Both link-destination queries answer Nothing for every input, so no link root or
		/// per-path link target is ever supplied.
		/// </summary>
		public Maybe<Path> GetLinkDestRoot()
		{
			return Maybe<Path>.Nothing;
		}

		public Maybe<Path> GetLinkDestPath(Path sourcePath)
		{
			return Maybe<Path>.Nothing;
		}
	}
}
