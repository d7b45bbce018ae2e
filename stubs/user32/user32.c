/*
 * Stand-in for user32.dll's GetAsyncKeyState, which HotkeyService calls, on X11 for Mono: it reads
 * the keyboard of the default display with XQueryKeymap and sets the high bit (0x8000) while the
 * key is down. Letter keys (virtual-key codes 'A' to 'Z') are mapped; other keys read as up.
 * Mono finds it through the dllmap in cyrovo.dll.config.
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>

static Display *display;

short GetAsyncKeyState(int vKey)
{
    char keys[32];
    KeyCode code;

    if (vKey < 'A' || vKey > 'Z')
        return 0;
    if (!display && !(display = XOpenDisplay(NULL)))
        return 0;
    code = XKeysymToKeycode(display, XK_a + (vKey - 'A'));
    if (!code)
        return 0;
    XQueryKeymap(display, keys);
    return (keys[code / 8] & (1 << (code % 8))) ? (short)0x8000 : 0;
}
