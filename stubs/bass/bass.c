/*
 * Stand-in for the BASS audio library (bass.dll), which can't be had here. It makes no sound:
 * a stream "plays" by the clock over the real length of its file or HTTP download, at the byte
 * rate of a WAV or MP3 header (else 128 kbit/s). Plug-ins fail to load. Only the exports the
 * program calls. Built as libbass.so and mapped by Mono's dllmap.
 */
#include <netdb.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <time.h>
#include <unistd.h>

enum { OK = 0, ERR_FILEOPEN = 2, ERR_HANDLE = 5, ERR_POSITION = 7, ERR_INIT = 8, ERR_ALREADY = 14,
       ERR_ILLPARAM = 20, ERR_NOPLAY = 24, ERR_NOTAVAIL = 37, ERR_FILEFORM = 41 };
enum { STOPPED = 0, PLAYING = 1, STALLED = 2, PAUSED = 3 };
#define MAXCH 64
#define SNIFF 4096

typedef struct {
	long long length, downloaded;   /* bytes; length -1 while a download's size is unknown */
	double rate, base, since;       /* bytes per second; position (s) at clock time since */
	float vol, vol_from;
	double slide_start, slide_len;
	int state, is_url, done, freed, fd;
} chan_t;

static pthread_mutex_t mx = PTHREAD_MUTEX_INITIALIZER;
static chan_t *chans[MAXCH + 1];
static __thread int err;
static int inited;
static float master = 1;

static double now(void)
{
	struct timespec ts;
	clock_gettime(CLOCK_MONOTONIC, &ts);
	return ts.tv_sec + ts.tv_nsec / 1e9;
}

static int fail(int code) { err = code; return 0; }

/* Bytes per second from a WAV "fmt " chunk or the first MPEG audio layer III frame header. */
static double rate_of(const unsigned char *b, int n)
{
	static const int kb1[] = {0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0};
	static const int kb2[] = {0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0};
	int i;
	if (n >= 12 && !memcmp(b, "RIFF", 4) && !memcmp(b + 8, "WAVE", 4))
		for (i = 12; i + 16 <= n; i++)
			if (!memcmp(b + i, "fmt ", 4)) {
				const unsigned char *p = b + i + 16;
				double r = p[0] | p[1] << 8 | p[2] << 16 | (unsigned)p[3] << 24;
				return r > 0 ? r : 16000;
			}
	for (i = 0; i + 3 < n; i++)
		if (b[i] == 0xFF && (b[i + 1] & 0xE6) == 0xE2) {   /* sync, layer III */
			int k = (b[i + 1] & 0x08 ? kb1 : kb2)[b[i + 2] >> 4];
			if (k) return k * 125.0;
		}
	return 16000;
}

static int add(chan_t *c)
{
	int h;
	pthread_mutex_lock(&mx);
	for (h = 1; h <= MAXCH && chans[h]; h++) ;
	if (h <= MAXCH) chans[h] = c;
	pthread_mutex_unlock(&mx);
	if (h > MAXCH) { free(c); return fail(ERR_NOTAVAIL); }
	c->vol = c->vol_from = 1;
	err = OK;
	return h;
}

/* Locks and returns the channel, moving its clock on; NULL (unlocked) for a bad handle. */
static chan_t *get(int h)
{
	chan_t *c;
	pthread_mutex_lock(&mx);
	c = h > 0 && h <= MAXCH ? chans[h] : NULL;
	if (!c) { pthread_mutex_unlock(&mx); fail(ERR_HANDLE); return NULL; }
	if (c->state == PLAYING || c->state == STALLED) {
		double t = now(), pos = c->base + (t - c->since);
		double cap = (c->is_url ? c->downloaded : c->length) / c->rate;
		if (pos >= cap) {
			pos = cap;
			c->state = !c->is_url || c->done ? STOPPED : STALLED;
		} else c->state = PLAYING;
		c->base = pos;
		c->since = t;
	}
	err = OK;
	return c;
}

static int ret(int v) { pthread_mutex_unlock(&mx); return v; }
static long long retl(long long v) { pthread_mutex_unlock(&mx); return v; }
static double retd(double v) { pthread_mutex_unlock(&mx); return v; }

static float volume(chan_t *c)
{
	double f = c->slide_len > 0 ? (now() - c->slide_start) / c->slide_len : 1;
	return f >= 1 ? c->vol : c->vol_from + (c->vol - c->vol_from) * (float)f;
}

int BASS_Init(int device, int freq, int flags, void *win, void *clsid)
{
	if (inited) return fail(ERR_ALREADY);
	inited = 1;
	err = OK;
	return 1;
}

int BASS_ErrorGetCode(void) { return err; }

int BASS_PluginLoad(const void *file, unsigned flags) { return fail(ERR_FILEOPEN); }

int BASS_PluginFree(int handle) { return fail(ERR_HANDLE); }

float BASS_GetVolume(void)
{
	if (!inited) { fail(ERR_INIT); return -1; }
	err = OK;
	return master;
}

