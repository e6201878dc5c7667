/*
 * Bundles what a container needs to create an object: the content stream, an MD5 hash and a
 * retention date.
 */
using System;
using System.IO;
using WelmeVio.Chunking;
using WelmeVio.Core.Streams;

namespace WelmeVio.Cloud;

public class CreateObjectAsyncArgs
{
	public Stream InputStream { get; set; }

	public HashMD5 HashMD5 { get; set; }

	public DateTime RetainUntilDate { get; set; }

	public CreateObjectAsyncArgs(Stream inputStream, bool managedStream = true)
		: this(inputStream, managedStream, HashMD5.Default, default(DateTime))
	{
	}

	public CreateObjectAsyncArgs(Stream inputStream, bool managedStream, HashMD5 hashMD5, DateTime retainUntilDate)
	{
		// By default the caller's stream is wrapped in a ManagedStream; passing false hands it
		// over unwrapped.
		InputStream = (managedStream ? new ManagedStream(inputStream) : inputStream);
		HashMD5 = hashMD5;
		RetainUntilDate = retainUntilDate;
	}
}
