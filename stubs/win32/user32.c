/*
 * Stand-in per le funzioni della clipboard di user32.dll (Windows), che qui non esiste.
 * Lavora sulla selezione CLIPBOARD di X11, quella usata da WinForms di Mono.
 */
#include <X11/Xlib.h>
#include <stdint.h>
#include <string.h>
#include <pthread.h>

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

/* Un identificativo per nome, da 0xC000 in su come su Windows. */
#define MAX_FORMATS 256
static char formats[MAX_FORMATS][128];
static int formatCount;
static pthread_mutex_t formatsLock = PTHREAD_MUTEX_INITIALIZER;

unsigned int RegisterClipboardFormat(const char *name)
{
    unsigned int id = 0;
    int i;
    if (!name || !*name || strlen(name) >= sizeof formats[0])
        return 0;
    pthread_mutex_lock(&formatsLock);
    for (i = 0; i < formatCount && strcmp(formats[i], name) != 0; i++)
        ;
    if (i == formatCount && formatCount < MAX_FORMATS)
        strcpy(formats[formatCount++], name);
    if (i < formatCount)
        id = 0xC000 + i;
    pthread_mutex_unlock(&formatsLock);
    return id;
}

int GetClipboardFormatNameA(unsigned int format, char *name, int max)
{
    int length = 0;
    pthread_mutex_lock(&formatsLock);
    if (format >= 0xC000 && format - 0xC000 < (unsigned int)formatCount && max > 0) {
        strncpy(name, formats[format - 0xC000], max - 1);
        name[max - 1] = 0;
        length = strlen(name);
    }
    pthread_mutex_unlock(&formatsLock);
    return length;
}
