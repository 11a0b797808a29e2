/* Test aid, not part of the program: an LD_PRELOAD library that lets Mono's SerialPort open a
   pseudo-terminal (the stand-in for a device cable). Mono sets the modem lines (DTR/RTS) when it
   opens a port; a pty has none and answers ENOTTY. This ioctl passes every call on and, only for
   the modem-line requests that fail with ENOTTY, reports success (TIOCMGET reads 0). A pty has no
   parity either: the kernel drops PARENB, and glibc's tcsetattr reports EINVAL when nothing else
   changed (a pty reopened with parity), so such a call is retried without PARENB. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <termios.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int r;

    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    r = real_ioctl(fd, request, arg);
    if (r == -1 && errno == ENOTTY &&
        (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
        if (request == TIOCMGET && arg)
            *(int *)arg = 0;
        errno = 0;
        return 0;
    }
    return r;
}

int tcsetattr(int fd, int actions, const struct termios *t)
{
    static int (*real_tcsetattr)(int, int, const struct termios *);
    struct termios plain;
    int r;

    if (!real_tcsetattr)
        real_tcsetattr = (int (*)(int, int, const struct termios *))dlsym(RTLD_NEXT, "tcsetattr");
    r = real_tcsetattr(fd, actions, t);
    if (r == -1 && errno == EINVAL && (t->c_cflag & PARENB)) {
        plain = *t;
        plain.c_cflag &= ~PARENB;
        r = real_tcsetattr(fd, actions, &plain);
    }
    return r;
}
