/*
 * Stand-in per le funzioni della clipboard di user32.dll (Windows), che qui non esiste.
 * Lavora sulla selezione CLIPBOARD di X11, quella usata da WinForms di Mono.
 */
#include <X11/Xlib.h>
#include <stdint.h>
#include <string.h>

int OpenClipboard(void *hwnd) { return 1; }
int CloseClipboard(void) { return 1; }

/* Svuota davvero la clipboard: la selezione CLIPBOARD resta senza proprietario. */
int EmptyClipboard(void)
{
    Display *display = XOpenDisplay(NULL);
    if (!display)
        return 0;
    XSetSelectionOwner(display, XInternAtom(display, "CLIPBOARD", False), None, CurrentTime);
    XSync(display, False);
    XCloseDisplay(display);
    return 1;
}

/* Nessuna finestra tiene aperta la clipboard. */
void *GetOpenClipboardWindow(void) { return NULL; }

int GetWindowText(void *hwnd, char *text, int max)
{
    if (max > 0)
        memset(text, 0, 2);
    return 0;
}
