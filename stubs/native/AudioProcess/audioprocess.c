/*
 * Replacement of the app's native audio engine AudioProcess (src/AudioProcess/AudioProcess.cs binds it).
 * The microphone is a device: its stand-in reads the WAV file named by GUITAR_MIC_WAV (silence when unset or
 * past its end), taking its samples at their rate as time passes while the engine runs (pause stops it).
 * On those samples the engine does the real analysis: the fundamental and loudness for the tuner, which of the
 * set chord frequencies sound, whether a dispatched beat's notes sound in its time, the recording volume.
 * Results are queued and handed to the app's callbacks on the app's main thread: the engine asks for that
 * through the post function that the binding registers, and the binding runs audioProcess_runCallbacks there.
 * Accompaniment tracks keep their names, times and states and play nothing.
 */
#include <math.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

#define MODE_BEAT 1
#define MODE_TUNE 2
#define MODE_CHORD 16
#define MAX_NOTES 16
#define MAX_BEATS 64
#define MAX_QUEUE 256
#define MAX_TRACKS 8
#define SILENCE_RMS 0.003f

typedef void (*beat_cb)(int status, int beatIndex, int isExistEndPoint, int offsetTime);
typedef void (*tune_cb)(float fre, float amp);
typedef void (*chord_cb)(int *statusArr, float *freArr, int status, int length);
typedef void (*volume_cb)(float volume);
typedef void (*delay_cb)(float percent, float delayTime);
typedef void (*post_fn)(void);

/* audioDispatch's event, laid out as AudioProcess.AudioEventNative */
typedef struct {
    uint64_t timeStamp;
    double duration;
    int beatIndex, adKey;
    int *soundArr; int soundLength;
    uint8_t *tuneArr; int tuneLength;
    int sfftFlag, sfft_isFirst, sfft_isBeforeSame, sfft_enableDetectEndPoint;
    float *referFreArr; int referFreLength;
    float *tieFreArr; int tieFreLength;
    float *validFreArr; int validFreLength;
} AudioEvent;

/* the chord callback's ToneData, laid out as AudioProcess.ToneDataNative */
typedef struct {
    int chord_status, chord_validStatus, chord_length;
    int *chord_statusArr;
    float *chord_freArr;
} ToneData;

enum { R_TUNE, R_BEAT, R_CHORD, R_VOLUME, R_DELAY };
typedef struct {
    int type;
    float f1, f2;          /* tune: fre, amp; volume: f1; delay: percent, delay */
    int i1, i2, i3, i4;    /* beat: status, index, endpoint, offset; chord: status, valid, length */
    int levels[MAX_NOTES];
    float fres[MAX_NOTES];
} Result;

typedef struct { int64_t startMs, endMs; int index, sfft, count; float fres[MAX_NOTES]; } Beat;
typedef struct { char name[512]; int totalTime; float startTime; int silent; } Track;

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_t thread;
static int running, threadStarted;

/* the device */
static float *wav; static int64_t wavLength; static int rate = 32000;
static float *ring; static int64_t ringSize, consumed; /* ring holds the last ringSize samples; consumed = samples taken */
static int64_t runStartPos; static double runStartMs;

/* engine state */
static int mode, tuneStarted, chordStarted, tuneCal = 1, chordCal = 1, beatCal = 1, recognize = 1, volumeCal, esFlag;
static int tuneType, playType, debugFlag;
static int tune[MAX_NOTES] = {64, 59, 55, 50, 45, 40}; static int tuneCount = 6, capo, key;
static float chordFres[MAX_NOTES]; static int chordCount;
static Beat beats[MAX_BEATS]; static int beatCount;
static Track tracks[MAX_TRACKS]; static int trackCount, tracksPlaying;
static int delayMeasuring; static int64_t delayStart;

/* callbacks and the queue of results for them */
static beat_cb beatCallback; static tune_cb tuneCallback; static chord_cb chordCallback;
static void (*toneCallback)(ToneData *arr, int length);
static volume_cb volumeCallback; static delay_cb delayCallback; static post_fn post;
static Result queue[MAX_QUEUE]; static int qHead, qCount;

static double nowMs(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec * 1000.0 + t.tv_nsec / 1e6;
}

