/*
 * Stand-in for dssce, the native library through which the library reaches SQL CE
 * databases on a Windows CE device, and for the device itself. Neither can be had here.
 *
 * It keeps the licence check in force: it accepts no licence and no unlicensed use, so
 * every pipe open answers InvalidLicense and no pipe is ever open. The calls that need an
 * open pipe fail as their managed callers expect a failure. Only the entry points that a
 * public call can reach while no pipe is open are exported. It also stands in for the
 * desktop's connection manager, which reports devices as they connect (see below).
 */
#include <arpa/inet.h>
#include <netinet/in.h>
#include <poll.h>
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

/* PipeStatus.InvalidLicense in Pipe.cs. */
#define PIPE_INVALID_LICENSE 6
/* SqlCeCmd2: the command cannot be written to the pipe. */
#define CMD_WRITE_FAILED -100

typedef uint16_t wchar16;
typedef int (*timeout_cb)(int *timeout);
typedef void (*abort_cb)(int hr);

typedef struct { int major, minor, build; } pipe_version;

/* Licences. */
typedef struct { int product; } licence;

static licence *licence_new(int product)
{
    licence *l = calloc(1, sizeof *l);
    if (l)
        l->product = product;
    return l;
}

void *LicenseNew(const wchar16 *user, const wchar16 *key) { return licence_new(0); }
void *ProdLicenseNew(const wchar16 *id, const wchar16 *name) { return licence_new(1); }
void LicenseDelete(void *l) { free(l); }
int LicenseIsValid(void *l) { return 0; }
int ProdLicenseCheck(void *l, const wchar16 *user, const wchar16 *key) { return 0; }
int LicenseUseDays(void *l) { return 0; }
int LicenseTrialDays(void *l) { return 0; }

/* Pipes. */
typedef struct {
    timeout_cb on_timeout;
    abort_cb on_abort;
    int timeout;
    int max_input;
    int install;
    wchar16 *dll_path;
} pipe_rec;

void *PipeNew(void)
{
    pipe_rec *p = calloc(1, sizeof *p);
    if (p)
        p->max_input = 2048;
    return p;
}

void PipeDelete(void *pipe)
{
    pipe_rec *p = pipe;
    if (p)
        free(p->dll_path);
    free(p);
}

void PipeSetTimeoutCB(void *pipe, timeout_cb cb) { ((pipe_rec *)pipe)->on_timeout = cb; }
void PipeSetAbortCB(void *pipe, abort_cb cb) { ((pipe_rec *)pipe)->on_abort = cb; }
void PipeSetTimeout(void *pipe, int timeout) { ((pipe_rec *)pipe)->timeout = timeout; }
void PipeEnableInstall(void *pipe, int enable) { ((pipe_rec *)pipe)->install = enable; }

int PipeSetMaxInputSize(void *pipe, int size)
{
    if (size <= 0)
        return 0;
    ((pipe_rec *)pipe)->max_input = size;
    return 1;
}

void PipeSetDllPath(void *pipe, const wchar16 *path)
{
    pipe_rec *p = pipe;
    size_t n = 0;
    while (path && path[n])
        n++;
    free(p->dll_path);
    p->dll_path = calloc(n + 1, sizeof(wchar16));
    if (p->dll_path && n)
        memcpy(p->dll_path, path, n * sizeof(wchar16));
}

/* The licence handed to an open, or its lack, is checked first, and never passes. */
static int licence_check(void *l)
{
    if (l == NULL || !LicenseIsValid(l))
        return PIPE_INVALID_LICENSE;
    return 0;
}

int PipeOpenLocal(void *pipe, void *l) { return licence_check(l); }
int PipeOpenRAPI(void *pipe, void *l) { return licence_check(l); }
int PipeOpenSerial(void *pipe, void *l, const wchar16 *port, int baud) { return licence_check(l); }
int PipeOpenSocketByAddr(void *pipe, void *l, const wchar16 *addr, int port) { return licence_check(l); }
int PipeOpenSocketByName(void *pipe, void *l, const wchar16 *name, int port) { return licence_check(l); }

int PipeIsOpen(void *pipe) { return 0; }
int PipeIsRunning(void *pipe) { return 0; }
int PipeIsAborted(void *pipe) { return 0; }
int PipeCountErrors(void *pipe) { return 0; }
int PipeCountCommands(void *pipe) { return 0; }
int PipeSelectServer(void *pipe, int index) { return 0; }
int PipeCopyFile(void *pipe, const wchar16 *src, const wchar16 *tgt, int fail_if_exists) { return 0; }
int PipeDeleteFile(void *pipe, const wchar16 *name) { return 0; }
int PipeGetServerVersion(void *pipe, pipe_version *v) { memset(v, 0, sizeof *v); return 0; }

int PipeGetClientVersion(pipe_version *v)
{
    v->major = 1;
    v->minor = 0;
    v->build = 0;
    return 1;
}

/* Databases. */
typedef struct { int index; } database_rec;

void *SqlCeDbNew(void)
{
    database_rec *d = calloc(1, sizeof *d);
    if (d)
        d->index = -1;
    return d;
}

