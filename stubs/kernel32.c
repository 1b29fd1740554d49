/* Stand-in for Kernel32.dll's last-error value on machines without Windows: the other stand-ins
   set it, the program reads it. It is mirrored into errno, where Mono's SetLastError=true
   marshalling looks for it. */
#include <errno.h>

static unsigned int last_error;

void SetLastError(unsigned int code)
{
	last_error = code;
	errno = code;
}

unsigned int GetLastError(void)
{
	return last_error;
}
