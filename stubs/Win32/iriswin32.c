/* Stands in for the few Windows user32/shell32/gdi32 calls of SyteRio ("Iris") that have no
 * Linux library, so the program runs under Mono: Iris.exe.config maps user32.dll, shell32.dll
 * and gdi32.dll here on non-Windows systems (Mono dllmap). There is no Windows window manager or shell, so:
 *   SendMessage     - the message is not handled: returns 0 (no drag, no cue banner)
 *   ReleaseCapture  - nothing holds the capture: succeeds
 *   SHChangeNotify  - there is no shell to notify: nothing happens
 *   SHFileOperation - FO_DELETE with FOF_ALLOWUNDO moves each file to the desktop's trash
 *                     ($XDG_DATA_HOME/Trash, the freedesktop.org layout), the Linux Recycle
 *                     Bin; any other operation fails. Returns 0 when every file went.
 *   DeleteObject    - (gdi32) the GDI objects Iris hands out are the HBITMAPs of its thumbnails,
 *                     which under Mono are libgdiplus bitmaps (Bitmap.GetHbitmap): freed there.
 * Functions not here (SHCreateItemFromParsingName) fail as missing entry points, which the
 * callers already catch. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <sys/stat.h>
#include <libgen.h>
#include <dlfcn.h>

intptr_t SendMessage(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
intptr_t SendMessageW(void *hwnd, int msg, intptr_t wparam, intptr_t lparam) { return 0; }
int ReleaseCapture(void) { return 1; }
void SHChangeNotify(int event, unsigned int flags, const void *item1, const void *item2) { }

typedef struct {            /* SHFILEOPSTRUCTW, strings UTF-16 */
    void *hwnd;
    uint32_t wFunc;
    const uint16_t *pFrom, *pTo;
    uint16_t fFlags;
    int32_t fAnyOperationsAborted;
    void *hNameMappings;
    const uint16_t *lpszProgressTitle;
} SHFILEOPSTRUCTW;

/* One UTF-16 name to UTF-8; returns the number of UTF-16 units read, 0 at the list's end. */
static size_t utf8(const uint16_t *s, char *out, size_t cap) {
    size_t i = 0, o = 0;
    for (; s[i]; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (o + 4 >= cap) break;
        if (c < 0x80) out[o++] = (char)c;
        else if (c < 0x800) { out[o++] = 0xC0 | c >> 6; out[o++] = 0x80 | (c & 63); }
        else if (c < 0x10000) { out[o++] = 0xE0 | c >> 12; out[o++] = 0x80 | (c >> 6 & 63); out[o++] = 0x80 | (c & 63); }
        else { out[o++] = 0xF0 | c >> 18; out[o++] = 0x80 | (c >> 12 & 63); out[o++] = 0x80 | (c >> 6 & 63); out[o++] = 0x80 | (c & 63); }
    }
    out[o] = 0;
    return i;
}

static void mkdirs(const char *dir) {      /* mkdir -p */
    char d[4096];
    snprintf(d, sizeof d, "%s", dir);
    for (char *p = d + 1; *p; p++)
        if (*p == '/') { *p = 0; mkdir(d, 0700); *p = '/'; }
    mkdir(d, 0700);
}

static int trash(const char *path) {
    char root[4096], files[4200], info[4200], dst[8400], meta[8400], full[4096], name[1024], when[32];
    const char *xdg = getenv("XDG_DATA_HOME"), *home = getenv("HOME");
    if (xdg && *xdg) snprintf(root, sizeof root, "%s/Trash", xdg);
    else if (home) snprintf(root, sizeof root, "%s/.local/share/Trash", home);
    else return -1;
    snprintf(files, sizeof files, "%s/files", root);
    snprintf(info, sizeof info, "%s/info", root);
    mkdirs(files); mkdirs(info);
    if (!realpath(path, full)) return -1;
    char base[4096]; snprintf(base, sizeof base, "%s", full);
    snprintf(name, sizeof name, "%s", basename(base));
    /* A name already in the trash gets a number: "a.aep", "a.2.aep"... */
    struct stat st;
    for (int n = 1; n < 10000; n++) {
        char try_[1100];
        if (n == 1) snprintf(try_, sizeof try_, "%s", name); else snprintf(try_, sizeof try_, "%s.%d", name, n);
        snprintf(dst, sizeof dst, "%s/%s", files, try_);
        snprintf(meta, sizeof meta, "%s/%s.trashinfo", info, try_);
        if (stat(dst, &st) != 0 && stat(meta, &st) != 0) break;
    }
    FILE *f = fopen(meta, "w");
    if (!f) return -1;
    time_t t = time(NULL);
    strftime(when, sizeof when, "%Y-%m-%dT%H:%M:%S", localtime(&t));
    fputs("[Trash Info]\nPath=", f);
    for (const unsigned char *p = (const unsigned char *)full; *p; p++)   /* URL-encoded, '/' kept */
        if ((*p >= 'a' && *p <= 'z') || (*p >= 'A' && *p <= 'Z') || (*p >= '0' && *p <= '9') || strchr("/-_.~", *p)) fputc(*p, f);
        else fprintf(f, "%%%02X", *p);
    fprintf(f, "\nDeletionDate=%s\n", when);
    fclose(f);
    if (rename(full, dst) != 0) { remove(meta); return -1; }
    return 0;
}

int SHFileOperation(SHFILEOPSTRUCTW *op) {
    const uint16_t FO_DELETE = 3, FOF_ALLOWUNDO = 0x40;
    if (!op || op->wFunc != FO_DELETE || !(op->fFlags & FOF_ALLOWUNDO) || !op->pFrom) return 1;
    int failed = 0;
    char path[4096];
    for (const uint16_t *p = op->pFrom; *p; ) {
        size_t n = utf8(p, path, sizeof path);
        if (trash(path) != 0) failed = 1;
        p += n + 1;
    }
    op->fAnyOperationsAborted = 0;
    return failed;
}
int SHFileOperationW(SHFILEOPSTRUCTW *op) { return SHFileOperation(op); }

int DeleteObject(void *h) {
    void *lib = dlopen("libgdiplus.so.0", RTLD_LAZY | RTLD_NOLOAD);   /* loaded by System.Drawing */
    int (*dispose)(void *) = lib ? (int (*)(void *))dlsym(lib, "GdipDisposeImage") : NULL;
    int ok = h && dispose && dispose(h) == 0;
    if (lib) dlclose(lib);
    return ok;
}