static float midiFre(int midi) { return 440.0f * powf(2.0f, (midi - 69) / 12.0f); }

/* ---------- the microphone stand-in: the WAV file as mono floats ---------- */

static uint32_t le(const unsigned char *p, int n) { uint32_t v = 0; for (int i = n - 1; i >= 0; i--) v = v << 8 | p[i]; return v; }

static void loadWav(void)
{
    free(wav); wav = NULL; wavLength = 0;
    const char *path = getenv("GUITAR_MIC_WAV");
    FILE *f = path && *path ? fopen(path, "rb") : NULL;
    if (!f) return;
    fseek(f, 0, SEEK_END); long size = ftell(f); fseek(f, 0, SEEK_SET);
    unsigned char *d = malloc(size > 0 ? size : 1);
    size_t got = fread(d, 1, size, f); fclose(f);
    int format = 0, channels = 0, bits = 0;
    unsigned char *data = NULL; uint32_t dataSize = 0;
    if (got >= 12 && !memcmp(d, "RIFF", 4) && !memcmp(d + 8, "WAVE", 4)) {
        for (size_t p = 12; p + 8 <= got;) {
            uint32_t n = le(d + p + 4, 4);
            if (!memcmp(d + p, "fmt ", 4) && n >= 16) {
                format = le(d + p + 8, 2); channels = le(d + p + 10, 2); rate = le(d + p + 12, 4); bits = le(d + p + 22, 2);
                if (format == 0xFFFE && n >= 26) format = le(d + p + 32, 2); /* extensible: the sub-format */
            } else if (!memcmp(d + p, "data", 4)) {
                data = d + p + 8; dataSize = n > got - p - 8 ? (uint32_t)(got - p - 8) : n;
            }
            p += 8 + n + (n & 1);
        }
    }
    int bytes = bits / 8;
    if (data && channels > 0 && bytes > 0 && rate > 0 && (format == 1 || (format == 3 && bits == 32))) {
        wavLength = dataSize / (bytes * channels);
        wav = malloc(sizeof(float) * (wavLength > 0 ? wavLength : 1));
        for (int64_t i = 0; i < wavLength; i++) {
            float sum = 0;
            for (int c = 0; c < channels; c++) {
                const unsigned char *s = data + (i * channels + c) * bytes;
                float v;
                if (format == 3) { uint32_t u = le(s, 4); memcpy(&v, &u, 4); }
                else if (bytes == 1) v = (s[0] - 128) / 128.0f;
                else { int32_t x = (int32_t)(le(s, bytes) << (32 - bits)); v = x / 2147483648.0f; }
                sum += v;
            }
            wav[i] = sum / channels;
        }
    } else {
        fprintf(stderr, "AudioProcess: %s is not a PCM WAV file; the microphone hears silence\n", path);
    }
    free(d);
}

/* the sample taken n-th since the engine was created (0 before the start, past the file's end or out of the ring) */
static float sampleAt(int64_t n)
{
    if (n < 0 || n >= consumed || n < consumed - ringSize) return 0;
    return ring[n % ringSize];
}

static void copySamples(int64_t from, int count, float *out) { for (int i = 0; i < count; i++) out[i] = sampleAt(from + i); }

/* ---------- analysis ---------- */

static float rms(const float *x, int n) { double s = 0; for (int i = 0; i < n; i++) s += x[i] * x[i]; return n > 0 ? (float)sqrt(s / n) : 0; }

/* the fundamental by YIN between 27 and 2000 Hz; 0 when no period stands out */
static float pitch(const float *x, int n)
{
    int maxLag = rate / 27, minLag = rate / 2000, w = n - maxLag;
    if (w <= 0 || minLag < 2) return 0;
    float *d = malloc(sizeof(float) * (maxLag + 2));
    double sum = 0; int best = -1;
    d[0] = 1;
    for (int tau = 1; tau <= maxLag + 1 && tau + w <= n; tau++) {
        double s = 0;
        for (int j = 0; j < w; j++) { float e = x[j] - x[j + tau]; s += e * e; }
        sum += s;
        d[tau] = sum > 0 ? (float)(s * tau / sum) : 1;
    }
    for (int tau = minLag; tau <= maxLag; tau++) {
        if (d[tau] < 0.1f) { while (tau + 1 <= maxLag && d[tau + 1] < d[tau]) tau++; best = tau; break; }
    }
    float fre = 0;
    if (best > 0) {
        float a = d[best - 1], b = d[best], c = d[best + 1], den = a - 2 * b + c;
        float t = best + (den != 0 ? 0.5f * (a - c) / den : 0);
        fre = (float)rate / t;
    }
    free(d);
    return fre;
}

