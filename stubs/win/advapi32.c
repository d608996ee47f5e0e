/*
 * Stand-in for advapi32.dll under Mono: the token calls WindowsController makes before a
 * shutdown. They succeed and change nothing. Built as libadvapi32.so.
 */
#include <string.h>

int OpenProcessToken(void *process, int access, void **token)
{
	*token = (void *)1;
	return 1;
}

int LookupPrivilegeValueW(const void *system, const void *name, long long *luid)
{
	*luid = 0;
	return 1;
}

int AdjustTokenPrivileges(void *token, int disable_all, void *state, int length, void *previous, void *return_length)
{
	return 1;
}
