/*
 * Stand-in for the VISA library (Keysight agvisa32, NI visa32), not the real one.
 * It holds only the calls that SignalStudio.IO's GPIB drivers make, with the signatures
 * they declare. A session "GPIB<board>::<address>::INSTR" on the board that this build
 * serves (VISA_BOARD, given at compile time) is a TCP connection to the instrument
 * stand-in (stubs/Instrument) at 127.0.0.1:5025, whatever the address.
 * visa.targets builds it as agvisa32.dll.so (board 0) and visa32.dll.so (board 1).
 */
#include <arpa/inet.h>
#include <errno.h>
#include <netinet/in.h>
#include <stdio.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <unistd.h>

#ifndef VISA_BOARD
#define VISA_BOARD 0
#endif

/* status numbers, as the drivers' constants give them */
#define VI_SUCCESS 0
#define VI_SUCCESS_MAX_CNT 0x3FFF0006
#define VI_ERROR_INV_OBJECT ((int)0xBFFF000E)
#define VI_ERROR_RSRC_NFOUND ((int)0xBFFF0011)
#define VI_ERROR_INV_RSRC_NAME ((int)0xBFFF0012)
#define VI_ERROR_TMO ((int)0xBFFF0015)
#define VI_ERROR_NSUP_ATTR ((int)0xBFFF001D)
#define VI_ERROR_ALLOC ((int)0xBFFF003C)
#define VI_ERROR_IO ((int)0xBFFF003E)
#define VI_ERROR_INTF_NUM_NCONFIG ((int)0xBFFF00A5)

#define VI_ATTR_TMO_VALUE 0x3FFF001AU

#define MAX_SESSIONS 64

/* session n is sessions[n - 1]; a resource manager session has no socket (fd -1) */
static struct session
{
    int used;
    int fd;
    unsigned int timeout;
} sessions[MAX_SESSIONS];

static struct session *find(unsigned int vi)
{
    if (vi < 1 || vi > MAX_SESSIONS || !sessions[vi - 1].used)
        return NULL;
    return &sessions[vi - 1];
}

static void applyTimeout(struct session *s)
{
    struct timeval tv = { s->timeout / 1000, (s->timeout % 1000) * 1000 };
    setsockopt(s->fd, SOL_SOCKET, SO_RCVTIMEO, &tv, sizeof tv);
    setsockopt(s->fd, SOL_SOCKET, SO_SNDTIMEO, &tv, sizeof tv);
}

static int newSession(int fd, unsigned int *vi)
{
    for (unsigned int i = 0; i < MAX_SESSIONS; i++)
    {
        if (!sessions[i].used)
        {
            sessions[i].used = 1;
            sessions[i].fd = fd;
            sessions[i].timeout = 2000;
            if (fd >= 0)
                applyTimeout(&sessions[i]);
            *vi = i + 1;
            return VI_SUCCESS;
        }
    }
    return VI_ERROR_ALLOC;
}

int viOpenDefaultRM(unsigned int *rm)
{
    return newSession(-1, rm);
}

int viOpen(unsigned int rm, const char *name, unsigned int mode, unsigned int openTimeout, unsigned int *vi)
{
    int board, address, end = 0;
    struct sockaddr_in instrument = { 0 };
    int fd, status;

    if (find(rm) == NULL)
        return VI_ERROR_INV_OBJECT;
    if (sscanf(name, "GPIB%d::%d::INSTR%n", &board, &address, &end) != 2 || end == 0 || name[end] != '\0')
        return VI_ERROR_INV_RSRC_NAME;
    if (board != VISA_BOARD)
        return VI_ERROR_INTF_NUM_NCONFIG;

    instrument.sin_family = AF_INET;
    instrument.sin_port = htons(5025);
    instrument.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0 || connect(fd, (struct sockaddr *)&instrument, sizeof instrument) != 0)
    {
        if (fd >= 0)
            close(fd);
        return VI_ERROR_RSRC_NFOUND;
    }
    status = newSession(fd, vi);
    if (status != VI_SUCCESS)
        close(fd);
    return status;
}

int viClose(unsigned int vi)
{
    struct session *s = find(vi);
    if (s == NULL)
        return VI_ERROR_INV_OBJECT;
    if (s->fd >= 0)
        close(s->fd);
    s->used = 0;
    return VI_SUCCESS;
}

int viWrite(unsigned int vi, const unsigned char *buf, unsigned int count, unsigned int *retCount)
{
    struct session *s = find(vi);
    unsigned int sent = 0;
    if (s == NULL || s->fd < 0)
        return VI_ERROR_INV_OBJECT;
    while (sent < count)
    {
        ssize_t n = send(s->fd, buf + sent, count - sent, MSG_NOSIGNAL);
        if (n < 0)
        {
            *retCount = sent;
            return errno == EAGAIN || errno == EWOULDBLOCK ? VI_ERROR_TMO : VI_ERROR_IO;
        }
        sent += n;
    }
    *retCount = sent;
    return VI_SUCCESS;
}

/* reads byte by byte, so that nothing past the LF is taken from the socket */
int viRead(unsigned int vi, unsigned char *buf, unsigned int count, unsigned int *retCount)
{
    struct session *s = find(vi);
    unsigned int got = 0;
    if (s == NULL || s->fd < 0)
        return VI_ERROR_INV_OBJECT;
    while (got < count)
    {
        ssize_t n = recv(s->fd, buf + got, 1, 0);
        if (n <= 0)
        {
            *retCount = got;
            return n < 0 && (errno == EAGAIN || errno == EWOULDBLOCK) ? VI_ERROR_TMO : VI_ERROR_IO;
        }
        if (buf[got++] == '\n')
        {
            *retCount = got;
            return VI_SUCCESS;
        }
    }
    *retCount = got;
    return VI_SUCCESS_MAX_CNT;
}

int viSetAttribute(unsigned int vi, unsigned int attribute, unsigned int *value)
{
    struct session *s = find(vi);
    if (s == NULL)
        return VI_ERROR_INV_OBJECT;
    if (attribute != VI_ATTR_TMO_VALUE)
        return VI_ERROR_NSUP_ATTR;
    s->timeout = *value;
    if (s->fd >= 0)
        applyTimeout(s);
    return VI_SUCCESS;
}

int viGetAttribute(unsigned int vi, unsigned int attribute, unsigned int *value)
{
    struct session *s = find(vi);
    if (s == NULL)
        return VI_ERROR_INV_OBJECT;
    if (attribute != VI_ATTR_TMO_VALUE)
        return VI_ERROR_NSUP_ATTR;
    *value = s->timeout;
    return VI_SUCCESS;
}
