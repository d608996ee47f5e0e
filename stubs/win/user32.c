/*
 * Stand-in for user32.dll under Mono: the window calls WinUtil and WindowsController make.
 * There is no task bar to flash and no window manager to ask, and the computer is never shut
 * down: ExitWindowsEx only reports the request on stderr. Built as libuser32.so.
 */
#include <stdio.h>

int FlashWindow(void *hwnd, int invert) { return 0; }

int SetForegroundWindow(void *hwnd) { return 1; }

int ExitWindowsEx(int flags, int reason)
{
	fprintf(stderr, "user32 stand-in: ExitWindowsEx(0x%x) ignored\n", flags);
	return 1;
}
