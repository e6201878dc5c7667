/*
 * Builds a table indexed by directory number, counted from 1 with entry 0 a dummy, in which a
 * directory's entry is later set to the number of a following directory so readers can jump
 * forward. The table is filled either incrementally through UpdateDJL as directories are added in
 * order, or all at once by reading every directory record from the catalogue. Save and Load
 * persist it as 4-byte integers, and GetNextTable prefers a loaded table, recomputing it only when
 * nothing beyond the dummy is present.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Logging;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;

namespace WelmeVio.FileCatalogue
{
    public class FileCatalogueDirectoryJumpList
    {
        private FileCatalogue fileCatalogue;
        private List<uint> nextTable = new List<uint>();
        private BinaryReader breaderDJL;


        private Stack<uint> nextStack = new Stack<uint>();
        private Stack<Path> parentStack = new Stack<Path>();
        private Path thisRoot = Path.Empty;

        public FileCatalogueDirectoryJumpList()
        {
            // fill in dummy value in entry 0 of the nextTable.
            nextTable.Add(0);
        }

        public uint[] GetNextTable(FileCatalogue fileCatalogue)
        {
            this.fileCatalogue = fileCatalogue;
            // A count of one means only the dummy entry is present, so the table is loaded from
            // the reader when one is set.
            if (nextTable.Count <= 1 && breaderDJL != null)
            {
                Load();
            }
            if (nextTable.Count <= 1)
            {
                // Recomputing resets the catalogue and reads every directory record, so the
                // catalogue's read position moves.
                nextTable = new List<uint>(calcNextTable(this.fileCatalogue));
            }
            return nextTable.ToArray();
        }

        public void UpdateDJL(DirectoryRecord dr, uint directoryCount)
        {
            // The zero slot for this directory is appended first, so calls must come with counts
            // 1, 2, 3 and so on for index and number to line up.
            nextTable.Add(0);
            UpdateDJLHelper(dr, directoryCount, ref thisRoot, nextStack, parentStack, nextTable);
        }

        public void Save(BinaryWriter DJLwriter)
        {
            try
            {
                if (DJLwriter == null || nextTable == null)
                    return;
                foreach (uint i in nextTable)
                {
                    // Entry 0 is written as well, so Load restores the dummy without special
                    // handling.
                    DJLwriter.Write((Int32)i);
                }
                DJLwriter.Flush();
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex);
            }
        }

        public BinaryReader BreaderDJL
        {
            get { return breaderDJL; }
            set { breaderDJL = value; }
        }


        public void Load()
        {
            try
            {
                nextTable.Clear();
                for (Int64 uu = 0; uu < breaderDJL.BaseStream.Length; uu += 4)
                {
                    nextTable.Add((UInt32)breaderDJL.ReadInt32());
                }
            }
            catch (Exception ex)
            {
                LoggingHelper.LogError(ex);
                // On a read error the table is emptied, which makes GetNextTable fall back to
                // recomputing it.
                nextTable.Clear();
            }
        }

        private static UInt32[] calcNextTable(FileCatalogue fileCatalogue)
        {
            UInt32[] nextTable = new UInt32[fileCatalogue.DirectoryCount + 1];
            Stack<UInt32> nextStack = new Stack<UInt32>();
            Stack<Path> parentStack = new Stack<Path>();
            Path thisRoot = Path.Empty;

            fileCatalogue.Reset();
            for (uint directoryCount = 1; directoryCount <= fileCatalogue.DirectoryCount; ++directoryCount)
            {
                DirectoryRecord dr = fileCatalogue.GetDirectoryRecord();
                UpdateDJLHelper(dr, directoryCount, ref thisRoot, nextStack, parentStack, nextTable);
            }
            return nextTable;
        }

        private static void UpdateDJLHelper(DirectoryRecord dr, uint directoryCount, ref Path thisRoot, 
            Stack<uint> nextStack, Stack<Path> parentStack, IList<uint> nextTable)
        {
            Path thisDirectory = Path.FromString(dr.Name);
            Path thisParentDirectory = thisDirectory.Parent;

            // A directory outside the current root starts a new root and empties both stacks: with
            // three stacked entries the top two get 0 and the bottom one gets this number, and
            // with one stacked entry, as when directory 2 starts a root after directory 1, next[1]
            // becomes 2.
            if (thisRoot == Path.Empty || !thisDirectory.IsSubPath(thisRoot))
            {
                thisRoot = thisDirectory;
                int howMany = parentStack.Count;
                while (howMany > 0)
                {
                    parentStack.Pop();
                    uint pos = nextStack.Pop();
                    nextTable[(int)pos] = (howMany > 1) ? 0 : directoryCount;
                    howMany = parentStack.Count;
                }
            }
            else
            {
                while (parentStack.Count > 0 && parentStack.Peek().IsSubPath(thisParentDirectory))
                {
                    parentStack.Pop();
                    nextStack.Pop();
                }
                // When the stacked parent is this directory's parent, the earlier directory's
                // entry is set to this number, marking where it is followed.
                if (parentStack.Count > 0 && parentStack.Peek() == thisParentDirectory)
                {
                    parentStack.Pop();
                    uint pos = nextStack.Pop();
                    nextTable[(int)pos] = directoryCount;
                }
            }
            // at this point we know that thisDirectory.IsSubPath(thisRoot)
            parentStack.Push(thisParentDirectory);
            nextStack.Push(directoryCount);
        }
    }
}
