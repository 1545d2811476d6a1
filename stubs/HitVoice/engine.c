/*
 * Stand-in for the speech engine library (HitVoice.so): not the real engine, only the functions
 * HitVoiceDll binds. Text or phonetic symbols become 16-bit mono PCM at 22050 Hz, a short tone per
 * character and EndPause of silence. The user dictionary is userdic.txt in the data folder
 * (word TAB reading TAB accent per line); a registered word is spoken as its reading.
 */
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

enum { OK = 0, PARAM = 101, SOHEN = 102, TOOLONG = 107, MEMORY = 110, WAVEND = 204, GETOPT = 305,
       DICNOTOPEN = 501, WRITEDIC = 503, HYOKI = 504, YOMI = 505, ACCENT = 506, MAXWORD = 507,
       EXISTWORD = 508, NOTFOUND = 509 };
enum { KIND = 0, SPEED = 1, PITCH = 2, VOLUME = 3, ENDPAUSE = 7, PARAMS = 21, RATE = 22050, MAXWORDS = 2000 };

typedef struct { int params[PARAMS]; short *wave; size_t length, position; } thread_t;
typedef struct { char folder[4096]; int count, maxLength; thread_t *threads; } engine_t;
typedef struct { char *word, *reading; int accent; } entry_t;
typedef struct { char path[4200]; int count; entry_t entries[MAXWORDS]; } dic_t;

static void dic_path(char *path, size_t size, const char *folder) { snprintf(path, size, "%s/userdic.txt", folder); }

static int dic_load(dic_t *d, const char *folder) {
    dic_path(d->path, sizeof d->path, folder);
    FILE *f = fopen(d->path, "r");
    if (!f) return DICNOTOPEN;
    char line[4096], word[2048], reading[2048];
    int accent;
    d->count = 0;
    while (d->count < MAXWORDS && fgets(line, sizeof line, f))
        if (sscanf(line, "%2047[^\t]\t%2047[^\t]\t%d", word, reading, &accent) == 3) {
            d->entries[d->count].word = strdup(word);
            d->entries[d->count].reading = strdup(reading);
            d->entries[d->count++].accent = accent;
        }
    fclose(f);
    return OK;
}

static void dic_free(dic_t *d) {
    for (int i = 0; i < d->count; i++) { free(d->entries[i].word); free(d->entries[i].reading); }
    free(d);
}

static int find(dic_t *d, const char *word) {
    for (int i = 0; i < d->count; i++) if (strcmp(d->entries[i].word, word) == 0) return i;
    return -1;
}

/* Decodes UTF-8 into code points; returns their count. */
static size_t decode(const char *s, unsigned *out, size_t max) {
    size_t n = 0;
    for (const unsigned char *p = (const unsigned char *)s; *p && n < max;) {
        unsigned c = *p, extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra ? 0x3F >> extra : 0x7F;
        p++;
        for (unsigned i = 0; i < extra && (*p & 0xC0) == 0x80; i++) c = (c << 6) | (*p++ & 0x3F);
        out[n++] = c;
    }
    return n;
}

/* Replaces every registered word in text by its reading; the caller frees the result. */
static char *apply_dictionary(const char *folder, const char *text) {
    char *result = strdup(text);
    dic_t *d = calloc(1, sizeof *d);
    if (!d || dic_load(d, folder) != OK) { free(d); return result; }
    for (int i = 0; i < d->count && result; i++) {
        const entry_t *e = &d->entries[i];
        char *hit;
        size_t offset = 0;
        while ((hit = strstr(result + offset, e->word))) {
            size_t head = hit - result, wl = strlen(e->word), rl = strlen(e->reading);
            char *next = malloc(strlen(result) - wl + rl + 1);
            memcpy(next, result, head);
            strcpy(stpcpy(next + head, e->reading), hit + wl);
            free(result);
            result = next;
            offset = head + rl;
        }
    }
    dic_free(d);
    return result;
}

int HVInit(const char *folder, int threads, int maxLength, void **engine) {
    struct stat st;
    if (threads < 1 || maxLength < 1 || strlen(folder) >= sizeof ((engine_t *)0)->folder) return PARAM;
    if (stat(folder, &st) != 0 || !S_ISDIR(st.st_mode)) return SOHEN;
    engine_t *e = calloc(1, sizeof *e);
    if (!e || !(e->threads = calloc(threads, sizeof *e->threads))) { free(e); return MEMORY; }
    strcpy(e->folder, folder);
    e->count = threads;
    e->maxLength = maxLength;
    for (int t = 0; t < threads; t++) {
        e->threads[t].params[SPEED] = e->threads[t].params[PITCH] = e->threads[t].params[VOLUME] = 100;
        e->threads[t].params[ENDPAUSE] = 300;
    }
    *engine = e;
    return OK;
}

int HVEnd(engine_t *e) {
    for (int t = 0; t < e->count; t++) free(e->threads[t].wave);
    free(e->threads);
    free(e);
    return OK;
}