int BASS_SetVolume(float v)
{
	if (!inited) return fail(ERR_INIT);
	if (v < 0 || v > 1) return fail(ERR_ILLPARAM);
	master = v;
	err = OK;
	return 1;
}

int BASS_StreamFree(int h)
{
	chan_t *c = get(h);
	if (!c) return 0;
	chans[h] = NULL;
	if (c->is_url && !c->done) {     /* the download thread frees it */
		c->freed = 1;
		shutdown(c->fd, SHUT_RDWR);
	} else free(c);
	return ret(1);
}

int BASS_Free(void)
{
	int h;
	if (!inited) return fail(ERR_INIT);
	for (h = 1; h <= MAXCH; h++)
		if (chans[h]) BASS_StreamFree(h);
	inited = 0;
	err = OK;
	return 1;
}

/* The path is UTF-16 when flags has BASS_UNICODE. */
int BASS_StreamCreateFile(int mem, const void *file, long long offset, long long length, unsigned flags)
{
	char path[4096];
	unsigned char buf[SNIFF];
	FILE *f;
	int n = 0;
	long long size;
	chan_t *c;
	if (!inited) return fail(ERR_INIT);
	if (flags & 0x80000000u) {
		const unsigned short *w = file;
		while (*w && n < (int)sizeof(path) - 4) {
			unsigned u = *w++;
			if (u >= 0xD800 && u < 0xDC00 && *w >= 0xDC00 && *w < 0xE000)
				u = 0x10000 + ((u - 0xD800) << 10) + (*w++ - 0xDC00);
			if (u < 0x80) path[n++] = u;
			else if (u < 0x800) { path[n++] = 0xC0 | u >> 6; path[n++] = 0x80 | (u & 63); }
			else if (u < 0x10000) { path[n++] = 0xE0 | u >> 12; path[n++] = 0x80 | (u >> 6 & 63); path[n++] = 0x80 | (u & 63); }
			else { path[n++] = 0xF0 | u >> 18; path[n++] = 0x80 | (u >> 12 & 63); path[n++] = 0x80 | (u >> 6 & 63); path[n++] = 0x80 | (u & 63); }
		}
		path[n] = 0;
	} else snprintf(path, sizeof(path), "%s", (const char *)file);
	if (!(f = fopen(path, "rb"))) return fail(ERR_FILEOPEN);
	fseek(f, 0, SEEK_END);
	size = ftell(f) - offset;
	if (length > 0 && length < size) size = length;
	fseek(f, offset, SEEK_SET);
	n = fread(buf, 1, SNIFF, f);
	fclose(f);
	if (size <= 0) return fail(ERR_FILEFORM);
	c = calloc(1, sizeof(chan_t));
	c->length = c->downloaded = size;
	c->rate = rate_of(buf, n);
	return add(c);
}

static void *download(void *arg)
{
	chan_t *c = arg;
	char buf[65536];
	ssize_t n;
	while ((n = recv(c->fd, buf, sizeof(buf), 0)) > 0) {
		pthread_mutex_lock(&mx);
		c->downloaded += n;
		pthread_mutex_unlock(&mx);
	}
	close(c->fd);
	pthread_mutex_lock(&mx);
	c->done = 1;
	if (c->length < 0) c->length = c->downloaded;
	if (c->freed) free(c);
	pthread_mutex_unlock(&mx);
	return NULL;
}

/* http:// only: reads the header and the first bytes, then downloads the rest in a thread. */
int BASS_StreamCreateURL(const char *url, int offset, unsigned flags, void *proc, void *user)
{
	char host[256], port[8] = "80", req[4500], head[8192];
	const char *p, *path;
	unsigned char buf[SNIFF];
	struct addrinfo hints = {0}, *ai, *a;
	int fd = -1, n = 0, got = 0;
	long long length = -1;
	char *body, *cl;
	chan_t *c;
	pthread_t t;
	if (!inited) return fail(ERR_INIT);
	if (strncmp(url, "http://", 7)) return fail(ERR_FILEOPEN);
	p = url + 7;
	path = strchr(p, '/');
	if (!path) path = p + strlen(p);
	n = strcspn(p, ":/");
	if (n >= (int)sizeof(host)) return fail(ERR_FILEOPEN);
	memcpy(host, p, n);
	host[n] = 0;
	if (p[n] == ':') snprintf(port, sizeof(port), "%.*s", (int)(path - p - n - 1), p + n + 1);
	hints.ai_socktype = SOCK_STREAM;
	if (getaddrinfo(host, port, &hints, &ai)) return fail(ERR_FILEOPEN);
	for (a = ai; a && fd < 0; a = a->ai_next)   /* "localhost" may name ::1 before 127.0.0.1 */
		if ((fd = socket(a->ai_family, SOCK_STREAM, 0)) >= 0 && connect(fd, a->ai_addr, a->ai_addrlen)) {
			close(fd);
			fd = -1;
		}
	freeaddrinfo(ai);
	if (fd < 0) return fail(ERR_FILEOPEN);
	n = snprintf(req, sizeof(req), "GET %s HTTP/1.0\r\nHost: %s\r\nIcy-MetaData: 0\r\n\r\n", *path ? path : "/", host);
	send(fd, req, n, 0);
	while (got < (int)sizeof(head) - 1 && (n = recv(fd, head + got, sizeof(head) - 1 - got, 0)) > 0) {
		got += n;
		head[got] = 0;
		if (strstr(head, "\r\n\r\n")) break;
	}
	head[got] = 0;
	body = strstr(head, "\r\n\r\n");
	if (!body || strncmp(head + 8, " 2", 2)) { close(fd); return fail(ERR_FILEOPEN); }
	*body = 0;
	body += 4;
	for (cl = head; *cl; cl++)
		if (!strncasecmp(cl, "\r\nContent-Length:", 17)) length = atoll(cl + 17);
	n = got - (body - head);
	memcpy(buf, body, n);
	while (n < SNIFF && (got = recv(fd, buf + n, SNIFF - n, 0)) > 0) n += got;
	if (n <= 0) { close(fd); return fail(ERR_FILEFORM); }
	c = calloc(1, sizeof(chan_t));
	c->is_url = 1;
	c->fd = fd;
	c->length = length;
	c->downloaded = n;
	c->rate = rate_of(buf, n);
	if (!(n = add(c))) { close(fd); return 0; }
	pthread_create(&t, NULL, download, c);
	pthread_detach(t);
	return n;
}