/* the amplitude of the partial nearest f (within 1.5 %) in the Hann-windowed frame xh, relative to the frame's
   loudness: 1 for a lone sine (Goertzel at seven frequencies around f) */
static float partial(const float *xh, int n, float f, float level)
{
    float best = 0;
    for (int k = -3; k <= 3; k++) {
        double w = 2 * M_PI * f * (1 + 0.005 * k) / rate, c = 2 * cos(w), s1 = 0, s2 = 0;
        for (int i = 0; i < n; i++) { double s0 = xh[i] + c * s1 - s2; s2 = s1; s1 = s0; }
        double power = s1 * s1 + s2 * s2 - c * s1 * s2;
        float a = (float)(4 * sqrt(power > 0 ? power : 0) / n);
        if (a > best) best = a;
    }
    return level > 0 ? best / (level * (float)M_SQRT2) : 0;
}

/* a strength 0..7 for each frequency (above 2: it sounds); returns how many sound */
static int noteLevels(const float *x, int n, const float *fres, int count, int *levels)
{
    float level = rms(x, n), *xh = malloc(sizeof(float) * n);
    int heard = 0;
    for (int i = 0; i < n; i++) xh[i] = x[i] * (float)(0.5 - 0.5 * cos(2 * M_PI * i / (n - 1)));
    for (int i = 0; i < count; i++) {
        float r = level < SILENCE_RMS ? 0 : partial(xh, n, fres[i], level);
        float db = r > 0 ? 20 * log10f(r) : -100;
        int v = (int)floorf(7 + db / 3);
        levels[i] = v < 0 ? 0 : v > 7 ? 7 : v;
        if (levels[i] > 2) heard++;
    }
    free(xh);
    return heard;
}

static void push(Result r)
{
    if (qCount == MAX_QUEUE) { qHead = (qHead + 1) % MAX_QUEUE; qCount--; }
    queue[(qHead + qCount++) % MAX_QUEUE] = r;
}

/* early (2), on time (5) or late (3) for a beat whose notes all sound */
static int timedStatus(int status, int offsetTime)
{
    if (status != 2 && status != 3 && status != 5) return status;
    return abs(offsetTime) <= 60 ? 5 : offsetTime < 0 ? 2 : 3;
}

static void judgeBeat(const Beat *b)
{
    int64_t from = b->startMs * rate / 1000, to = b->endMs * rate / 1000;
    int n = (int)(to - from), block = rate / 100;
    float *x = malloc(sizeof(float) * (n + block));
    copySamples(from - block, n + block, x);
    /* the onset: the first 10 ms block that sounds and is much louder than the one before */
    int onset = -1;
    float prev = rms(x, block);
    for (int i = block; i + block <= n + block; i += block) {
        float r = rms(x + i, block);
        if (r > SILENCE_RMS && r > 2 * prev + SILENCE_RMS) { onset = i - block; break; }
        prev = r;
    }
    int start = onset > 0 ? onset : 0, len = n - start > rate / 2 ? rate / 2 : n - start;
    float *frame = x + block + start;
    int levels[MAX_NOTES], status = 0;
    int offset = onset >= 0 ? (int)((from + onset) * 1000 / rate - (b->startMs + 100)) : 0;
    if (len > block && rms(frame, len) >= SILENCE_RMS) {
        int heard = noteLevels(frame, len, b->fres, b->count, levels);
        status = heard == b->count ? timedStatus(5, offset) : 2 * heard >= b->count ? 4 : heard > 0 ? 1 : 0;
    }
    Result r = {R_BEAT};
    r.i1 = status; r.i2 = b->index; r.i3 = onset >= 0; r.i4 = offset;
    push(r);
    free(x);
}

