/*
 * Stand-in for the modem-control lines (RTS, DTR, CTS, DSR, DCD, RI) of a serial port, on the pty that socat makes
 * for nmeagps.py. Mono's SerialPort.Open sets RTS (and DTR when DtrEnable) with ioctl TIOCMGET/TIOCMSET and throws
 * IOException "Inappropriate ioctl for device" on a device without modem lines, as a pty is; a USB GPS has them.
 * Preloaded into the program (LD_PRELOAD=.../libptymodem.so), it answers TIOCMGET/TIOCMSET/TIOCMBIS/TIOCMBIC on
 * a terminal that has no modem lines: each fd number keeps the output lines last set on it, so reading them back
 * gives what was written; the GPS drives none of the input lines. Every other ioctl goes to libc unchanged.
 * Build: gcc -shared -fPIC -O2 -Wall -o libptymodem.so ptymodem.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

#define MAXFD 1024

static int m_lines[MAXFD];

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...) = 0;
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r != -1 || errno != ENOTTY || fd < 0 || fd >= MAXFD || !isatty(fd))
		return r;
	switch (request) {
	case TIOCMGET: *(int *)arg = m_lines[fd]; return 0;
	case TIOCMSET: m_lines[fd] = *(int *)arg; return 0;
	case TIOCMBIS: m_lines[fd] |= *(int *)arg; return 0;
	case TIOCMBIC: m_lines[fd] &= ~*(int *)arg; return 0;
	}
	errno = ENOTTY;
	return r;
}
