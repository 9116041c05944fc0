/*
 * Stand-in for the modem lines of a real serial port (the ESC/DataLink device's USB serial
 * adapter). The tests talk to SerialDeviceController over a socat pseudo-terminal pair; a pty
 * has no modem lines, so turning DTR/RTS on fails with "Inappropriate ioctl for device".
 * Preloaded (LD_PRELOAD) into the test host, this shim lets TIOCMBIS, TIOCMBIC, TIOCMSET and
 * TIOCMGET succeed on a pty slave, keeping the line bits per descriptor. Every other call, and
 * these calls on anything but a pty or when the real call succeeds, go to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

static int lines[4096];

static int is_pty(int fd)
{
	struct stat st;
	/* Unix98 pty slaves (/dev/pts/N) have majors 136-143. */
	return fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143;
}

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	va_start(ap, request);
	void *arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

	int rc = real_ioctl(fd, request, arg);
	if (rc == 0 || (request != TIOCMBIS && request != TIOCMBIC && request != TIOCMSET && request != TIOCMGET))
		return rc;
	int err = errno;
	if ((err != ENOTTY && err != EINVAL) || fd < 0 || fd >= 4096 || !is_pty(fd))
	{
		errno = err;
		return rc;
	}

	int *bits = arg;
	if (request == TIOCMBIS) lines[fd] |= *bits;
	else if (request == TIOCMBIC) lines[fd] &= ~*bits;
	else if (request == TIOCMSET) lines[fd] = *bits;
	else *bits = lines[fd];
	return 0;
}
