/*
 * Stand-in for LibTiff.dll, the TIFF/GeoTIFF reader GeoBigImage and GeoBigImageEx call through DllImport
 * (mapped to libwinstub.so by <dllmap> in AlnoRex.exe.config). It hands on to Debian's libtiff and, for
 * GetGeoTiffFrame, libgeotiff. Like the callers expect, one TIFF is open at a time (OpenTiffFile ..
 * CloseTiffFile); all other functions read that one. bool results are ints (0 false, 1 true).
 *
 * File names come as Encoding.GetBytes(path) without a closing NUL. Mono hands such a byte[] over in place,
 * with the array's length in the word 8 bytes before its first element: the name is taken up to that length
 * (or a NUL before it). Backslashes are read as '/', as MONO_IOMAP does for the managed side.
 */
#include <stdint.h>
#include <string.h>
#include <tiffio.h>
#include <geotiff/xtiffio.h>
#include <geotiff/geotiffio.h>

static TIFF *m_tif = NULL;
static uint32_t m_strip = 0;

static const char *path_of(const unsigned char *bytes, char *buf, size_t size)
{
	uint32_t len = *(const uint32_t *)(bytes - 8);
	size_t i;
	for (i = 0; i < len && i < size - 1 && bytes[i] != 0; i++)
		buf[i] = bytes[i] == '\\' ? '/' : (char)bytes[i];
	buf[i] = 0;
	return buf;
}

/*
 * Corners of the image, in the order top-left, top-right, bottom-right, bottom-left as x,y pairs in the
 * GeoTIFF's model space (easting, northing), as a world file gives them. coord gets the EPSG code of the
 * projected (else geographic) coordinate system, 0 when none is set. False when the file has no georeferencing.
 */
int GetGeoTiffFrame(const unsigned char *filename, short *coord, double *points)
{
	char path[4096];
	TIFF *tif = XTIFFOpen(path_of(filename, path, sizeof(path)), "r");
	if (tif == NULL) return 0;
	GTIF *gtif = GTIFNew(tif);
	uint32_t w = 0, h = 0;
	int ok = gtif != NULL;
	TIFFGetField(tif, TIFFTAG_IMAGEWIDTH, &w);
	TIFFGetField(tif, TIFFTAG_IMAGELENGTH, &h);
	double px[4] = { 0, w, w, 0 }, py[4] = { 0, 0, h, h };
	for (int i = 0; ok && i < 4; i++) ok = GTIFImageToPCS(gtif, &px[i], &py[i]);
	if (ok) {
		unsigned short code = 0;
		if (!GTIFKeyGetSHORT(gtif, ProjectedCSTypeGeoKey, &code, 0, 1)) GTIFKeyGetSHORT(gtif, GeographicTypeGeoKey, &code, 0, 1);
		*coord = (short)(code == KvUserDefined ? 0 : code);
		for (int i = 0; i < 4; i++) {
			points[2 * i] = px[i];
			points[2 * i + 1] = py[i];
		}
	}
	if (gtif != NULL) GTIFFree(gtif);
	XTIFFClose(tif);
	return ok;
}

int OpenTiffFile(const unsigned char *filename)
{
	char path[4096];
	if (m_tif != NULL) XTIFFClose(m_tif);
	m_tif = XTIFFOpen(path_of(filename, path, sizeof(path)), "r");
	m_strip = 0;
	return m_tif != NULL;
}

void CloseTiffFile(void)
{
	if (m_tif != NULL) XTIFFClose(m_tif);
	m_tif = NULL;
}

int GetTiffSize(int *width, int *height)
{
	uint32_t w = 0, h = 0;
	if (m_tif == NULL || !TIFFGetField(m_tif, TIFFTAG_IMAGEWIDTH, &w) || !TIFFGetField(m_tif, TIFFTAG_IMAGELENGTH, &h)) return 0;
	*width = (int)w;
	*height = (int)h;
	return 1;
}

static int tag16(uint32_t tag)
{
	uint16_t v = 0;
	if (m_tif == NULL || !TIFFGetFieldDefaulted(m_tif, tag, &v)) return -1;
	return v;
}

int GetTiffBitsPerSample(void) { return tag16(TIFFTAG_BITSPERSAMPLE); }
int GetTiffSamplesPerPixel(void) { return tag16(TIFFTAG_SAMPLESPERPIXEL); }
int GetPhotometric(void) { return tag16(TIFFTAG_PHOTOMETRIC); }

/* bits per pixel */
int GetTiffImageDepth(void)
{
	return m_tif == NULL ? -1 : GetTiffBitsPerSample() * GetTiffSamplesPerPixel();
}

