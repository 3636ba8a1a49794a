/* Stand-in for a real serial line's modem control, loaded with LD_PRELOAD into the
   program and the tests. Mono's SerialPort.Open sets RTS/DTR with TIOCMGET/TIOCMSET,
   which socat's pseudo-terminal refuses (ENOTTY). On a terminal that refuses them this
   answers both (TIOCMGET: no line set); every other ioctl goes to the real one. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
  static int (*realIoctl)(int, unsigned long, ...);
  va_list args;
  void *arg;
  int res;

  va_start(args, request);
  arg = va_arg(args, void *);
  va_end(args);

  if (!realIoctl)
  {
    realIoctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
  }

  res = realIoctl(fd, request, arg);
  if ((res < 0) && (ENOTTY == errno) && isatty(fd) &&
      ((TIOCMGET == request) || (TIOCMSET == request)))
  {
    if (TIOCMGET == request)
    {
      *(int *)arg = 0;
    }
    res = 0;
  }
  return res;
}
