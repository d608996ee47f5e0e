/*
 * Stand-in for powrprof.dll under Mono: the computer is not suspended; the request is reported
 * on stderr. Built as libpowrprof.so.
 */
#include <stdio.h>

int SetSuspendState(int hibernate, int force_critical, int disable_wake_event)
{
	fprintf(stderr, "powrprof stand-in: SetSuspendState(%s) ignored\n", hibernate ? "hibernate" : "suspend");
	return 1;
}
