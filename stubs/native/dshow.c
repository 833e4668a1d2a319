/*
 * Stand-in for the few Windows system library calls the project makes on Linux under Mono:
 * - ole32.dll CoCreateInstance, which Mono calls to allocate every object deriving from the
 *   DirectShow stand-in's [ComImport] base class DirectShowLib.DsComObject;
 * - user32.dll GetDC, ReleaseDC, FindWindow and DestroyWindow (Win32, WindowUtil);
 * - gdi32.dll CreateDIBitmap (Win32, DsPlayer.CaptureFrame), building the bitmap with libgdiplus,
 *   because under Mono an HBITMAP is a libgdiplus GpBitmap*, and DeleteObject (Win32: DsPlayer, RauschCapture),
 *   disposing such a bitmap.
 * Built three times from this one file as libole32.so, libuser32.so and libgdi32.so.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <dlfcn.h>

/* ole32 */

typedef struct Unknown
{
	void **vtbl;
	int32_t refs;
} Unknown;

static const uint8_t IID_IUnknown[16] = { 0, 0, 0, 0, 0, 0, 0, 0, 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static int32_t QueryInterface(Unknown *self, const uint8_t *iid, void **out)
{
	if (iid != NULL && memcmp(iid, IID_IUnknown, 16) == 0)
	{
		__sync_add_and_fetch(&self->refs, 1);
		*out = self;
		return 0;
	}
	*out = NULL;
	return (int32_t)0x80004002; /* E_NOINTERFACE */
}

static uint32_t AddRef(Unknown *self)
{
	return (uint32_t)__sync_add_and_fetch(&self->refs, 1);
}

static uint32_t Release(Unknown *self)
{
	int32_t refs = __sync_sub_and_fetch(&self->refs, 1);
	if (refs == 0)
		free(self);
	return (uint32_t)refs;
}

static void *unknown_vtbl[3] = { (void *)QueryInterface, (void *)AddRef, (void *)Release };

/* The base class's constructor is declared by Mono as an internal call; it has nothing to do. */
static void base_ctor(void *self)
{
}

static int ctor_registered;

int32_t CoCreateInstance(const void *clsid, void *outer, uint32_t context, const void *iid, void **out)
{
	Unknown *unk;
	if (__sync_bool_compare_and_swap(&ctor_registered, 0, 1))
	{
		void (*add_internal_call)(const char *, const void *) =
			(void (*)(const char *, const void *))dlsym(RTLD_DEFAULT, "mono_add_internal_call");
		if (add_internal_call != NULL)
			add_internal_call("DirectShowLib.DsComObject::.ctor", (const void *)base_ctor);
	}
	if (out == NULL)
		return (int32_t)0x80004003; /* E_POINTER */
	unk = (Unknown *)malloc(sizeof(Unknown));
	if (unk == NULL)
	{
		*out = NULL;
		return (int32_t)0x8007000E; /* E_OUTOFMEMORY */
	}
	unk->vtbl = unknown_vtbl;
	unk->refs = 1;
	*out = unk;
	return 0;
}

/* user32: there is one screen device context and no foreign top-level windows here. */

static int screen_dc;

void *GetDC(intptr_t hwnd)
{
	return &screen_dc;
}

int32_t ReleaseDC(intptr_t hwnd, void *hdc)
{
	return hdc == &screen_dc ? 1 : 0;
}

void *FindWindow(const void *className, const void *windowName)
{
	return NULL;
}

void *FindWindowA(const char *className, const char *windowName)
{
	return NULL;
}

void *FindWindowW(const void *className, const void *windowName)
{
	return NULL;
}

int32_t DestroyWindow(void *hwnd)
{
	return 0;
}

/* gdi32 */

typedef struct BitmapInfoHeader
{
	int32_t biSize;
	int32_t biWidth;
	int32_t biHeight;
	int16_t biPlanes;
	int16_t biBitCount;
	int32_t biCompression;
	int32_t biSizeImage;
	int32_t biXPelsPerMeter;
	int32_t biYPelsPerMeter;
	int32_t biClrUsed;
	int32_t biClrImportant;
} BitmapInfoHeader;

#define CBM_INIT 4
#define BI_RGB 0
#define PixelFormat24bppRGB 0x00021808
#define PixelFormat32bppRGB 0x00022009

typedef struct GpRect
{
	int32_t X, Y, Width, Height;
} GpRect;

/* GDI+'s BitmapData; libgdiplus may keep more after it, so it gets room to spare. */
typedef struct LockedBits
{
	uint32_t Width;
	uint32_t Height;
	int32_t Stride;
	int32_t PixelFormat;
	uint8_t *Scan0;
	uintptr_t Reserved;
	uint8_t spare[256];
} LockedBits;

typedef int (*CreateFromScan0Fn)(int, int, int, int, uint8_t *, void **);
typedef int (*LockBitsFn)(void *, const GpRect *, uint32_t, int, LockedBits *);
typedef int (*UnlockBitsFn)(void *, LockedBits *);
typedef int (*DisposeImageFn)(void *);

#define ImageLockModeWrite 2

/* libgdiplus, opened on first use; NULL if it cannot be loaded. */
static void *Gdiplus(void)
{
	static void *gdiplus;

	if (gdiplus == NULL)
		gdiplus = dlopen("libgdiplus.so.0", RTLD_LAZY | RTLD_GLOBAL);
	return gdiplus;
}

/*
 * Makes a bitmap of the header's size; with CBM_INIT it holds the DIB bits laid out as lpbmi
 * describes them (24 or 32 bits, uncompressed, bottom-up unless the height is negative).
 */
void *CreateDIBitmap(void *hdc, const BitmapInfoHeader *lpbmih, uint32_t fdwInit, const uint8_t *lpbInit,
	const BitmapInfoHeader *lpbmi, uint32_t fuUsage)
{
	void *gdiplus;
	CreateFromScan0Fn createFromScan0;
	LockBitsFn lockBits;
	UnlockBitsFn unlockBits;
	DisposeImageFn disposeImage;
	const BitmapInfoHeader *src = (fdwInit & CBM_INIT) && lpbmi != NULL ? lpbmi : lpbmih;
	int width, height, bpp, format, stride, y;
	void *bitmap = NULL;
	GpRect all;
	LockedBits locked;

	if (lpbmih == NULL || lpbmih->biWidth <= 0 || lpbmih->biHeight == 0)
		return NULL;
	width = lpbmih->biWidth;
	height = abs(lpbmih->biHeight);
	bpp = src->biBitCount;
	if (src->biCompression != BI_RGB || (bpp != 24 && bpp != 32) || src->biWidth != width || abs(src->biHeight) != height)
		return NULL;
	format = bpp == 24 ? PixelFormat24bppRGB : PixelFormat32bppRGB;

	gdiplus = Gdiplus();
	if (gdiplus == NULL)
		return NULL;
	createFromScan0 = (CreateFromScan0Fn)dlsym(gdiplus, "GdipCreateBitmapFromScan0");
	lockBits = (LockBitsFn)dlsym(gdiplus, "GdipBitmapLockBits");
	unlockBits = (UnlockBitsFn)dlsym(gdiplus, "GdipBitmapUnlockBits");
	disposeImage = (DisposeImageFn)dlsym(gdiplus, "GdipDisposeImage");
	if (createFromScan0 == NULL || lockBits == NULL || unlockBits == NULL || disposeImage == NULL)
		return NULL;

	/* The bitmap owns its pixels (a null scan0), which are then written through LockBits. */
	if (createFromScan0(width, height, 0, format, NULL, &bitmap) != 0)
		return NULL;
	if ((fdwInit & CBM_INIT) && lpbInit != NULL)
	{
		all.X = 0;
		all.Y = 0;
		all.Width = width;
		all.Height = height;
		memset(&locked, 0, sizeof(locked));
		if (lockBits(bitmap, &all, ImageLockModeWrite, format, &locked) != 0)
		{
			disposeImage(bitmap);
			return NULL;
		}
		stride = ((width * bpp / 8) + 3) & ~3;
		/* GDI+ rows run top-down; a DIB with a positive height is stored bottom-up. */
		for (y = 0; y < height; y++)
		{
			int from = src->biHeight > 0 ? height - 1 - y : y;
			memcpy(locked.Scan0 + (intptr_t)y * locked.Stride, lpbInit + (size_t)from * stride, (size_t)(width * bpp / 8));
		}
		unlockBits(bitmap, &locked);
	}
	return bitmap;
}

/* Deletes a bitmap (the only GDI object handed out here): under Mono an HBITMAP is a libgdiplus image. */
int32_t DeleteObject(void *obj)
{
	void *gdiplus = Gdiplus();
	DisposeImageFn disposeImage = gdiplus == NULL ? NULL : (DisposeImageFn)dlsym(gdiplus, "GdipDisposeImage");
	return obj != NULL && disposeImage != NULL && disposeImage(obj) == 0;
}