/* one hop of new samples has arrived: run what is switched on (called with the lock held) */
static void analyse(void)
{
    int n = rate / 2;
    float *x = malloc(sizeof(float) * n);
    copySamples(consumed - n, n, x);
    int nTune = rate / 20 + rate / 27 + 1, nChord = rate * 3 / 8;
    float *recent = x + n - nTune;
    if ((mode & MODE_TUNE) && tuneStarted && tuneCal) {
        float level = rms(recent, nTune);
        Result r = {R_TUNE};
        r.f1 = level >= SILENCE_RMS ? pitch(recent, nTune) : 0;
        r.f2 = 20 * log10f(level + 1e-9f);
        push(r);
    }
    if ((mode & MODE_CHORD) && chordStarted && chordCal && chordCount > 0) {
        Result r = {R_CHORD};
        float *frame = x + n - nChord;
        int heard = noteLevels(frame, nChord, chordFres, chordCount, r.levels);
        memcpy(r.fres, chordFres, sizeof(float) * chordCount);
        r.i1 = heard == chordCount; r.i2 = rms(frame, nChord) < SILENCE_RMS; r.i3 = chordCount;
        push(r);
    }
    if (volumeCal) {
        float db = 20 * log10f(rms(recent, nTune) + 1e-9f);
        Result r = {R_VOLUME};
        r.f1 = db < -60 ? 0 : db > 0 ? 10 : (db + 60) / 6;
        push(r);
    }
    int64_t nowAt = consumed * 1000 / rate;
    for (int i = 0; i < beatCount;) {
        if (beats[i].endMs <= nowAt) {
            if ((mode & MODE_BEAT) && beatCal && recognize) judgeBeat(&beats[i]);
            beats[i] = beats[--beatCount];
        } else i++;
    }
    if (delayMeasuring && consumed - delayStart >= rate * 3) {
        /* the first sound heard since the measurement began is the sound played coming back */
        Result r = {R_DELAY};
        int block = rate / 100;
        float *y = malloc(sizeof(float) * block);
        for (int64_t p = delayStart; p + block <= consumed; p += block) {
            copySamples(p, block, y);
            if (rms(y, block) >= SILENCE_RMS * 3) { r.f1 = 1; r.f2 = (float)((p - delayStart) * 1000 / rate); break; }
        }
        free(y);
        delayMeasuring = 0;
        push(r);
    }
    free(x);
}

static void *capture(void *arg)
{
    (void)arg;
    int hop = rate / 20;
    while (1) {
        pthread_mutex_lock(&lock);
        if (!running) { pthread_mutex_unlock(&lock); break; }
        int64_t due = runStartPos + (int64_t)((nowMs() - runStartMs) * rate / 1000);
        int posted = 0;
        while (consumed + hop <= due) {
            for (int i = 0; i < hop; i++, consumed++) ring[consumed % ringSize] = consumed < wavLength ? wav[consumed] : 0;
            int before = qCount;
            analyse();
            posted |= qCount != before;
        }
        post_fn p = post;
        pthread_mutex_unlock(&lock);
        if (posted && p) p();
        usleep(10000);
    }
    return NULL;
}

/* ---------- the engine's entry points ---------- */

void audioProcess_setPost(post_fn fn) { pthread_mutex_lock(&lock); post = fn; pthread_mutex_unlock(&lock); }

/* on the app's main thread: the queued results to their callbacks */
void audioProcess_runCallbacks(void)
{
    while (1) {
        pthread_mutex_lock(&lock);
        if (qCount == 0) { pthread_mutex_unlock(&lock); return; }
        Result r = queue[qHead];
        qHead = (qHead + 1) % MAX_QUEUE; qCount--;
        beat_cb bc = beatCallback; tune_cb tc = tuneCallback; chord_cb cc = chordCallback;
        void (*toc)(ToneData *, int) = toneCallback; volume_cb vc = volumeCallback; delay_cb dc = delayCallback;
        pthread_mutex_unlock(&lock);
        switch (r.type) {
        case R_TUNE: if (tc) tc(r.f1, r.f2); break;
        case R_BEAT: if (bc) bc(r.i1, r.i2, r.i3, r.i4); break;
        case R_VOLUME: if (vc) vc(r.f1); break;
        case R_DELAY: if (dc) dc(r.f1, r.f2); break;
        case R_CHORD:
            if (toc) { ToneData t = {r.i1, r.i2, r.i3, r.levels, r.fres}; toc(&t, 1); }
            if (cc) cc(r.levels, r.fres, r.i1, r.i3);
            break;
        }
    }
}

