/*
 * Replays a recorded wbadmin backup log file line by line through BackupParser in place of running
 * wbadmin, then fills an ImageSection from the parser.
 */
using System;
using System.IO;
using System.Threading;

using WelmeVio.Logging;
using WelmeVio.Data;
using WelmeVio.BA.IO;
using WelmeVio.BA.BackupReporting;
using WelmeVio.Diagnostics;

namespace WelmeVio.BA.WinImage
{
	/// <summary>
	/// Replays a recorded wbadmin backup log in place of running wbadmin.exe
	/// </summary>
	[Serializable]
	public class MockWbadminWrapper : WbadminWrapper
	{
		public MockWbadminWrapper(OperatingSystem os, string culture, string executionKey) : base(os, culture, executionKey)
		{
		}

        public ImageSection Backup(string logFile)
        {
            BackupParser parser;
            WinImageProgress progress = new WinImageProgress(this.executionKey);
            parser = new BackupParser(this.eventSink, this.os, this.culture, progress);
            StreamReader process= new StreamReader(new System.IO.FileStream(logFile,FileMode.Open, FileAccess.Read));
            string PhysicalReadSegment;

            // The first line of the recording is discarded.
            PhysicalReadSegment = process.ReadLine();

            PhysicalReadSegment = process.ReadLine();
            // The second line must be an integer; it is passed to SetReturnValue once all the
            // remaining lines have been parsed. A non-numeric line throws FormatException.
            int vol = int.Parse(PhysicalReadSegment);
            while (!process.EndOfStream)
            {
                PhysicalReadSegment = process.ReadLine();

                parser.ProcessLogLine(PhysicalReadSegment);

                // Paces the replay at 800 ms per line, so a 100-line log takes about 80 seconds.
                Thread.Sleep(800);
            }
            this.wbadminStandardInput = null;
            process = null;
            parser.SetReturnValue(vol);
            ImageSection imageSection = new ImageSection();
            parser.FillReport(imageSection);
            return imageSection;
        }
	}
}
