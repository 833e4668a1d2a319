/*
 * Stand-in for the tablet recorder's native driver RauschTabVCR_VB.dll (the RTVCR_* calls RauschCapture
 * makes through DllImport), a device these machines lack. Built as libRauschTabVCR_VB.so by Rausch.csproj
 * when not on Windows; Mono finds it through LD_LIBRARY_PATH.
 * - Rec writes the film named by SetFilmName as an uncompressed 24-bit AVI (160x120, 24 fps, whatever the
 *   file's extension) of a moving test pattern: a background thread appends a frame every 1/24 s while
 *   recording and not paused; Stop writes the index, fills in the header and closes the file. Windows
 *   paths are taken as given, with '\' read as '/'.
 * - GetFrame hands out the current test pattern (320x240) as an HBITMAP, which under Mono is a libgdiplus
 *   GpBitmap* (made through dlopen("libgdiplus.so.0"), so Image.FromHbitmap takes it). The bitmap is the
 *   caller's, to be deleted with gdi32 DeleteObject (the native stand-in's disposes a libgdiplus image).
 * - The preview window given to SetPreview is not painted; SetPreviewSize and SetBitrate are kept only.
 * Every call returns 0 on success, RTVCR_E_* below otherwise.
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define RTVCR_OK 0
#define RTVCR_E_NOTOPEN -1
#define RTVCR_E_STATE -2
#define RTVCR_E_FILE -3
#define RTVCR_E_ARG -4
#define RTVCR_E_GDIPLUS -5

#define FILM_W 160
#define FILM_H 120
#define FILM_FPS 24
#define FILM_STRIDE ((FILM_W * 3 + 3) & ~3)
#define FILM_FRAME (FILM_STRIDE * FILM_H)
#define GRAB_W 320
#define GRAB_H 240

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int open_count;
static void *preview_window;
static int preview_w, preview_h, bitrate;
static char film_name[4096];
static int film_overwrite;
static FILE *film;
static int recording, paused, stop_request;
static unsigned film_frames;
static long movi_pos;
static pthread_t writer;
static struct timespec opened_at;

/* The test pattern: eight colour bars over a grey strip in which a white block moves 4 px a frame. */
static uint32_t pattern(int x, int y, int w, int h, unsigned frame)
{
	static const uint32_t bars[8] = { 0xFFFFFF, 0xFFFF00, 0x00FFFF, 0x00FF00, 0xFF00FF, 0xFF0000, 0x0000FF, 0x000000 };
	if (y < h * 3 / 4)
		return bars[x * 8 / w];
	int bx = (int)((frame * 4) % (unsigned)w);
	return (x >= bx && x < bx + w / 16) ? 0xFFFFFF : 0x606060;
}

static void put32(FILE *f, uint32_t v)
{
	unsigned char b[4] = { v, v >> 8, v >> 16, v >> 24 };
	fwrite(b, 1, 4, f);
}

static void put16(FILE *f, uint16_t v)
{
	unsigned char b[2] = { v, v >> 8 };
	fwrite(b, 1, 2, f);
}

static void putcc(FILE *f, const char *cc)
{
	fwrite(cc, 1, 4, f);
}

static void patch32(FILE *f, long pos, uint32_t v)
{
	fseek(f, pos, SEEK_SET);
	put32(f, v);
}

/* RIFF/AVI header with one video stream; the sizes and frame counts are filled in by finish_avi. */
static void start_avi(FILE *f)
{
	putcc(f, "RIFF"); put32(f, 0); putcc(f, "AVI ");
	putcc(f, "LIST"); put32(f, 4 + (8 + 56) + (8 + 4 + (8 + 56) + (8 + 40))); putcc(f, "hdrl");
	putcc(f, "avih"); put32(f, 56);
	put32(f, 1000000 / FILM_FPS); put32(f, FILM_FRAME * FILM_FPS); put32(f, 0); put32(f, 0x10);
	put32(f, 0); put32(f, 0); put32(f, 1); put32(f, FILM_FRAME);
	put32(f, FILM_W); put32(f, FILM_H); put32(f, 0); put32(f, 0); put32(f, 0); put32(f, 0);
	putcc(f, "LIST"); put32(f, 4 + (8 + 56) + (8 + 40)); putcc(f, "strl");
	putcc(f, "strh"); put32(f, 56);
	putcc(f, "vids"); putcc(f, "DIB ");
	put32(f, 0); put16(f, 0); put16(f, 0); put32(f, 0);
	put32(f, 1); put32(f, FILM_FPS); put32(f, 0); put32(f, 0); put32(f, FILM_FRAME); put32(f, 0xFFFFFFFF); put32(f, 0);
	put16(f, 0); put16(f, 0); put16(f, FILM_W); put16(f, FILM_H);
	putcc(f, "strf"); put32(f, 40);
	put32(f, 40); put32(f, FILM_W); put32(f, FILM_H); put16(f, 1); put16(f, 24);
	put32(f, 0); put32(f, FILM_FRAME); put32(f, 0); put32(f, 0); put32(f, 0); put32(f, 0);
	movi_pos = ftell(f);
	putcc(f, "LIST"); put32(f, 0); putcc(f, "movi");
	fflush(f);
}

