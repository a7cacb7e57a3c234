/*
 * Stand-in for a real serial port's modem lines: an LD_PRELOAD library for Mono.
 *
 * Mono's SerialPort sets and reads the modem control lines (RTS, DTR) when it opens a port.
 * A pseudo-terminal has no such lines and refuses those ioctl requests with ENOTTY, so the
 * port would not open. Here they succeed instead, and TIOCMGET reports no line set.
 * Every other request goes to the real ioctl unchanged.
 *
 * Build: gcc -shared -fPIC -o ptyshim.so ptyshim.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, void *) = 0;
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC))
    {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