/* bytes of the decoded image: scan line size times rows */
int64_t GetTiffDataLength(void)
{
	uint32_t h = 0;
	if (m_tif == NULL || !TIFFGetField(m_tif, TIFFTAG_IMAGELENGTH, &h)) return -1;
	return (int64_t)TIFFScanlineSize64(m_tif) * h;
}

/* rows in one strip (the image height when the file has a single strip) */
int GetTiffRowsPerStrip(void)
{
	uint32_t rows = 0, h = 0;
	if (m_tif == NULL) return -1;
	TIFFGetFieldDefaulted(m_tif, TIFFTAG_ROWSPERSTRIP, &rows);
	TIFFGetField(m_tif, TIFFTAG_IMAGELENGTH, &h);
	return (int)(rows > h ? h : rows);
}

/* Strip reading from the first strip on: the decoded size of one strip and the number of strips. */
int StartScanLine(int *stripSize, int *stripCount)
{
	if (m_tif == NULL) return 0;
	*stripSize = (int)TIFFStripSize(m_tif);
	*stripCount = (int)TIFFNumberOfStrips(m_tif);
	m_strip = 0;
	return 1;
}

/* Decodes the next strip into buffer: its byte count, or -1 past the last strip or on a read error. */
int GetScanLine(int bufferSize, unsigned char *buffer)
{
	if (m_tif == NULL || m_strip >= TIFFNumberOfStrips(m_tif)) return -1;
	return (int)TIFFReadEncodedStrip(m_tif, m_strip++, buffer, bufferSize);
}

int GetScanlineSize(void)
{
	return m_tif == NULL ? -1 : (int)TIFFScanlineSize(m_tif);
}

/* One row into buffer (at least GetScanlineSize bytes): the row's byte count, or -1. */
int ReadScanline(int row, int bufferSize, unsigned char *buffer)
{
	if (m_tif == NULL || bufferSize < TIFFScanlineSize(m_tif) || TIFFReadScanline(m_tif, buffer, (uint32_t)row, 0) < 0) return -1;
	return (int)TIFFScanlineSize(m_tif);
}

/* 0 when the image is stored in strips */
int GetNumberOfTiles(void)
{
	return (m_tif == NULL || !TIFFIsTiled(m_tif)) ? 0 : (int)TIFFNumberOfTiles(m_tif);
}

int GetTileSize(int *width, int *height)
{
	uint32_t w = 0, h = 0;
	if (m_tif == NULL || !TIFFGetField(m_tif, TIFFTAG_TILEWIDTH, &w) || !TIFFGetField(m_tif, TIFFTAG_TILELENGTH, &h)) return -1;
	*width = (int)w;
	*height = (int)h;
	return 0;
}

int GetTileBuffSize(void)
{
	return (m_tif == NULL || !TIFFIsTiled(m_tif)) ? -1 : (int)TIFFTileSize(m_tif);
}

/* Decodes tile index (row-major) into buffer (GetTileBuffSize bytes): its byte count, or -1. */
int ReadTile(int index, unsigned char *buffer)
{
	if (GetTileBuffSize() < 0 || index < 0 || (uint32_t)index >= TIFFNumberOfTiles(m_tif)) return -1;
	return (int)TIFFReadEncodedTile(m_tif, (uint32_t)index, buffer, TIFFTileSize(m_tif));
}

/* The palette as 0..255 values, at most mapSize entries: the count copied, or -1 without a palette. */
int GetColorMap(int mapSize, int *mapR, int *mapG, int *mapB)
{
	uint16_t *r, *g, *b;
	int bits = GetTiffBitsPerSample();
	if (bits < 1 || bits > 16 || !TIFFGetField(m_tif, TIFFTAG_COLORMAP, &r, &g, &b)) return -1;
	int n = 1 << bits;
	if (n > mapSize) n = mapSize;
	for (int i = 0; i < n; i++) {
		mapR[i] = r[i] >> 8;
		mapG[i] = g[i] >> 8;
		mapB[i] = b[i] >> 8;
	}
	return n;
}

/* Each source byte (a palette index) becomes three bytes blue, green, red (an RGBTRIPLE, the order of a
   24bpp bitmap row) in dstBits: 0, or -1 without a palette. */
int ReplaceByColorMap(int srcLength, const unsigned char *srcBits, unsigned char *dstBits)
{
	uint16_t *r, *g, *b;
	int bits = GetTiffBitsPerSample();
	if (bits < 1 || bits > 8 || !TIFFGetField(m_tif, TIFFTAG_COLORMAP, &r, &g, &b)) return -1;
	int n = 1 << bits;
	for (int i = 0; i < srcLength; i++) {
		int k = srcBits[i] < n ? srcBits[i] : n - 1;
		dstBits[3 * i] = b[k] >> 8;
		dstBits[3 * i + 1] = g[k] >> 8;
		dstBits[3 * i + 2] = r[k] >> 8;
	}
	return 0;
}
