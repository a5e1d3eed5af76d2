/*
 * Stand-in for user32.dll's PrintWindow, the one user32 call HwTest makes (its self-test
 * screenshots), for Mono on Linux. Mapped in the program's App.config by
 * <dllmap dll="user32.dll" target="libuser32.so" os="!windows"/>.
 * Under Mono a Control's Handle is its X11 window, and the HDC from Graphics.GetHdc is
 * libgdiplus's GpGraphics pointer, marked busy until ReleaseHdc. The window's pixels are read
 * with XGetImage and drawn onto that Graphics through a libgdiplus bitmap. Like PrintWindow, it
 * must see a window's own content even where another window covered it a moment ago, so from the
 * first call on the top-level windows are kept off-screen by the Composite extension.
 */
#include <stdint.h>
#include <stdlib.h>
#include <X11/Xlib.h>
#include <X11/Xutil.h>
#include <X11/extensions/Xcomposite.h>

typedef void GpGraphics;
typedef void GpBitmap;
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, unsigned char *scan0, GpBitmap **bitmap);
int GdipDrawImageI(GpGraphics *graphics, GpBitmap *image, int x, int y);
int GdipDisposeImage(GpBitmap *image);
int GdipGetDC(GpGraphics *graphics, void **hdc);
int GdipReleaseDC(GpGraphics *graphics, void *hdc);
#define PixelFormat32bppARGB 0x26200A

static int quiet(Display *d, XErrorEvent *e) { (void)d; (void)e; return 0; }

/* Shift that brings the top bit of mask down to bit 7 of a byte. */
static int shift_of(unsigned long mask)
{
    int s = 0;
    while (mask > 0xFF) { mask >>= 1; s++; }
    return s;
}

/* Kept open: the redirection lasts as long as the connection that asked for it. */
static Display *dpy;

int PrintWindow(void *hwnd, void *hdc, unsigned int flags)
{
    (void)flags;
    if (!dpy) {
        if (!(dpy = XOpenDisplay(NULL))) return 0;
        XCompositeRedirectSubwindows(dpy, DefaultRootWindow(dpy), CompositeRedirectAutomatic);
    }
    int (*old)(Display *, XErrorEvent *) = XSetErrorHandler(quiet);
    int ok = 0;
    XWindowAttributes wa;
    XImage *img = NULL;
    Window win = (Window)(uintptr_t)hwnd;
    if (XGetWindowAttributes(dpy, win, &wa) && wa.width > 0 && wa.height > 0)
        img = XGetImage(dpy, win, 0, 0, wa.width, wa.height, AllPlanes, ZPixmap);
    XSync(dpy, False);
    XSetErrorHandler(old);
    if (img) {
        int w = img->width, h = img->height;
        int rs = shift_of(img->red_mask), gs = shift_of(img->green_mask), bs = shift_of(img->blue_mask);
        uint32_t *px = malloc((size_t)w * h * 4);
        if (px) {
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++) {
                    unsigned long p = XGetPixel(img, x, y);
                    px[y * w + x] = 0xFF000000u
                        | (uint32_t)((p & img->red_mask) >> rs & 0xFF) << 16
                        | (uint32_t)((p & img->green_mask) >> gs & 0xFF) << 8
                        | (uint32_t)((p & img->blue_mask) >> bs & 0xFF);
                }
            GpBitmap *bmp = NULL;
            if (GdipCreateBitmapFromScan0(w, h, w * 4, PixelFormat32bppARGB, (unsigned char *)px, &bmp) == 0) {
                /* The Graphics is busy while its HDC is out: release it, draw, and take it again. */
                void *again = NULL;
                GdipReleaseDC(hdc, hdc);
                ok = GdipDrawImageI(hdc, bmp, 0, 0) == 0;
                GdipGetDC(hdc, &again);
                GdipDisposeImage(bmp);
            }
            free(px);
        }
        XDestroyImage(img);
    }
    return ok;
}
