/*
 * Runs a writer action against an in-memory UTF-8 stream and returns everything written as a
 * string.
 */
using WelmeVio.BA.ForensicData.Collectors;
using System;
using System.IO;

namespace WelmeVio.BA.ForensicData
{
	public static class ForensicDataStreamHelper
	{
		public static string GetOutput(Action<StreamWriter> action)
		{
			using (MemoryStream stream = new MemoryStream())
			{

				System.Text.Encoding encoding = System.Text.Encoding.UTF8;
				using (StreamWriter writer = new StreamWriter(stream, encoding))
				{
					action(writer);
				}

				// The stream is read only after the writer's using block has flushed and disposed
				// it.
				return encoding.GetString(stream.ToArray());
			}
		}
	}
}
