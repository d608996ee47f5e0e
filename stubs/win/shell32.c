/*
 * Stand-in for shell32.dll under Mono: what WinUtil calls. ShellExecuteW hands a file, folder
 * or URL to xdg-open, runs a program with its arguments, and turns "explorer /select,<path>"
 * into opening the folder of <path>. SHFileOperationW deletes files (there is no recycle bin).
 * Built as libshell32.so.
 */
#include <libgen.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <sys/wait.h>
#include <unistd.h>

/* UTF-16 (as Mono passes Unicode strings) to a new UTF-8 string; NULL stays NULL. */
static char *utf8(const unsigned short *s)
{
	size_t n = 0, i = 0;
	if (!s)
		return NULL;
	while (s[n])
		n++;
	char *out = malloc(n * 3 + 1), *p = out;
	for (; i < n; i++) {
		unsigned int c = s[i];
		if (c >= 0xD800 && c < 0xDC00 && i + 1 < n) {
			c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
			*p++ = 0xF0 | (c >> 18); *p++ = 0x80 | ((c >> 12) & 0x3F);
			*p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F);
			continue;
		}
		if (c < 0x80) { *p++ = c; }
		else if (c < 0x800) { *p++ = 0xC0 | (c >> 6); *p++ = 0x80 | (c & 0x3F); }
		else { *p++ = 0xE0 | (c >> 12); *p++ = 0x80 | ((c >> 6) & 0x3F); *p++ = 0x80 | (c & 0x3F); }
	}
	*p = 0;
	return out;
}

/* Starts the program detached (its own child exits at once, so nothing is left to reap). */
static int spawn(const char *prog, const char *arg)
{
	pid_t pid = fork();
	if (pid < 0)
		return 0;
	if (pid == 0) {
		if (fork() == 0) {
			setsid();
			execlp(prog, prog, arg, (char *)NULL);
			_exit(127);
		}
		_exit(0);
	}
	waitpid(pid, NULL, 0);
	return 1;
}

void *ShellExecuteW(void *hwnd, const unsigned short *verb, const unsigned short *file,
	const unsigned short *params, const unsigned short *dir, int show)
{
	char *f = utf8(file), *a = utf8(params);
	int ok = 0;
	if (f && strcasecmp(f, "explorer") == 0 && a && strncasecmp(a, "/select,", 8) == 0) {
		char *path = a + 8;
		size_t len = strlen(path);
		if (len >= 2 && path[0] == '"' && path[len - 1] == '"') {
			path[len - 1] = 0;
			path++;
		}
		ok = spawn("xdg-open", dirname(path));
	} else if (f) {
		ok = (a && *a) ? spawn(f, a) : spawn("xdg-open", f);
	}
	free(f);
	free(a);
	return (void *)(long)(ok ? 42 : 2);   /* above 32 means success, 2 is "file not found" */
}

typedef struct {
	void *hwnd;
	unsigned int func;
	const unsigned short *from;
	const unsigned short *to;
	unsigned short flags;
	int aborted;
	void *mappings;
	const unsigned short *title;
} SHFILEOPSTRUCTW;

int SHFileOperationW(SHFILEOPSTRUCTW *op)
{
	const unsigned short *p = op->from;
	int result = 0;
	if (op->func != 3)          /* FO_DELETE is the only operation called */
		return 0x78;            /* ERROR_CALL_NOT_IMPLEMENTED */
	while (p && *p) {
		char *path = utf8(p);
		if (remove(path) != 0)
			result = 2;
		free(path);
		while (*p)
			p++;
		p++;
	}
	op->aborted = 0;
	return result;
}
