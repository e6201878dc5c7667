namespace WelmeVio.Data.Compression
{
	/// <summary>
	/// The compression methods, numbered as in the zip format.
	/// </summary>
	public enum CompressionMethod
	{
		Stored = 0,
		Deflated = 8,
		Deflated64 = 9,
		BZip2 = 12,
		BWT = 21,
		PPMd = 98
	}

	/// <summary>
	/// The compression levels, numbered as the zlib levels.
	/// </summary>
	public enum CompressionLevel
	{
		None = 0,
		UltraFastest = 1,
		Lowest = 1,
		Fastest = 3,
		Normal = 6,
		Highest = 9
	}
}
