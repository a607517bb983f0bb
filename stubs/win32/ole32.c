/*
 * Stand-in per OleGetClipboard e ReleaseStgMedium di ole32.dll (Windows), che qui non esiste.
 * I formati si riconoscono per nome: sotto Mono l'identificativo di DataFormats è un atomo di X11.
 * L'oggetto dati risponde al formato della shell "FileNameW" con il percorso del file che la
 * selezione CLIPBOARD di X11 offre come text/uri-list (quello che un file manager copia);
 * ogni altro formato, o nessun file offerto, riceve DV_E_FORMATETC.
 */
#include <X11/Xlib.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

#define S_OK 0
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_INVALIDARG ((int32_t)0x80070057)
#define DV_E_FORMATETC ((int32_t)0x80040064)
#define TYMED_HGLOBAL 1

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { uint16_t cfFormat; void *ptd; uint32_t dwAspect; int32_t lindex; uint32_t tymed; } FORMATETC;
typedef struct { uint32_t tymed; void *hGlobal; void *pUnkForRelease; } STGMEDIUM;

typedef struct DataObject DataObject;
typedef struct {
    int32_t (*QueryInterface)(DataObject *self, const GUID *iid, void **object);
    uint32_t (*AddRef)(DataObject *self);
    uint32_t (*Release)(DataObject *self);
    int32_t (*GetData)(DataObject *self, FORMATETC *format, STGMEDIUM *medium);
} DataObjectVtbl;
struct DataObject { const DataObjectVtbl *vtbl; int refs; };

static const uint8_t oleSuffix[8] = { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 };

static int32_t QueryInterface(DataObject *self, const GUID *iid, void **object)
{
    /* IUnknown (00000000-...) e IDataObject (0000010E-...) */
    if ((iid->data1 == 0 || iid->data1 == 0x10E) && iid->data2 == 0 && iid->data3 == 0 && memcmp(iid->data4, oleSuffix, 8) == 0) {
        self->refs++;
        *object = self;
        return S_OK;
    }
    *object = NULL;
    return E_NOINTERFACE;
}

static uint32_t AddRef(DataObject *self) { return ++self->refs; }

static uint32_t Release(DataObject *self)
{
    int refs = --self->refs;
    if (refs == 0)
        free(self);
    return refs;
}

static int hexValue(char c)
{
    return c >= '0' && c <= '9' ? c - '0' : c >= 'a' && c <= 'f' ? c - 'a' + 10 : c >= 'A' && c <= 'F' ? c - 'A' + 10 : -1;
}

/* Il percorso del primo file:// della lista, decodificato; NULL se non ce n'è. */
static char *pathFromUriList(const char *list)
{
    const char *line = list;
    while (line && *line) {
        const char *end = line + strcspn(line, "\r\n");
        if (strncmp(line, "file://", 7) == 0) {
            const char *p = strchr(line + 7, '/');
            char *path = malloc(end - line + 1), *out = path;
            for (; p && p < end; p++) {
                if (*p == '%' && p + 2 < end && hexValue(p[1]) >= 0 && hexValue(p[2]) >= 0) {
                    *out++ = (char)(hexValue(p[1]) * 16 + hexValue(p[2]));
                    p += 2;
                } else {
                    *out++ = *p;
                }
            }
            *out = 0;
            return path;
        }
        line = end + strspn(end, "\r\n");
    }
    return NULL;
}

/* Chiede alla selezione CLIPBOARD il tipo text/uri-list e ne restituisce il file. */
static char *offeredFile(Display *display)
{
    char *path = NULL;
    XEvent event;
    int waited;
    Window window = XCreateSimpleWindow(display, DefaultRootWindow(display), 0, 0, 1, 1, 0, 0, 0);
    Atom clipboard = XInternAtom(display, "CLIPBOARD", False);
    Atom property = XInternAtom(display, "AVES_CLIPBOARD_DATA", False);
    XConvertSelection(display, clipboard, XInternAtom(display, "text/uri-list", False), property, window, CurrentTime);
    XFlush(display);
    for (waited = 0; waited < 1000; waited += 5) {
        if (XCheckTypedWindowEvent(display, window, SelectionNotify, &event)) {
            if (event.xselection.property != None) {
                Atom type;
                int formatBits;
                unsigned long count, remaining;
                unsigned char *data = NULL;
                if (XGetWindowProperty(display, window, property, 0, 1 << 20, True, AnyPropertyType, &type, &formatBits, &count, &remaining, &data) == Success && data) {
                    if (formatBits == 8)
                        path = pathFromUriList((const char *)data);
                    XFree(data);
                }
            }
            break;
        }
        usleep(5000);
    }
    XDestroyWindow(display, window);
    return path;
}

/* Da UTF-8 a UTF-16 terminato da zero, in un blocco che GlobalLock restituisce così com'è. */
static uint16_t *toUtf16(const char *text)
{
    const unsigned char *s = (const unsigned char *)text;
    uint16_t *block = malloc((strlen(text) + 1) * sizeof(uint16_t)), *out = block;
    while (*s) {
        uint32_t c = *s++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- > 0 && (*s & 0xC0) == 0x80)
            c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            *out++ = (uint16_t)(0xD800 + (c >> 10));
            *out++ = (uint16_t)(0xDC00 + (c & 0x3FF));
        } else {
            *out++ = (uint16_t)c;
        }
    }
    *out = 0;
    return block;
}

static int32_t GetData(DataObject *self, FORMATETC *format, STGMEDIUM *medium)
{
    char *name, *path = NULL;
    Display *display;
    if (!format || !medium)
        return E_INVALIDARG;
    if (!(format->tymed & TYMED_HGLOBAL) || !(display = XOpenDisplay(NULL)))
        return DV_E_FORMATETC;
    name = XGetAtomName(display, format->cfFormat);
    if (name && strcmp(name, "FileNameW") == 0)
        path = offeredFile(display);
    if (name)
        XFree(name);
    XCloseDisplay(display);
    if (!path)
        return DV_E_FORMATETC;
    medium->tymed = TYMED_HGLOBAL;
    medium->hGlobal = toUtf16(path);
    medium->pUnkForRelease = NULL;
    free(path);
    return S_OK;
}

static const DataObjectVtbl dataObjectVtbl = { QueryInterface, AddRef, Release, GetData };

int32_t OleGetClipboard(DataObject **dataObject)
{
    DataObject *object = malloc(sizeof *object);
    object->vtbl = &dataObjectVtbl;
    object->refs = 1;
    *dataObject = object;
    return S_OK;
}

void ReleaseStgMedium(STGMEDIUM *medium)
{
    if (medium && medium->tymed == TYMED_HGLOBAL && medium->hGlobal) {
        free(medium->hGlobal);
        medium->hGlobal = NULL;
        medium->tymed = 0;
    }
}