/* Thread -1 sets the parameter on every thread. */
int HVSetParam(engine_t *e, int thread, int id, int value) {
    if (id < 0 || id >= PARAMS || thread < -1 || thread >= e->count) return PARAM;
    for (int t = 0; t < e->count; t++) if (thread == -1 || thread == t) e->threads[t].params[id] = value;
    return OK;
}

int HVGetParam(engine_t *e, int thread, int id, int *value) {
    if (id < 0 || id >= PARAMS || thread < 0 || thread >= e->count) return GETOPT;
    *value = e->threads[thread].params[id];
    return OK;
}

int HVStart(engine_t *e, int thread, const char *text, int symbol) {
    if (thread < 0 || thread >= e->count) return PARAM;
    thread_t *t = &e->threads[thread];
    size_t length = strlen(text) + 1;
    unsigned *points = malloc(length * sizeof *points);
    if (decode(text, points, length) > (size_t)e->maxLength) { free(points); return TOOLONG; }
    char *spoken = symbol ? strdup(text) : apply_dictionary(e->folder, text);
    free(points);
    length = strlen(spoken) + 1;
    points = malloc(length * sizeof *points);
    size_t count = decode(spoken, points, length);
    free(spoken);
    int speed = t->params[SPEED] > 0 ? t->params[SPEED] : 100;
    size_t tone = (size_t)RATE * 8 / speed, pause = (size_t)RATE * (t->params[ENDPAUSE] > 0 ? t->params[ENDPAUSE] : 0) / 1000;
    double amplitude = fmin(32767.0, 8000.0 * t->params[VOLUME] / 100);
    free(t->wave);
    t->wave = calloc(count * tone + pause + 1, sizeof(short));
    t->length = t->position = 0;
    for (size_t i = 0; i < count; i++) {
        if (points[i] == ' ' || points[i] == '\t' || points[i] == '\n' || points[i] == '\r' || points[i] == 0x3000) continue;
        double frequency = ((t->params[KIND] % 2 == 0) ? 220.0 : 110.0) * t->params[PITCH] / 100 + 10 * (points[i] % 8);
        for (size_t s = 0; s < tone; s++)
            t->wave[t->length++] = (short)(amplitude * sin(2 * M_PI * frequency * (s + 1) / RATE));
    }
    t->length += pause;
    free(points);
    return OK;
}

int HVGetWave(engine_t *e, int thread, unsigned char *buffer, int size, int *written) {
    thread_t *t = &e->threads[thread];
    size_t left = (t->length - t->position) * sizeof(short), n = left < (size_t)size ? left : (size_t)size & ~(size_t)1;
    *written = (int)n;
    if (n == 0) return WAVEND;
    memcpy(buffer, (unsigned char *)t->wave + t->position * sizeof(short), n);
    t->position += n / sizeof(short);
    return OK;
}

int HVDicOpen(const char *folder, void **dic) {
    dic_t *d = calloc(1, sizeof *d);
    if (!d) return MEMORY;
    int result = dic_load(d, folder);
    if (result != OK) { free(d); return result; }
    *dic = d;
    return OK;
}

int HVDicAdd(dic_t *d, const char *word, const char *reading, int accent) {
    if (!*word || strpbrk(word, "\t\n")) return HYOKI;
    unsigned points[2048];
    size_t n = decode(reading, points, 2048);
    if (n == 0) return YOMI;
    for (size_t i = 0; i < n; i++) if (points[i] < 0x30A1 || points[i] > 0x30FC) return YOMI;
    if (accent < 0) return ACCENT;
    if (find(d, word) >= 0) return EXISTWORD;
    if (d->count >= MAXWORDS) return MAXWORD;
    d->entries[d->count].word = strdup(word);
    d->entries[d->count].reading = strdup(reading);
    d->entries[d->count++].accent = accent;
    return OK;
}

int HVDicDelete(dic_t *d, const char *word) {
    int i = find(d, word);
    if (i < 0) return NOTFOUND;
    free(d->entries[i].word);
    free(d->entries[i].reading);
    d->entries[i] = d->entries[--d->count];
    return OK;
}

int HVDicGetWord(dic_t *d, int index, char *buffer, int size) {
    if (index < 0 || index >= d->count) return NOTFOUND;
    if ((int)strlen(d->entries[index].word) >= size) return PARAM;
    strcpy(buffer, d->entries[index].word);
    return OK;
}

int HVDicSave(dic_t *d) {
    FILE *f = fopen(d->path, "w");
    if (!f) return WRITEDIC;
    for (int i = 0; i < d->count; i++) fprintf(f, "%s\t%s\t%d\n", d->entries[i].word, d->entries[i].reading, d->entries[i].accent);
    return fclose(f) == 0 ? OK : WRITEDIC;
}

int HVDicClose(dic_t *d) {
    dic_free(d);
    return OK;
}
