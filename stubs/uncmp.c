/* Stand-in for uncmp.dll, the native library that cmpcsl calls: it exports only
   explode64_explode and hands the PKWARE DCL decompression on to Debian's libdynamite. */
#include <stdio.h>
#include <libdynamite.h>

typedef struct { FILE *in, *out; int ranOut; } Files;

static size_t ReadCmp(void *buffer, size_t size, void *cookie)
{
	Files *files = cookie;
	size_t count = fread(buffer, 1, size, files->in);
	if (count < size)
		files->ranOut = 1;
	return count;
}

/* libdynamite doesn't check its reads and would decode zeros forever after the end of a
   truncated stream, so the first write after the input ran out fails and stops it. */
static size_t WriteRaw(void *buffer, size_t size, void *cookie)
{
	Files *files = cookie;
	return files->ranOut ? 0 : fwrite(buffer, 1, size, files->out);
}

/* Unpacks cmpFile into rawFile; returns 0, or libdynamite's error code, the read error when
   the stream ends before its end mark. */
int explode64_explode(const char *cmpFile, const char *rawFile)
{
	Files files = { fopen(cmpFile, "rb"), NULL, 0 };
	if (!files.in)
		return DYNAMITE_READ_ERROR;
	files.out = fopen(rawFile, "wb");
	if (!files.out)
	{
		fclose(files.in);
		return DYNAMITE_WRITE_ERROR;
	}
	int result = dynamite_explode(ReadCmp, WriteRaw, &files);
	fclose(files.in);
	fclose(files.out);
	return files.ranOut ? DYNAMITE_READ_ERROR : result;
}
