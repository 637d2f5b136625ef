/*
 * Stand-in for the three Windows user32.dll functions that FTSWTool imports and Mono does not
 * have. Built as libuser32.so beside the executable (stubs/user32.targets), where Mono finds it
 * for [DllImport("user32.dll")].
 */
#include <stdint.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define VK_ESCAPE 0x1B

/* Key state on the X display: the high bit is set while the key is down. */
short GetAsyncKeyState(int vKey)
{
    static Display *display = NULL;
    KeySym keySym;
    KeyCode keyCode;
    char keys[32];

    if (vKey == VK_ESCAPE) {
        keySym = XK_Escape;
    }
    else if ((vKey >= '0' && vKey <= '9') || (vKey >= 'A' && vKey <= 'Z')) {
        keySym = (KeySym)vKey;
    }
    else {
        return 0;
    }

    if (display == NULL) {
        display = XOpenDisplay(NULL);
        if (display == NULL) {
            return 0;
        }
    }
    keyCode = XKeysymToKeycode(display, keySym);
    if (keyCode == 0) {
        return 0;
    }
    XQueryKeymap(display, keys);
    return (keys[keyCode / 8] & (1 << (keyCode % 8))) ? (short)0x8000 : 0;
}

/* The virtual pedal (stubs/OTAUTIL) posts device arrivals itself; a handle is all that is needed. */
void *RegisterDeviceNotification(void *hRecipient, void *notificationFilter, unsigned int flags)
{
    static intptr_t lastHandle = 0;
    (void)notificationFilter;
    (void)flags;
    if (hRecipient == NULL) {
        return NULL;
    }
    return (void *)++lastHandle;
}

int UnregisterDeviceNotification(void *handle)
{
    return handle != NULL;
}
