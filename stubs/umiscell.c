/* Stand-in for UMiscell.dll's hardware dongle on machines without one: the dongle's ID is
   the 16 hex digits in the DONGLE_ID environment variable; without it there is no dongle. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

int GetDogID(unsigned char *id)
{
	const char *hex = getenv("DONGLE_ID");
	unsigned int value;
	int i;
	if (hex == NULL || strlen(hex) != 16 || strspn(hex, "0123456789abcdefABCDEF") != 16)
		return 1;
	for (i = 0; i < 8; i++)
	{
		sscanf(hex + 2 * i, "%2x", &value);
		id[i] = (unsigned char)value;
	}
	return 0;
}
