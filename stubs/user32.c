/*
 * Stand-in for Windows' user32.dll, for running the dock helper on Linux over X11 (libX11).
 * It exports the calls that src/Program.cs imports. Handles are X window ids, and the window
 * styles are kept as CARDINAL properties on the X window, so that every process sees them.
 */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>

static Display *dpy;
static int failed;

/* Records a failed request instead of ending the process, as Xlib's default handler would. */
static int on_error(Display *d, XErrorEvent *e) { failed = 1; return 0; }

/* Opens the display from $DISPLAY on first use and clears the last failure. */
static int ready(void)
{
    if (!dpy) {
        XSetErrorHandler(on_error);
        dpy = XOpenDisplay(NULL);
    }
    failed = 0;
    return dpy != NULL;
}

/* Sends what was asked and waits for the server, so that a bad handle shows as a failure. */
static int done(void)
{
    XSync(dpy, False);
    return !failed;
}

static Atom style_atom(int i)
{
    return XInternAtom(dpy, i == -16 ? "_WIN32_STYLE" : "_WIN32_EXSTYLE", False);
}

int IsWindow(intptr_t h)
{
    XWindowAttributes a;
    return ready() && XGetWindowAttributes(dpy, h, &a) && done();
}

intptr_t SetParent(intptr_t c, intptr_t p)
{
    Window root, old, *kids;
    unsigned int n;
    XWindowAttributes a;
    if (!ready() || !XGetWindowAttributes(dpy, c, &a) || !XQueryTree(dpy, c, &root, &old, &kids, &n))
        return 0;
    XFree(kids);
    XReparentWindow(dpy, c, p ? p : root, a.x, a.y);
    return done() ? old : 0;
}

intptr_t GetWindowLongPtrW(intptr_t h, int i)
{
    Atom type;
    int format;
    unsigned long n, left;
    unsigned char *data = NULL;
    intptr_t v = 0;
    if (ready() && XGetWindowProperty(dpy, h, style_atom(i), 0, 1, False, XA_CARDINAL,
            &type, &format, &n, &left, &data) == Success && n)
        v = (uint32_t)*(unsigned long *)data;
    if (data)
        XFree(data);
    return v;
}

intptr_t SetWindowLongPtrW(intptr_t h, int i, intptr_t v)
{
    intptr_t old = GetWindowLongPtrW(h, i);
    unsigned long value = (uint32_t)v;
    if (!dpy)
        return 0;
    XChangeProperty(dpy, h, style_atom(i), XA_CARDINAL, 32, PropModeReplace,
        (unsigned char *)&value, 1);
    done();
    return old;
}

/* Honours SWP_NOSIZE (1), SWP_NOMOVE (2) and SWP_SHOWWINDOW; the other flags mean nothing on X. */
int SetWindowPos(intptr_t h, intptr_t after, int x, int y, int w, int hh, unsigned int flags)
{
    XWindowChanges to = { x, y, w, hh };
    if (!ready())
        return 0;
    XConfigureWindow(dpy, h, (flags & 1 ? 0 : CWWidth | CWHeight) | (flags & 2 ? 0 : CWX | CWY),
        &to);
    if (flags & 0x40)   /* SWP_SHOWWINDOW */
        XMapWindow(dpy, h);
    return done();
}

int ShowWindow(intptr_t h, int cmd)
{
    XWindowAttributes a;
    if (!ready() || !XGetWindowAttributes(dpy, h, &a))
        return 0;
    if (cmd)
        XMapWindow(dpy, h);
    else
        XUnmapWindow(dpy, h);
    done();
    return a.map_state != IsUnmapped;
}
