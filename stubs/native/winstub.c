/*
 * Stand-in for the Windows functions the program calls through DllImport from user32.dll,
 * gdi32.dll and bmpafn32.dll (mapped to libwinstub.so by <dllmap> in AlnoRex.exe.config):
 *   user32   GetSystemMetrics  (GIS.cs)
 *   bmpafn32 AffineTrans       (MapRenderer.DrawTileImage: warps a tile bitmap onto its screen quadrilateral)
 *   gdi32    DeleteObject      (MapRenderer: frees the bitmaps handed to and returned by AffineTrans)
 *   gdi32    BitBlt            (CtrlHelpers.Control.GetCtrlImage: copies a control's pixels for the screen shots)
 *
 * Under Mono an HBITMAP (Bitmap.GetHbitmap, Image.FromHbitmap) is a libgdiplus GpBitmap pointer, and an HDC
 * (Graphics.GetHdc) is the libgdiplus GpGraphics pointer itself. Bitmaps are read and made here with the
 * libgdiplus flat API. A GpGraphics holds its cairo context right after its first int field (libgdiplus 6.x,
 * as GdipFlush reads it); BitBlt copies with cairo from the source graphics' surface (the control's X window)
 * onto the destination graphics' surface (the bitmap).
 */
#include <stdint.h>
#include <stdlib.h>
#include <math.h>

/* libgdiplus flat API (no header is installed with the library) */
typedef struct { int X, Y, Width, Height; } GpRect;
typedef struct { unsigned int Width, Height; int Stride; int PixelFormat; void *Scan0; uintptr_t Reserved[16]; } BitmapData;
#define PixelFormat32bppARGB 0x0026200A
#define ImageLockModeRead 1
#define ImageLockModeWrite 2
extern int GdipGetImageWidth(void *image, unsigned int *width);
extern int GdipGetImageHeight(void *image, unsigned int *height);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, void **bitmap);
extern int GdipBitmapLockBits(void *bitmap, const GpRect *rect, unsigned int flags, int format, BitmapData *data);
extern int GdipBitmapUnlockBits(void *bitmap, BitmapData *data);
extern int GdipDisposeImage(void *image);

/* cairo (libgdiplus draws with it; no header is installed) */
typedef struct _cairo cairo_t;
typedef struct _cairo_surface cairo_surface_t;
#define CAIRO_OPERATOR_SOURCE 1
extern cairo_surface_t *cairo_get_target(cairo_t *cr);
extern void cairo_surface_flush(cairo_surface_t *surface);
extern void cairo_surface_mark_dirty(cairo_surface_t *surface);
extern void cairo_save(cairo_t *cr);
extern void cairo_restore(cairo_t *cr);
extern void cairo_identity_matrix(cairo_t *cr);
extern void cairo_reset_clip(cairo_t *cr);
extern void cairo_set_operator(cairo_t *cr, int op);
extern void cairo_set_source_surface(cairo_t *cr, cairo_surface_t *surface, double x, double y);
extern void cairo_rectangle(cairo_t *cr, double x, double y, double width, double height);
extern void cairo_fill(cairo_t *cr);

/* Nothing asks for more than SM_TABLETPC, and this machine is no tablet PC. */
int GetSystemMetrics(int nIndex)
{
	return 0;
}

int DeleteObject(void *hObject)
{
	return hObject != NULL && GdipDisposeImage(hObject) == 0;
}

/*
 * Warps the bitmap onto the quadrilateral p0 (its top-left corner), p1 (bottom-left), p2 (bottom-right),
 * p3 (top-right), given in pixel-edge coordinates. Returns a new 32bpp bitmap the size of the points'
 * bounding box, whose origin is the box's top-left; pixels outside the quadrilateral are (r, g, b).
 * The mapping is projective (the one TransCnv uses between a tile and its corners). NULL when the box
 * is empty or the bitmap can't be read.
 */