static void append_frame(FILE *f, unsigned n)
{
	static unsigned char px[FILM_FRAME];
	for (int y = 0; y < FILM_H; y++)
		for (int x = 0; x < FILM_W; x++) {
			/* bottom-up rows, BGR */
			uint32_t c = pattern(x, FILM_H - 1 - y, FILM_W, FILM_H, n);
			unsigned char *p = px + y * FILM_STRIDE + x * 3;
			p[0] = c; p[1] = c >> 8; p[2] = c >> 16;
		}
	putcc(f, "00db"); put32(f, FILM_FRAME);
	fwrite(px, 1, FILM_FRAME, f);
	fflush(f);
}

static void finish_avi(FILE *f, unsigned frames)
{
	fseek(f, 0, SEEK_END);
	putcc(f, "idx1"); put32(f, frames * 16);
	for (unsigned n = 0; n < frames; n++) {
		putcc(f, "00db"); put32(f, 0x10); put32(f, 4 + n * (8 + FILM_FRAME)); put32(f, FILM_FRAME);
	}
	long end = ftell(f);
	patch32(f, 4, (uint32_t)(end - 8));
	patch32(f, 48, frames);
	patch32(f, 140, frames);
	patch32(f, movi_pos + 4, 4 + frames * (8 + FILM_FRAME));
}

static void *write_film(void *arg)
{
	(void)arg;
	struct timespec tick = { 0, 1000000000L / FILM_FPS };
	for (;;) {
		pthread_mutex_lock(&lock);
		if (stop_request) {
			pthread_mutex_unlock(&lock);
			return NULL;
		}
		if (!paused)
			append_frame(film, film_frames++);
		pthread_mutex_unlock(&lock);
		nanosleep(&tick, NULL);
	}
}

int RTVCR_Open(void)
{
	pthread_mutex_lock(&lock);
	if (open_count++ == 0)
		clock_gettime(CLOCK_MONOTONIC, &opened_at);
	pthread_mutex_unlock(&lock);
	return RTVCR_OK;
}

int RTVCR_SetPreview(void *hwnd)
{
	if (!open_count)
		return RTVCR_E_NOTOPEN;
	preview_window = hwnd;
	return RTVCR_OK;
}

int RTVCR_SetPreviewSize(int width, int height)
{
	if (!open_count)
		return RTVCR_E_NOTOPEN;
	if (width <= 0 || height <= 0)
		return RTVCR_E_ARG;
	preview_w = width;
	preview_h = height;
	return RTVCR_OK;
}

int RTVCR_SetBitrate(int value)
{
	if (!open_count)
		return RTVCR_E_NOTOPEN;
	if (value <= 0)
		return RTVCR_E_ARG;
	bitrate = value;
	return RTVCR_OK;
}