void audioProcess_pause(void)
{
    pthread_mutex_lock(&lock);
    int was = threadStarted;
    running = 0; threadStarted = 0;
    pthread_mutex_unlock(&lock);
    if (was) pthread_join(thread, NULL);
}

void audioProcess_start(void)
{
    pthread_mutex_lock(&lock);
    if (!ring) { loadWav(); ringSize = (int64_t)rate * 8; ring = calloc(ringSize, sizeof(float)); }
    if (!threadStarted) {
        running = 1; threadStarted = 1;
        runStartPos = consumed; runStartMs = nowMs();
        pthread_create(&thread, NULL, capture, NULL);
    }
    pthread_mutex_unlock(&lock);
}

void audioProcess_free(void)
{
    audioProcess_pause();
    pthread_mutex_lock(&lock);
    free(ring); ring = NULL; free(wav); wav = NULL; wavLength = 0; consumed = 0;
    beatCount = 0; qCount = 0; delayMeasuring = 0; tracksPlaying = 0;
    mode = tuneStarted = chordStarted = 0;
    pthread_mutex_unlock(&lock);
}

void audioProcess_create(float sampleRate, int m, int flag)
{
    (void)sampleRate; (void)flag;
    audioProcess_free();
    pthread_mutex_lock(&lock);
    mode = m; tuneCal = chordCal = beatCal = recognize = 1; volumeCal = 0;
    loadWav(); ringSize = (int64_t)rate * 8; ring = calloc(ringSize, sizeof(float));
    pthread_mutex_unlock(&lock);
}

#define SETTER(name, var) void name(int v) { pthread_mutex_lock(&lock); var = v; pthread_mutex_unlock(&lock); }
SETTER(audioProcess_enableCal, beatCal)
SETTER(audioProcess_enableChordCal, chordCal)
SETTER(audioProcess_enableTuneCal, tuneCal)
SETTER(audioProcess_enableES, esFlag)
SETTER(audioProcess_enableRecognize, recognize)
SETTER(audioProcess_enableRecordVolumeCal, volumeCal)
SETTER(audioProcess_setTuneType, tuneType)
SETTER(audioProcess_setPlayType, playType)
SETTER(audioProcess_debugFree, debugFlag)

void audioProcess_init(void) {}
void audioProcess_resetAudioSession(void) {}
void audioProcess_startTune(void) { pthread_mutex_lock(&lock); tuneStarted = 1; pthread_mutex_unlock(&lock); }
void audioProcess_startChordTune(void) { pthread_mutex_lock(&lock); chordStarted = 1; pthread_mutex_unlock(&lock); }

/* milliseconds of microphone time since the engine was created */
uint64_t audioProcess_getTimeStamp(void)
{
    pthread_mutex_lock(&lock);
    int64_t pos = running ? runStartPos + (int64_t)((nowMs() - runStartMs) * rate / 1000) : consumed;
    pthread_mutex_unlock(&lock);
    return (uint64_t)(pos * 1000 / rate);
}

/* with SFFT the app asks again how a beat went, knowing how far its sound was from the beat */
int audioProcess_getNewStatus(int status, int offsetTime) { return timedStatus(status, offsetTime); }

void audioProcess_setCallback(void *fn, int m)
{
    pthread_mutex_lock(&lock);
    if (m == 1) beatCallback = (beat_cb)fn;
    else if (m == 2) tuneCallback = (tune_cb)fn;
    else if (m == 16) chordCallback = (chord_cb)fn;
    pthread_mutex_unlock(&lock);
}

void audioProcess_setChordToneCallback(void *fn) { pthread_mutex_lock(&lock); toneCallback = (void (*)(ToneData *, int))fn; pthread_mutex_unlock(&lock); }
void audioProcess_setRecordVolumeCallback(void *fn) { pthread_mutex_lock(&lock); volumeCallback = (volume_cb)fn; pthread_mutex_unlock(&lock); }

void audioProcess_setChordInfor(int *tuneArr, int length, int c, int k)
{
    pthread_mutex_lock(&lock);
    tuneCount = length > MAX_NOTES ? MAX_NOTES : length;
    for (int i = 0; i < tuneCount; i++) tune[i] = tuneArr[i];
    capo = c; key = k;
    pthread_mutex_unlock(&lock);
}

