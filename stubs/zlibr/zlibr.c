/*
 * Stands in for zlibr64/zlibr32, the product's own native deflate library that the zip code
 * (src/WelmeVio/Zip/ZLibWin32.cs) calls and that is not in the tree. Only the entry points
 * the zip pipeline calls are here: a deflate engine of one zlib stream per compressor thread,
 * done by the system's zlib. Each stream writes the zlib format (2-byte header, Adler-32
 * trailer), which ZipFile and ZLibDeflate strip to leave the raw deflate data a zip entry holds.
 * Built by stubs/Stubs.csproj into libzlibr64.so, which Mono finds for DllImport("zlibr64").
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <zlib.h>

static z_stream *streams;
static int *started;
static int count;

static z_stream *slot(int thread)
{
	return (thread >= 0 && thread < count && started[thread]) ? &streams[thread] : NULL;
}

/* Makes room for the given number of compressor threads' streams. */
int StartDeflateEngine(int threads)
{
	int i;
	for (i = 0; i < count; i++)
		if (started[i])
			deflateEnd(&streams[i]);
	free(streams);
	free(started);
	count = threads > 0 ? threads : 1;
	streams = calloc(count, sizeof(z_stream));
	started = calloc(count, sizeof(int));
	return (streams && started) ? Z_OK : Z_MEM_ERROR;
}

/* Starts a new stream at the level in the thread's slot m. */
int InitDeflateState(int m, int level)
{
	if (m < 0 || m >= count)
		return Z_STREAM_ERROR;
	if (started[m])
		deflateEnd(&streams[m]);
	memset(&streams[m], 0, sizeof(z_stream));
	started[m] = deflateInit(&streams[m], level) == Z_OK;
	return started[m] ? Z_OK : Z_STREAM_ERROR;
}

/*
 * Compresses all of source into dest (destLen: its room on entry, what was written on return);
 * flush 0 while more data follows, 4 (Z_FINISH) with the last of it.
 */
int DeflateBlock(unsigned char *dest, uint32_t *destLen, unsigned char *source, uint32_t sourceLen, int flush, int thread)
{
	z_stream *s = slot(thread);
	int result;
	if (s == NULL)
		return Z_STREAM_ERROR;
	s->next_in = source;
	s->avail_in = sourceLen;
	s->next_out = dest;
	s->avail_out = *destLen;
	do
		result = deflate(s, flush);
	while (result == Z_OK && s->avail_out > 0 && (s->avail_in > 0 || flush == Z_FINISH));
	*destLen -= s->avail_out;
	return result == Z_BUF_ERROR && s->avail_in == 0 ? Z_OK : result;
}

/* Ends the thread's stream. */
int DeflateEnd(int thread)
{
	z_stream *s = slot(thread);
	if (s == NULL)
		return Z_STREAM_ERROR;
	started[thread] = 0;
	return deflateEnd(s);
}

/* Ends every stream and frees the engine. */
int CloseDeflateEngine(void)
{
	int i;
	for (i = 0; i < count; i++)
		if (started[i])
			deflateEnd(&streams[i]);
	free(streams);
	free(started);
	streams = NULL;
	started = NULL;
	count = 0;
	return Z_OK;
}