long long BASS_StreamGetFilePosition(int h, int mode)
{
	chan_t *c = get(h);
	if (!c) return -1;
	switch (mode) {
	case 0: return retl((long long)(c->base * c->rate));
	case 1: if (c->is_url) return retl(c->downloaded);
		fail(ERR_NOTAVAIL);
		return retl(-1);
	case 2: return retl(c->length < 0 ? c->downloaded : c->length);
	}
	fail(ERR_ILLPARAM);
	return retl(-1);
}

int BASS_ChannelPlay(int h, int restart)
{
	chan_t *c = get(h);
	if (!c) return 0;
	if (restart) c->base = 0;
	c->state = PLAYING;
	c->since = now();
	return ret(1);
}

int BASS_ChannelPause(int h)
{
	chan_t *c = get(h);
	if (!c) return 0;
	if (c->state == PAUSED) { fail(ERR_ALREADY); return ret(0); }
	if (c->state == STOPPED) { fail(ERR_NOPLAY); return ret(0); }
	c->state = PAUSED;
	return ret(1);
}

int BASS_ChannelStop(int h)
{
	chan_t *c = get(h);
	if (!c) return 0;
	c->state = STOPPED;
	return ret(1);
}

int BASS_ChannelIsActive(int h)
{
	chan_t *c = get(h);
	return c ? ret(c->state) : 0;
}

int BASS_ChannelSetAttribute(int h, unsigned attrib, float value)
{
	chan_t *c = get(h);
	if (!c) return 0;
	if (attrib != 2) { fail(ERR_ILLPARAM); return ret(0); }
	c->vol = c->vol_from = value;
	c->slide_len = 0;
	return ret(1);
}

int BASS_ChannelGetAttribute(int h, unsigned attrib, float *value)
{
	chan_t *c = get(h);
	if (!c) return 0;
	if (attrib != 2) { fail(ERR_ILLPARAM); return ret(0); }
	*value = volume(c);
	return ret(1);
}

int BASS_ChannelSlideAttribute(int h, unsigned attrib, float value, int time)
{
	chan_t *c = get(h);
	if (!c) return 0;
	if (attrib != 2) { fail(ERR_ILLPARAM); return ret(0); }
	c->vol_from = volume(c);
	c->vol = value;
	c->slide_start = now();
	c->slide_len = time / 1000.0;
	return ret(1);
}

long long BASS_ChannelGetLength(int h, unsigned mode)
{
	chan_t *c = get(h);
	if (!c) return -1;
	return retl(c->length < 0 ? c->downloaded : c->length);
}

long long BASS_ChannelGetPosition(int h, unsigned mode)
{
	chan_t *c = get(h);
	if (!c) return -1;
	return retl((long long)(c->base * c->rate));
}

double BASS_ChannelBytes2Seconds(int h, long long pos)
{
	chan_t *c = get(h);
	if (!c) return -1;
	return retd(pos / c->rate);
}

long long BASS_ChannelSeconds2Bytes(int h, double secs)
{
	chan_t *c = get(h);
	if (!c) return -1;
	return retl((long long)(secs * c->rate));
}

int BASS_ChannelSetPosition(int h, long long pos, unsigned mode)
{
	chan_t *c = get(h);
	if (!c) return 0;
	if (pos < 0 || pos > (c->is_url ? c->downloaded : c->length)) { fail(ERR_POSITION); return ret(0); }
	c->base = pos / c->rate;
	c->since = now();
	return ret(1);
}
