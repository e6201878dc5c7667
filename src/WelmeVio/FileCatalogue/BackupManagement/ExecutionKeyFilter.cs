/*
 * Traverser file filter that keeps a catalogue file only when its summary's ExecutionKey is in the
 * given key list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WelmeVio.Traverser;

namespace WelmeVio.FileCatalogue.BackupManagement
{
    public class ExecutionKeyFilter : Filter
    {
        IEnumerable<string> executionKeys;

        public ExecutionKeyFilter(IEnumerable<string> executionKeys)
        {
            this.executionKeys = executionKeys;
        }

        protected override bool FilterFile(WelmeVio.Traverser.Path dirPath, WelmeVio.Traverser.Path.Component fileName)
        {
            // Only the first summary yielded is checked; a file whose summary cannot be read is
            // rejected.
            foreach (var backupSummary in BackupSummary.FromFileCatalogue(dirPath.Construct(fileName)))
            {

                return executionKeys.Contains(backupSummary.ExecutionKey);
            }
            return false;
        }
    }
}
