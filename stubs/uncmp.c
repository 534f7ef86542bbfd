/* Stand-in for uncmp.dll, the native library that cmpcsl calls: it exports only
   explode64_explode and hands the PKWARE DCL decompression on to Debian's libdynamite. */
#include <stdio.h>
#include <libdynamite.h>

typedef struct { FILE *in, *out; } Files;

static size_t ReadCmp(void *buffer, size_t size, void *cookie)
{
	return fread(buffer, 1, size, ((Files *)cookie)->in);
}

static size_t WriteRaw(void *buffer, size_t size, void *cookie)
{
	return fwrite(buffer, 1, size, ((Files *)cookie)->out);
}

/* Unpacks cmpFile into rawFile; returns 0, or libdynamite's error code. */
int explode64_explode(const char *cmpFile, const char *rawFile)
{
	Files files = { fopen(cmpFile, "rb"), NULL };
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
	return result;
}
