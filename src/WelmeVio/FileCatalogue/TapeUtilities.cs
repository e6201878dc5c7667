/*
 * Reads catalogue files back off a tape: it opens and rewinds the tape, moves past the leading
 * filemarks, then repeatedly extracts the current file into a new temporary directory and moves a
 * fixed number of filemarks forward. Extracted paths ending in .bac are collected and returned as
 * a finished list. The loop has no exit condition; it ends on the first exception, which is
 * swallowed, and the tape is closed in the finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using WelmeVio.Tape;
using WelmeVio.Traverser;
using Path = WelmeVio.Traverser.Path;
namespace WelmeVio.FileCatalogue
{
    public class TapeUtilities
    {
        public static IEnumerable<String> RestoreCataloguesFromTape(string tapeSymbolicName)
        {
            List<String> catalogues = new List<String>();
            var tape = new Tape.Tape(tapeSymbolicName);
            tape.Open();
            tape.Rewind();

            tape.MoveToFilemarksRelative(9); // Skip the VSS metadata.xml dumps and the VSSBackupGuids.txt dump

            try
            {
                while (true)
                {
                    // Each extracted file gets its own randomly named temporary directory.
                    var outputDir = Path.GetRandomTempFilePath("TU03").LogicalPath;
                    Directory.CreateDirectory(outputDir);

                    var extractedFilePath = WelmeVio.Tape.TapeUtil.ExtractFileFromTape(tape, outputDir);
                    // The extension check is made case-insensitive by lowercasing the path.
                    if (extractedFilePath.ToLower().EndsWith(".bac")) // Add the path if it is a catalogue
                    {
                        catalogues.Add(extractedFilePath);
                    }

                    tape.MoveToFilemarksRelative(12); // Go to the next file
                }
            }
            catch (Exception)
            {
                // hit the end, no more files to extract
            }
            finally
            {
                tape.Close();
            }
            return catalogues;
        }


        public static IEnumerable<String> RestoreCataloguesFromTape(int tapeSymbolicNameNumber)
        {
            // Builds the tape device name from its number, so 0 becomes \\.\tape0.
            return RestoreCataloguesFromTape( @"\\.\tape" + tapeSymbolicNameNumber);
        }
    }

}