void *AffineTrans(void *hWnd, void *hBitmap, int p0x, int p0y, int p1x, int p1y, int p2x, int p2y,
	int p3x, int p3y, unsigned char r, unsigned char g, unsigned char b)
{
	int minx = p0x, maxx = p0x, miny = p0y, maxy = p0y;
	int xs[3] = { p1x, p2x, p3x }, ys[3] = { p1y, p2y, p3y };
	for (int i = 0; i < 3; i++) {
		if (xs[i] < minx) minx = xs[i];
		if (xs[i] > maxx) maxx = xs[i];
		if (ys[i] < miny) miny = ys[i];
		if (ys[i] > maxy) maxy = ys[i];
	}
	int dw = maxx - minx, dh = maxy - miny;
	unsigned int sw = 0, sh = 0;
	if (dw <= 0 || dh <= 0 || hBitmap == NULL) return NULL;
	if (GdipGetImageWidth(hBitmap, &sw) != 0 || GdipGetImageHeight(hBitmap, &sh) != 0 || sw == 0 || sh == 0) return NULL;

	/* Unit square (u right, v down) to the quadrilateral, relative to the box: x = (a u + b v + c) / (g u + h v + 1) */
	double x0 = p0x - minx, y0 = p0y - miny, xa = p3x - minx, ya = p3y - miny;
	double xb = p2x - minx, yb = p2y - miny, xc = p1x - minx, yc = p1y - miny;
	double sx = x0 - xa + xb - xc, sy = y0 - ya + yb - yc;
	double dx1 = xa - xb, dx2 = xc - xb, dy1 = ya - yb, dy2 = yc - yb;
	double den = dx1 * dy2 - dx2 * dy1;
	if (den == 0) return NULL;
	double mg = (sx * dy2 - dx2 * sy) / den, mh = (dx1 * sy - sx * dy1) / den;
	double ma = xa - x0 + mg * xa, mb = xc - x0 + mh * xc, mc = x0;
	double md = ya - y0 + mg * ya, me = yc - y0 + mh * yc, mf = y0;
	/* its inverse (adjugate; the common factor cancels in the division) */
	double ia = me - mf * mh, ib = mc * mh - mb, ic = mb * mf - mc * me;
	double id = mf * mg - md, ie = ma - mc * mg, iff = mc * md - ma * mf;
	double ig = md * mh - me * mg, ih = mb * mg - ma * mh, ii = ma * me - mb * md;

	GpRect srect = { 0, 0, (int)sw, (int)sh }, drect = { 0, 0, dw, dh };
	BitmapData sdata = { 0 }, ddata = { 0 };
	void *dst = NULL;
	if (GdipBitmapLockBits(hBitmap, &srect, ImageLockModeRead, PixelFormat32bppARGB, &sdata) != 0) return NULL;
	if (GdipCreateBitmapFromScan0(dw, dh, 0, PixelFormat32bppARGB, NULL, &dst) != 0
		|| GdipBitmapLockBits(dst, &drect, ImageLockModeWrite, PixelFormat32bppARGB, &ddata) != 0) {
		if (dst != NULL) GdipDisposeImage(dst);
		GdipBitmapUnlockBits(hBitmap, &sdata);
		return NULL;
	}
	uint32_t trans = 0xFF000000u | ((uint32_t)r << 16) | ((uint32_t)g << 8) | b;
	for (int y = 0; y < dh; y++) {
		uint32_t *row = (uint32_t *)((unsigned char *)ddata.Scan0 + (intptr_t)y * ddata.Stride);
		double py = y + 0.5;
		for (int x = 0; x < dw; x++) {
			double px = x + 0.5;
			double w = ig * px + ih * py + ii;
			double u = (ia * px + ib * py + ic) / w, v = (id * px + ie * py + iff) / w;
			if (w == 0 || !(u >= 0 && u < 1 && v >= 0 && v < 1)) {
				row[x] = trans;
				continue;
			}
			int su = (int)(u * sw), sv = (int)(v * sh);
			if (su >= (int)sw) su = sw - 1;
			if (sv >= (int)sh) sv = sh - 1;
			row[x] = ((uint32_t *)((unsigned char *)sdata.Scan0 + (intptr_t)sv * sdata.Stride))[su];
		}
	}
	GdipBitmapUnlockBits(dst, &ddata);
	GdipBitmapUnlockBits(hBitmap, &sdata);
	return dst;
}

/* Copies width x height pixels from srcHdc (x, y) to dstHdc (x, y); only SRCCOPY is used by the program. */
long BitBlt(void *dstHdc, int dstX, int dstY, int width, int height, void *srcHdc, int srcX, int srcY, int dwRop)
{
	if (dstHdc == NULL || srcHdc == NULL || width <= 0 || height <= 0) return 0;
	cairo_t *src = *(cairo_t **)((char *)srcHdc + sizeof(void *));
	cairo_t *dst = *(cairo_t **)((char *)dstHdc + sizeof(void *));
	if (src == NULL || dst == NULL) return 0;
	cairo_surface_flush(cairo_get_target(src));
	cairo_save(dst);
	cairo_identity_matrix(dst);
	cairo_reset_clip(dst);
	cairo_set_operator(dst, CAIRO_OPERATOR_SOURCE);
	cairo_set_source_surface(dst, cairo_get_target(src), dstX - srcX, dstY - srcY);
	cairo_rectangle(dst, dstX, dstY, width, height);
	cairo_fill(dst);
	cairo_restore(dst);
	cairo_surface_flush(cairo_get_target(dst));
	return 1;
}