void SqlCeDbDelete(void *db) { free(db); }
int SqlCeDbIsOpen(void *db) { return 0; }
int SqlCeDbGetVersion(void *db) { return 0; }
int SqlCeDbOpenEx(void *pipe, void *db, void *props) { return 0; }
int SqlCeDbCreateEx(void *pipe, void *db, void *props) { return 0; }
int SqlCeDbTrack(void *pipe, void *db, int generation) { return 0; }
int SqlCeDbTrackMarked(void *pipe, void *db, int generation) { return 0; }

/* Calls that need the device. */
int TableSetIdentity(void *pipe, void *identity) { return 0; }
int ColumnRename(void *pipe, const wchar16 *table, const wchar16 *column, const wchar16 *name) { return 0; }
int IndexRename(void *pipe, const wchar16 *table, const wchar16 *index, const wchar16 *name) { return 0; }
int RepairDatabase(void *pipe, const wchar16 *src, const wchar16 *dest, int repair, int version) { return 0; }
int RepairDatabase3(void *pipe, const wchar16 *src, const wchar16 *dest, int repair) { return 0; }
int TableTransfer(void *pipe, void *xfer, void *map) { return 0; }
int BrowseFiles(void *pipe, const wchar16 *spec, unsigned attr) { return 0; }
int SqlCeCmdCreate(void *pipe) { return CMD_WRITE_FAILED; }

/*
 * The desktop's connection manager. A client that connects to 127.0.0.1 on the port that
 * DSSCE_DEVICE_PORT gives stands for a device connecting; with the setting unset the
 * stand-in listens nowhere.
 */
/* DeviceMonitorMsg in DeviceMonitor.cs. */
#define DEVICE_CONNECT 1
#define DEVICE_DISCONNECT 2
#define MAX_DEVICES 16

typedef void (*dccman_cb)(int message, uint32_t address);

typedef struct {
    dccman_cb callback;
    int listener;
    int wake[2];
    pthread_t thread;
    int running;
} dccman_rec;

static void *dccman_listen(void *arg)
{
    dccman_rec *d = arg;
    struct pollfd fds[2 + MAX_DEVICES];
    uint32_t addresses[MAX_DEVICES];
    int n = 0;

    fds[0].fd = d->wake[0];
    fds[0].events = POLLIN;
    fds[1].fd = d->listener;
    fds[1].events = POLLIN;
    for (;;) {
        if (poll(fds, 2 + n, -1) < 0)
            continue;
        if (fds[0].revents)
            break;
        for (int i = 0; i < n; i++) {
            char buf[256];
            if (fds[2 + i].revents && recv(fds[2 + i].fd, buf, sizeof buf, 0) <= 0) {
                close(fds[2 + i].fd);
                d->callback(DEVICE_DISCONNECT, addresses[i]);
                fds[2 + i] = fds[2 + n - 1];
                addresses[i] = addresses[n - 1];
                n--;
                i--;
            }
        }
        if (fds[1].revents & POLLIN) {
            struct sockaddr_in peer;
            socklen_t len = sizeof peer;
            int fd = accept(d->listener, (struct sockaddr *)&peer, &len);
            if (fd < 0)
                continue;
            if (n == MAX_DEVICES) {
                close(fd);
                continue;
            }
            fds[2 + n].fd = fd;
            fds[2 + n].events = POLLIN;
            addresses[n] = peer.sin_addr.s_addr;
            n++;
            d->callback(DEVICE_CONNECT, peer.sin_addr.s_addr);
        }
    }
    for (int i = 0; i < n; i++)
        close(fds[2 + i].fd);
    return NULL;
}

static int dccman_start(dccman_rec *d, int port)
{
    struct sockaddr_in addr;
    int on = 1;

    memset(&addr, 0, sizeof addr);
    addr.sin_family = AF_INET;
    addr.sin_port = htons((uint16_t)port);
    addr.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    d->listener = socket(AF_INET, SOCK_STREAM, 0);
    if (d->listener < 0)
        return 0;
    setsockopt(d->listener, SOL_SOCKET, SO_REUSEADDR, &on, sizeof on);
    if (bind(d->listener, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(d->listener, 8) < 0
        || pipe(d->wake) < 0) {
        close(d->listener);
        return 0;
    }
    if (pthread_create(&d->thread, NULL, dccman_listen, d) != 0) {
        close(d->listener);
        close(d->wake[0]);
        close(d->wake[1]);
        return 0;
    }
    return 1;
}

void *DccManNewCB(dccman_cb callback)
{
    dccman_rec *d = calloc(1, sizeof *d);
    const char *setting = getenv("DSSCE_DEVICE_PORT");
    int port = setting ? atoi(setting) : 0;

    if (d == NULL)
        return NULL;
    d->callback = callback;
    if (port > 0 && port < 65536)
        d->running = dccman_start(d, port);
    return d;
}

/* Native code cannot post window messages to a Mono window: this record delivers nothing. */
void *DccManNew(void *hwnd)
{
    return calloc(1, sizeof(dccman_rec));
}

void DccManDelete(void *dccman)
{
    dccman_rec *d = dccman;
    if (d && d->running) {
        if (write(d->wake[1], "x", 1) < 0)
            shutdown(d->listener, SHUT_RDWR);
        pthread_join(d->thread, NULL);
        close(d->listener);
        close(d->wake[0]);
        close(d->wake[1]);
    }
    free(d);
}
