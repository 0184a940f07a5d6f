/* Stand-in for the modem lines of the meter's CP210x chip. A pty has none, so ioctl TIOCMGET,
 * TIOCMSET, TIOCMBIS and TIOCMBIC fail there with ENOTTY, and Mono's SerialPort won't open it.
 * Loaded with LD_PRELOAD by stubs/run, this makes those calls succeed on modem bits that it keeps;
 * every other call passes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

static int bits;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*next)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    int *arg = va_arg(args, int *);
    va_end(args);
    if (!next)
        next = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    int result = next(fd, request, arg);
    if (result != -1 || errno != ENOTTY)
        return result;
    switch (request) {
    case TIOCMGET: *arg = bits; return 0;
    case TIOCMSET: bits = *arg; return 0;
    case TIOCMBIS: bits |= *arg; return 0;
    case TIOCMBIC: bits &= ~*arg; return 0;
    }
    return result;
}