/* The name arrives as UTF-16 (CharSet.Unicode); it is kept as UTF-8 with '\' turned into '/'. */
int RTVCR_SetFilmName(const uint16_t *name, int overwriteExistingFile)
{
	if (!open_count)
		return RTVCR_E_NOTOPEN;
	if (!name || !name[0])
		return RTVCR_E_ARG;
	char buf[sizeof film_name];
	size_t o = 0;
	for (size_t i = 0; name[i]; i++) {
		uint32_t c = name[i];
		if (c >= 0xD800 && c < 0xDC00 && name[i + 1] >= 0xDC00 && name[i + 1] < 0xE000)
			c = 0x10000 + ((c - 0xD800) << 10) + (name[++i] - 0xDC00);
		if (c == '\\')
			c = '/';
		if (o + 5 > sizeof buf)
			return RTVCR_E_ARG;
		if (c < 0x80) {
			buf[o++] = c;
		} else if (c < 0x800) {
			buf[o++] = 0xC0 | c >> 6;
			buf[o++] = 0x80 | (c & 0x3F);
		} else if (c < 0x10000) {
			buf[o++] = 0xE0 | c >> 12;
			buf[o++] = 0x80 | ((c >> 6) & 0x3F);
			buf[o++] = 0x80 | (c & 0x3F);
		} else {
			buf[o++] = 0xF0 | c >> 18;
			buf[o++] = 0x80 | ((c >> 12) & 0x3F);
			buf[o++] = 0x80 | ((c >> 6) & 0x3F);
			buf[o++] = 0x80 | (c & 0x3F);
		}
	}
	buf[o] = 0;
	pthread_mutex_lock(&lock);
	int res = RTVCR_OK;
	if (recording)
		res = RTVCR_E_STATE;
	else if (!overwriteExistingFile && access(buf, F_OK) == 0)
		res = RTVCR_E_FILE;
	else {
		memcpy(film_name, buf, o + 1);
		film_overwrite = overwriteExistingFile;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int RTVCR_Rec(void)
{
	pthread_mutex_lock(&lock);
	int res = RTVCR_OK;
	if (!open_count)
		res = RTVCR_E_NOTOPEN;
	else if (recording || !film_name[0])
		res = RTVCR_E_STATE;
	else if (!film_overwrite && access(film_name, F_OK) == 0)
		res = RTVCR_E_FILE;
	else if (!(film = fopen(film_name, "w+b")))
		res = RTVCR_E_FILE;
	else {
		start_avi(film);
		film_frames = 0;
		paused = stop_request = 0;
		recording = 1;
		if (pthread_create(&writer, NULL, write_film, NULL) != 0) {
			fclose(film);
			film = NULL;
			recording = 0;
			res = RTVCR_E_STATE;
		}
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int RTVCR_Pause(void)
{
	pthread_mutex_lock(&lock);
	int res = recording && !paused ? RTVCR_OK : RTVCR_E_STATE;
	if (res == RTVCR_OK)
		paused = 1;
	pthread_mutex_unlock(&lock);
	return res;
}

int RTVCR_Resume(void)
{
	pthread_mutex_lock(&lock);
	int res = recording && paused ? RTVCR_OK : RTVCR_E_STATE;
	if (res == RTVCR_OK)
		paused = 0;
	pthread_mutex_unlock(&lock);
	return res;
}

int RTVCR_Stop(void)
{
	pthread_mutex_lock(&lock);
	if (!recording || stop_request) {
		pthread_mutex_unlock(&lock);
		return RTVCR_E_STATE;
	}
	stop_request = 1;
	pthread_mutex_unlock(&lock);
	pthread_join(writer, NULL);
	pthread_mutex_lock(&lock);
	finish_avi(film, film_frames);
	int res = fclose(film) == 0 ? RTVCR_OK : RTVCR_E_FILE;
	film = NULL;
	recording = paused = 0;
	pthread_mutex_unlock(&lock);
	return res;
}

/* libgdiplus, as Mono's System.Drawing has loaded and started it. */
typedef struct { int X, Y, Width, Height; } GpRect;
typedef struct { unsigned Width, Height; int Stride; int PixelFormat; void *Scan0; uintptr_t Reserved; char more[128]; } GpBitmapData;
#define PixelFormat32bppRGB 0x00022009
#define ImageLockModeWrite 2
static int (*GdipCreateBitmapFromScan0)(int, int, int, int, void *, void **);
static int (*GdipBitmapLockBits)(void *, const GpRect *, unsigned, int, GpBitmapData *);
static int (*GdipBitmapUnlockBits)(void *, GpBitmapData *);
static int (*GdipDisposeImage)(void *);

static int load_gdiplus(void)
{
	if (GdipDisposeImage)
		return 1;
	void *lib = dlopen("libgdiplus.so.0", RTLD_NOW);
	if (!lib)
		lib = dlopen("libgdiplus.so", RTLD_NOW);
	if (!lib)
		return 0;
	GdipCreateBitmapFromScan0 = dlsym(lib, "GdipCreateBitmapFromScan0");
	GdipBitmapLockBits = dlsym(lib, "GdipBitmapLockBits");
	GdipBitmapUnlockBits = dlsym(lib, "GdipBitmapUnlockBits");
	GdipDisposeImage = dlsym(lib, "GdipDisposeImage");
	return GdipCreateBitmapFromScan0 && GdipBitmapLockBits && GdipBitmapUnlockBits && GdipDisposeImage;
}

int RTVCR_GetFrame(void **hbmp)
{
	*hbmp = NULL;
	pthread_mutex_lock(&lock);
	int res = RTVCR_OK;
	void *bmp = NULL;
	GpBitmapData data;
	GpRect all = { 0, 0, GRAB_W, GRAB_H };
	struct timespec now;
	if (!open_count)
		res = RTVCR_E_NOTOPEN;
	else if (!load_gdiplus() || GdipCreateBitmapFromScan0(GRAB_W, GRAB_H, 0, PixelFormat32bppRGB, NULL, &bmp) != 0)
		res = RTVCR_E_GDIPLUS;
	else if (GdipBitmapLockBits(bmp, &all, ImageLockModeWrite, PixelFormat32bppRGB, &data) != 0) {
		GdipDisposeImage(bmp);
		res = RTVCR_E_GDIPLUS;
	} else {
		clock_gettime(CLOCK_MONOTONIC, &now);
		unsigned frame = (unsigned)(((now.tv_sec - opened_at.tv_sec) * 1000 + (now.tv_nsec - opened_at.tv_nsec) / 1000000) * FILM_FPS / 1000);
		for (int y = 0; y < GRAB_H; y++) {
			uint32_t *row = (uint32_t *)((char *)data.Scan0 + (long)y * data.Stride);
			for (int x = 0; x < GRAB_W; x++)
				row[x] = 0xFF000000 | pattern(x, y, GRAB_W, GRAB_H, frame);
		}
		GdipBitmapUnlockBits(bmp, &data);
		*hbmp = bmp;
	}
	pthread_mutex_unlock(&lock);
	return res;
}

int RTVCR_Close(void)
{
	if (!open_count)
		return RTVCR_E_NOTOPEN;
	if (open_count == 1)
		RTVCR_Stop();
	pthread_mutex_lock(&lock);
	if (--open_count == 0) {
		preview_window = NULL;
		film_name[0] = 0;
	}
	pthread_mutex_unlock(&lock);
	return RTVCR_OK;
}