/* the notes to listen for, as (string index, fret) pairs; their frequencies under the set tuning and capo */
float *audioProcess_setChordFreArr(int *dataArr, int length)
{
    pthread_mutex_lock(&lock);
    chordCount = 0;
    for (int i = 0; i + 1 < length && chordCount < MAX_NOTES; i += 2) {
        int s = dataArr[i];
        chordFres[chordCount++] = s >= 0 && s < tuneCount ? midiFre(tune[s] + capo + dataArr[i + 1]) : 0;
    }
    pthread_mutex_unlock(&lock);
    return chordFres;
}

/* a beat to judge once its time has been heard: its notes ((string from 1, fret) pairs under its tuning, or the SFFT reference frequencies),
   transposed by the track's key (adKey semitones) */
void audioProcess_dispatch(AudioEvent *e)
{
    Beat b = {0};
    double ms = e->duration * 1000;
    b.startMs = (int64_t)e->timeStamp - 100;
    b.endMs = (int64_t)e->timeStamp + (int64_t)(ms < 150 ? 150 : ms > 1000 ? 1000 : ms);
    b.index = e->beatIndex;
    if (e->sfftFlag && e->referFreLength > 0) {
        for (int i = 0; i < e->referFreLength && b.count < MAX_NOTES; i++) b.fres[b.count++] = e->referFreArr[i];
    } else {
        for (int i = 0; i + 1 < e->soundLength && b.count < MAX_NOTES; i += 2) {
            int s = e->soundArr[i] - 1, open = s >= 0 && s < e->tuneLength ? e->tuneArr[s] : s >= 0 && s < 6 ? (int[]){64, 59, 55, 50, 45, 40}[s] : 0;
            if (open > 0) b.fres[b.count++] = midiFre(open + e->soundArr[i + 1]);
        }
    }
    for (int i = 0; i < b.count; i++) b.fres[i] *= powf(2.0f, e->adKey / 12.0f);
    pthread_mutex_lock(&lock);
    if (beatCount < MAX_BEATS) beats[beatCount++] = b;
    pthread_mutex_unlock(&lock);
}

void audioProcess_testDeviceAudioDelay(const char *fileName, void *fn)
{
    (void)fileName;
    pthread_mutex_lock(&lock);
    delayCallback = (delay_cb)fn; delayMeasuring = 1; delayStart = consumed;
    pthread_mutex_unlock(&lock);
}

void audioProcess_addAudioTrackFileName(const char *fileName, int totalTime)
{
    pthread_mutex_lock(&lock);
    if (trackCount < MAX_TRACKS) {
        Track *t = &tracks[trackCount++];
        snprintf(t->name, sizeof t->name, "%s", fileName ? fileName : "");
        t->totalTime = totalTime; t->startTime = 0; t->silent = 0;
    }
    pthread_mutex_unlock(&lock);
}

void audioProcess_clearAllTracks(void) { pthread_mutex_lock(&lock); trackCount = 0; tracksPlaying = 0; pthread_mutex_unlock(&lock); }
void audioProcess_playAllTracks(void) { pthread_mutex_lock(&lock); tracksPlaying = trackCount > 0; pthread_mutex_unlock(&lock); }
void audioProcess_stopAllTracks(void) { pthread_mutex_lock(&lock); tracksPlaying = 0; pthread_mutex_unlock(&lock); }
void audioProcess_setTrackStartTime(int i, float time) { pthread_mutex_lock(&lock); if (i >= 0 && i < trackCount) tracks[i].startTime = time; pthread_mutex_unlock(&lock); }
void audioProcess_silentTrack(int i) { pthread_mutex_lock(&lock); if (i >= 0 && i < trackCount) tracks[i].silent = 1; pthread_mutex_unlock(&lock); }
void audioProcess_resumeSilentTrack(int i) { pthread_mutex_lock(&lock); if (i >= 0 && i < trackCount) tracks[i].silent = 0; pthread_mutex_unlock(&lock); }
/* the recording of the microphone starts over (nothing is written) */
void audioProcess_resetWriteRecordFile(void) {}
