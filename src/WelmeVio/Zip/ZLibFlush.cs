namespace WelmeVio.Zip
{
    /// <summary>Flush values of zlib's deflate: more data follows, or this is the last block.</summary>
    public enum ZLibFlush : int
    {
        Z_NO_FLUSH = 0,
        Z_FINISH = 4
    }
}
