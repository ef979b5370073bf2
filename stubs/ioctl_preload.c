/* Stand-in for the modem-control lines (DTR, RTS, ...) of a serial port.
 * The modem stand-in (modem.py) is a pseudo-terminal, which has no such lines, so Mono's
 * SerialPort.Open fails there with "Inappropriate ioctl for device". Loaded with LD_PRELOAD,
 * this wraps ioctl: TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC that fail with ENOTTY succeed
 * instead (TIOCMGET reports no lines set); every other call passes through unchanged. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == -1 && errno == ENOTTY &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return r;
}
