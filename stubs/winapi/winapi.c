/* Windows stand-in for Mono: the winspool calls of NativeMethods and the user32/kernel32 calls of
 * Program.Main. A printer is installed when a folder of its name exists under the spool folder
 * (environment PRINTER_SPOOL, default /tmp/pos-spool); each document is written there as one file of
 * the raw bytes. Built as libwinspool.Drv.so and libuser32.so (and preloaded for GetConsoleWindow). */
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

typedef struct { char dir[4096]; FILE *doc; } printer;

static const char *spool(void) {
    const char *s = getenv("PRINTER_SPOOL");
    return s && *s ? s : "/tmp/pos-spool";
}

int OpenPrinterA(const char *name, void **handle, void *defaults) {
    struct stat st;
    printer *p;
    (void)defaults;
    *handle = NULL;
    if (!name || !*name || strchr(name, '/')) { errno = 1801; return 0; }
    p = calloc(1, sizeof *p);
    snprintf(p->dir, sizeof p->dir, "%s/%s", spool(), name);
    if (stat(p->dir, &st) != 0 || !S_ISDIR(st.st_mode)) { free(p); errno = 1801; return 0; }
    *handle = p;
    return 1;
}

int StartDocPrinterA(void *handle, int level, void *info) {
    static int n;
    struct timespec t;
    char file[4200];
    printer *p = handle;
    (void)level; (void)info;
    clock_gettime(CLOCK_REALTIME, &t);
    snprintf(file, sizeof file, "%s/%lld%09ld-%04d.prn", p->dir, (long long)t.tv_sec, t.tv_nsec, ++n % 10000);
    p->doc = fopen(file, "wb");
    return p->doc != NULL;
}

int StartPagePrinter(void *handle) { return handle != NULL; }
int EndPagePrinter(void *handle) { return handle != NULL; }

int WritePrinter(void *handle, const void *bytes, int count, int *written) {
    printer *p = handle;
    *written = p->doc ? (int)fwrite(bytes, 1, count, p->doc) : 0;
    return *written == count;
}

int EndDocPrinter(void *handle) {
    printer *p = handle;
    if (p->doc) fclose(p->doc);
    p->doc = NULL;
    return 1;
}

int ClosePrinter(void *handle) { free(handle); return 1; }

void *GetConsoleWindow(void) { return NULL; }
int ShowWindow(void *hwnd, int cmd) { (void)hwnd; (void)cmd; return 0; }
