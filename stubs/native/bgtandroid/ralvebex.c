/* Stand-in for the app's native library bgtandroid: reads a score in the stand-in text form of .ralvebex (README,
 * "Score files") and lays it out as RALVEBEXParse_Internal.cs declares: tracks, measures, beats, notes, chords and
 * lyrics, with widths from the caller's RenderInfor and times from the tempo. */
#include <errno.h>
#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "ralvebex.h"

#define MAX_STRINGS 8

typedef struct {
    int string, fret; u8 tied, hammer, slide, dead, palm, harmonic; char bend;
} NoteIn;

typedef struct {
    int dur, dots, tuplet; NoteIn notes[MAX_STRINGS]; int noteCount;
    u8 up, down, arpUp, arpDown;
    char *chordName; int baseFret; s8 frets[MAX_STRINGS], fingers[MAX_STRINGS]; int hasChord, hasFingers;
    char *lyric, *text;
} BeatIn;

typedef struct { int num, den, tempo, key, firstBeat, beatCount; } MeasureIn;

typedef struct {
    char *name; int instrument, strings, capo, tune[MAX_STRINGS], tuneSet;
    MeasureIn *m; int mCount; BeatIn *b; int bCount;
} TrackIn;

/* a parsed score owns every block it points to; ms comes first so that the score's pointer is the render's */
typedef struct { MusicScoreRender ms; void **blocks; int n, cap; } Score;

static void *alloc(Score *s, size_t size)
{
    void *p = calloc(1, size ? size : 1);
    if (s->n == s->cap) {
        s->cap = s->cap ? s->cap * 2 : 64;
        s->blocks = realloc(s->blocks, s->cap * sizeof(void *));
    }
    s->blocks[s->n++] = p;
    return p;
}

static char *keep(Score *s, const char *text)
{
    char *p = alloc(s, strlen(text) + 1);
    strcpy(p, text);
    return p;
}

static void score_free(Score *s)
{
    for (int i = 0; i < s->n; i++) free(s->blocks[i]);
    free(s->blocks);
    free(s);
}

static void *grow(void *arr, int count, size_t size)
{
    if ((count & (count - 1)) == 0) arr = realloc(arr, (count ? count * 2 : 1) * size);
    memset((char *)arr + count * size, 0, size);
    return arr;
}

static int fail(const char *file, int line, const char *why)
{
    fprintf(stderr, "ralvebex: %s:%d: %s\n", file, line, why);
    return 0;
}

static int number(const char *tok, int *out)
{
    char *end;
    long v;
    if (!tok || !*tok) return 0;
    v = strtol(tok, &end, 10);
    if (*end) return 0;
    *out = (int)v;
    return 1;
}

/* "0,1,-1,..." : exactly n numbers */
static int number_list(char *tok, s8 *out, int n)
{
    int i = 0, v;
    char *save, *part;
    if (!tok) return 0;
    for (part = strtok_r(tok, ",", &save); part; part = strtok_r(NULL, ",", &save)) {
        if (i == n || !number(part, &v)) return 0;
        out[i++] = (s8)v;
    }
    return i == n;
}

static int standard_tuning(int strings, int *tune)
{
    static const int guitar[] = { 64, 59, 55, 50, 45, 40 }, ukulele[] = { 69, 64, 60, 67 };
    if (strings == 6) memcpy(tune, guitar, sizeof guitar);
    else if (strings == 4) memcpy(tune, ukulele, sizeof ukulele);
    else return 0;
    return 1;
}

/* "4", "8.", "4..", "8/3": note value, dots, tuplet */
static int duration(const char *tok, BeatIn *b)
{
    char *end;
    long v = strtol(tok, &end, 10);
    if (v != 1 && v != 2 && v != 4 && v != 8 && v != 16 && v != 32 && v != 64) return 0;
    b->dur = (int)v;
    while (*end == '.') { b->dots++; end++; }
    b->tuplet = 1;
    if (*end == '/') return number(end + 1, &b->tuplet) && b->tuplet >= 2 && b->dots <= 2;
    return *end == 0 && b->dots <= 2;
}

/* "S:F" with marks after the fret: t tied, h hammer-on/pull-off, s slide, p palm mute, n/a harmonic, bK bend; "S:x" dead */
static int note(char *tok, NoteIn *n, int strings)
{
    char *end;
    n->string = (int)strtol(tok, &end, 10);
    if (*end != ':' || n->string < 1 || n->string > strings) return 0;
    end++;
    if (*end == 'x') { n->dead = 1; end++; }
    else {
        char *digits = end;
        n->fret = (int)strtol(digits, &end, 10);
        if (end == digits || n->fret < 0 || n->fret > 30) return 0;
    }
    for (; *end; end++) {
        switch (*end) {
        case 't': n->tied = 1; break;
        case 'h': n->hammer = 1; break;
        case 's': n->slide = 1; break;
        case 'p': n->palm = 1; break;
        case 'n': n->harmonic = 1; break;
        case 'a': n->harmonic = 2; break;
        case 'b': if (end[1] < '1' || end[1] > '9') return 0; n->bend = (char)(*++end - '0'); break;
        default: return 0;
        }
    }
    return 1;
}

static int stroke(const char *tok, const char *word, u8 *out)
{
    size_t len = strlen(word);
    int v = 32;
    if (strncmp(tok, word, len) != 0) return 0;
    if (tok[len] && (!number(tok + len, &v) || v <= 0 || v > 255)) return 0;
    *out = (u8)v;
    return 1;
}

static int beat_line(char *rest, BeatIn *b, int strings)
{
    char *save, *tok = strtok_r(rest, " \t", &save);
    if (!tok || !duration(tok, b)) return 0;
    while ((tok = strtok_r(NULL, " \t", &save))) {
        if (tok[0] >= '0' && tok[0] <= '9') {
            NoteIn n = { 0 };
            if (b->noteCount == strings || !note(tok, &n, strings)) return 0;
            for (int i = 0; i < b->noteCount; i++) if (b->notes[i].string == n.string) return 0;
            b->notes[b->noteCount++] = n;
        } else if (!strcmp(tok, "arpdown")) b->arpDown = 1;
        else if (!strcmp(tok, "arpup")) b->arpUp = 1;
        else if (!stroke(tok, "down", &b->down) && !stroke(tok, "up", &b->up)) return 0;
    }
    return 1;
}

static char **field(MusicScoreRender *ms, const char *word)
{
    static const char *words[] = { "title", "subtitle", "artist", "album", "author", "copyright" };
    char **fields[] = { &ms->title, &ms->subtitle, &ms->interpret, &ms->album, &ms->author, &ms->copyright };
    for (int i = 0; i < 6; i++) if (!strcmp(word, words[i])) return fields[i];
    return NULL;
}

/* reads the file into tracks; 0 when it is not a score in the stand-in form */
static int read_score(const char *path, char *text, Score *s, TrackIn **tracksOut, int *trackCount)
{
    MusicScoreRender *ms = &s->ms;
    TrackIn *tracks = NULL, *t = NULL;
    int count = 0, lineNo = 0, tempo = 120, key = 0, header = 0;
    char *save, *line;
    *tracksOut = NULL;
    for (line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        char *word, *rest, **slot;
        lineNo++;
        line[strcspn(line, "\r")] = 0;
        while (*line == ' ' || *line == '\t') line++;
        if (!*line || *line == '#') continue;
        word = line;
        rest = line + strcspn(line, " \t");
        if (*rest) *rest++ = 0;
        while (*rest == ' ' || *rest == '\t') rest++;
        if (!header) {
            if (strcmp(word, "ralvebex")) return fail(path, lineNo, "not a score: the first line is not 'ralvebex'");
            ms->version = keep(s, *rest ? rest : "1");
            header = 1;
        } else if ((slot = field(ms, word))) *slot = keep(s, rest);
        else if (!strcmp(word, "tempo") && !t) { if (!number(rest, &tempo) || tempo <= 0) return fail(path, lineNo, "bad tempo"); }
        else if (!strcmp(word, "key") && !t) { if (!number(rest, &key) || key < -7 || key > 7) return fail(path, lineNo, "bad key"); }
        else if (!strcmp(word, "track")) {
            tracks = grow(tracks, count, sizeof(TrackIn));
            *tracksOut = tracks;
            *trackCount = count + 1;
            t = &tracks[count++];
            t->name = keep(s, *rest ? rest : "Track");
            t->instrument = 25;
            t->strings = 6;
        } else if (!t) return fail(path, lineNo, "expected 'track'");
        else if (!strcmp(word, "instrument")) { if (!number(rest, &t->instrument)) return fail(path, lineNo, "bad instrument"); }
        else if (!strcmp(word, "strings")) {
            if (!number(rest, &t->strings) || t->strings < 1 || t->strings > MAX_STRINGS || t->mCount) return fail(path, lineNo, "bad string count");
        } else if (!strcmp(word, "capo")) { if (!number(rest, &t->capo) || t->capo < 0 || t->capo > 24) return fail(path, lineNo, "bad capo"); }
        else if (!strcmp(word, "tuning")) {
            s8 tune[MAX_STRINGS];
            if (!number_list(rest, tune, t->strings)) return fail(path, lineNo, "tuning needs one pitch a string, comma-separated");
            for (int i = 0; i < t->strings; i++) t->tune[i] = (u8)tune[i];
            t->tuneSet = 1;
        } else if (!strcmp(word, "measure")) {
            MeasureIn *m, prev = t->mCount ? t->m[t->mCount - 1] : (MeasureIn){ .tempo = tempo, .key = key, .beatCount = 1 };
            char *save2, *tok = strtok_r(rest, " \t", &save2);
            if (!prev.beatCount) return fail(path, lineNo, "a measure without beats");
            t->m = grow(t->m, t->mCount, sizeof(MeasureIn));
            m = &t->m[t->mCount++];
            m->tempo = prev.tempo;
            m->key = prev.key;
            m->firstBeat = t->bCount;
            if (!tok || sscanf(tok, "%d/%d", &m->num, &m->den) != 2 || m->num <= 0 || m->num > 32 || m->den <= 0 || m->den > 64)
                return fail(path, lineNo, "a measure needs its time signature, e.g. 4/4");
            while ((tok = strtok_r(NULL, " \t", &save2))) {
                char *val = strtok_r(NULL, " \t", &save2);
                if (!strcmp(tok, "tempo") && number(val, &m->tempo) && m->tempo > 0) continue;
                if (!strcmp(tok, "key") && number(val, &m->key) && m->key >= -7 && m->key <= 7) continue;
                return fail(path, lineNo, "bad measure option");
            }
        } else if (!t->mCount) return fail(path, lineNo, "expected 'measure'");
        else if (!strcmp(word, "beat")) {
            BeatIn *b;
            t->b = grow(t->b, t->bCount, sizeof(BeatIn));
            b = &t->b[t->bCount++];
            t->m[t->mCount - 1].beatCount++;
            if (!beat_line(rest, b, t->strings)) return fail(path, lineNo, "bad beat: 'beat <duration> <string>:<fret>...'");
        } else if (!t->bCount || t->m[t->mCount - 1].beatCount == 0) return fail(path, lineNo, "expected 'beat'");
        else {
            BeatIn *b = &t->b[t->bCount - 1];
            if (!strcmp(word, "lyric")) b->lyric = keep(s, rest);
            else if (!strcmp(word, "text")) b->text = keep(s, rest);
            else if (!strcmp(word, "chord")) {
                char *save2, *name = strtok_r(rest, " \t", &save2), *base = strtok_r(NULL, " \t", &save2);
                char *frets = strtok_r(NULL, " \t", &save2), *fingers = strtok_r(NULL, " \t", &save2);
                if (!name || !number(base, &b->baseFret) || b->baseFret < 0 || !number_list(frets, b->frets, t->strings)
                    || (fingers && !number_list(fingers, b->fingers, t->strings)))
                    return fail(path, lineNo, "bad chord: 'chord <name> <base fret> <frets> [<fingers>]'");
                b->chordName = keep(s, name);
                b->hasChord = 1;
                b->hasFingers = fingers != NULL;
            } else return fail(path, lineNo, "unknown keyword");
        }
    }
    if (!header) return fail(path, lineNo, "empty file");
    if (!count) return fail(path, lineNo, "no track");
    for (int i = 0; i < count; i++) {
        if (!tracks[i].mCount || !tracks[i].m[tracks[i].mCount - 1].beatCount) return fail(path, lineNo, "a track or measure without beats");
        if (!tracks[i].tuneSet && !standard_tuning(tracks[i].strings, tracks[i].tune)) return fail(path, lineNo, "tuning missing");
    }
    ms->tempo = tempo;
    ms->key = (s8)key;
    return 1;
}

/* length in quarter notes */
static float quarters(const BeatIn *b)
{
    float q = 4.0f / b->dur;
    int p = 1;
    if (b->dots == 1) q *= 1.5f;
    if (b->dots == 2) q *= 1.75f;
    while (p * 2 < b->tuplet) p *= 2;
    return q * p / b->tuplet;
}

static int gcd(int a, int b) { return b ? gcd(b, a % b) : a; }

static void note_render(NoteRender *n, const NoteIn *in, Score *s, const BeatRender *br, const float *yArr, int strings)
{
    float y = yArr[strings - in->string];
    n->fret = (u8)in->fret;
    n->index = (u8)(in->string - 1);
    n->dynamic = 100;
    n->isTied = in->tied;
    n->isHammerOnOrPullOff = in->hammer;
    n->isPalmMute = in->palm;
    n->isDead = in->dead;
    n->slide = in->slide;
    n->harmonic = in->harmonic;
    if (in->bend) { n->bendRender = alloc(s, sizeof(BendRender)); n->bendRender->type = in->bend; }
    n->leftPoint = (Point){ br->beatOffsetWidth, y };
    n->midPoint = (Point){ br->beatOffsetWidth + br->beatWidth / 2, y };
    n->rightPoint = (Point){ br->beatOffsetWidth + br->beatWidth, y };
    n->positionIndex = (s8)n->index;
}

static void measure_groups(Score *s, MeasureRender *mr, BeatRender *beats, const BeatIn **ins)
{
    ParseInfor *p = alloc(s, sizeof(ParseInfor));
    TupletInfor *tp = alloc(s, sizeof(TupletInfor));
    int n = mr->length, g = 0, gUnit = -1, run = 0;
    float unit = (mr->denominator == 8 && mr->numerator % 3 == 0) ? 1.5f : 4.0f / mr->denominator, pos = 0;
    p->groupArr = alloc(s, n * sizeof(int));
    p->durationInforArr = alloc(s, n * sizeof(DurationInfor));
    tp->tupletArr = alloc(s, n * sizeof(int));
    tp->indexArr = alloc(s, n * sizeof(int));
    tp->countArr = alloc(s, n * sizeof(int));
    for (int i = 0; i < n; i++) {
        const BeatIn *b = ins[i];
        int beamable = !beats[i].isEmpty && b->dur >= 8, unitIdx = (int)floorf(pos / unit + 1e-4f);
        int num = b->dots == 2 ? 7 : b->dots == 1 ? 3 : 1, den = b->dur * (b->dots == 2 ? 4 : b->dots == 1 ? 2 : 1), pw = 1, d;
        while (pw * 2 < b->tuplet) pw *= 2;
        num *= pw;
        den *= b->tuplet;
        d = gcd(num, den);
        p->durationInforArr[i] = (DurationInfor){ num / d, den / d };
        if (beamable && g > 0 && unitIdx == gUnit) g++;
        else {
            if (g > 0) p->groupArr[p->groupLength++] = g;
            g = beamable ? 1 : 0;
            gUnit = unitIdx;
            if (!beamable) p->groupArr[p->groupLength++] = 1;
        }
        pos += quarters(b);
        /* tuplets: runs of beats with the same tuplet number, that many beats a run */
        if (b->tuplet > 1) {
            if (run && (tp->tupletArr[tp->length - 1] != b->tuplet || tp->countArr[tp->length - 1] == b->tuplet)) run = 0;
            if (!run) { tp->tupletArr[tp->length] = b->tuplet; tp->indexArr[tp->length++] = i; run = 1; }
            tp->countArr[tp->length - 1]++;
            if (b->tuplet == 3) mr->triplet = 1;
        } else run = 0;
    }
    if (g > 0) p->groupArr[p->groupLength++] = g;
    p->tupletInfor = tp;
    p->length = n;
    p->_refNum = 1;
    mr->parseInfor = p;
}

static void layout_track(Score *s, TrackRender *tr, const TrackIn *in, int headNum, const RenderInfor *ri, int uniform)
{
    const MeasureIn *first = &in->m[0];
    int mCount = headNum + in->mCount, bCount = headNum * first->num + in->bCount, bi = 0;
    float x = 0, t = 0, base = ri->baseNoteWidth, space = ri->spaceHeight;
    BeatIn rest = { 0 };
    const BeatIn **ins = malloc(bCount * sizeof(BeatIn *));
    s8 *chordFrets = NULL;
    int chordCount = 0;

    rest.dur = first->den;
    rest.tuplet = 1;
    tr->name = in->name;
    tr->instrument = in->instrument;
    tr->volume = 100;
    tr->stringNum = in->strings;
    tr->capo = (u8)in->capo;
    tr->tuneArr = alloc(s, in->strings);
    tr->yArr = alloc(s, in->strings * sizeof(float));
    tr->strYArr = tr->yArr;
    for (int i = 0; i < in->strings; i++) {
        tr->tuneArr[i] = (u8)in->tune[i];
        tr->yArr[i] = space / 2 + i * space;
    }
    tr->majorTempo = first->tempo;
    tr->minUnitDuration = 1;
    tr->measureRenderArr = alloc(s, mCount * sizeof(MeasureRender));
    tr->measureRenderLength = mCount;
    tr->measureWidthArr = alloc(s, mCount * sizeof(float));
    tr->measureWidthOffsetArr = alloc(s, mCount * sizeof(float));
    tr->beatRenderArr = alloc(s, bCount * sizeof(BeatRender));
    tr->beatRenderLength = bCount;
    tr->beatWidthArr = alloc(s, bCount * sizeof(float));
    tr->beatWidthOffsetArr = alloc(s, bCount * sizeof(float));
    tr->beatTimeArr = alloc(s, bCount * sizeof(float));
    tr->beatTimeOffsetArr = alloc(s, bCount * sizeof(float));
    for (int i = 0; i < in->bCount; i++) chordCount += in->b[i].hasChord;
    tr->chordRenderArr = alloc(s, chordCount * sizeof(ChordRender));
    tr->chordWidthArr = alloc(s, chordCount * sizeof(float));
    tr->chordWidthOffsetArr = alloc(s, chordCount * sizeof(float));
    tr->hasChord = chordCount > 0;

    for (int mi = 0; mi < mCount; mi++) {
        /* the head measures: rests of the first measure's signature, tempo and key */
        const MeasureIn *m = mi < headNum ? first : &in->m[mi - headNum];
        int n = mi < headNum ? first->num : m->beatCount;
        MeasureRender *mr = &tr->measureRenderArr[mi];
        mr->measureInforIndex = mr->measureRenderIndex = mi;
        mr->numerator = m->num;
        mr->denominator = m->den;
        mr->tempo = m->tempo;
        mr->key = (s8)m->key;
        mr->point = (Point){ x, 0 };
        mr->scaleX = mr->scaleY = 1;
        mr->length = n;
        mr->beatOffsetLength = bi;
        mr->measureOffsetWidth = x;
        for (int k = 0; k < n; k++, bi++) {
            const BeatIn *b = mi < headNum ? &rest : &in->b[m->firstBeat + k];
            BeatRender *br = &tr->beatRenderArr[bi];
            float q = quarters(b), w = base * (uniform ? q : (q < 0.5f ? 0.5f : q));
            ins[bi] = b;
            br->isEmpty = b->noteCount == 0;
            br->numerator = 1;
            br->denominator = b->dur;
            br->duration = (u8)b->dur;
            br->isDotted = b->dots == 1;
            br->isDoubleDotted = b->dots == 2;
            br->nTuplet = (u8)(b->tuplet > 1 ? b->tuplet : 0);
            br->measureInforIndex = br->measureRenderIndex = mi;
            br->beatInMeasureIndex = k;
            br->beatRenderIndex = bi;
            br->upStroke = b->up;
            br->downStroke = b->down;
            br->upArpeggio = b->arpUp;
            br->downArpeggio = b->arpDown;
            br->beatTime = q * 60.0f / m->tempo;
            br->beatOffsetTime = t;
            br->beatWidth = w;
            br->beatOffsetWidth = x;
            br->beatOffsetMeasureWidth = x - mr->measureOffsetWidth;
            br->point = (Point){ x, 0 };
            br->leftX = x;
            br->midX = x + w / 2;
            br->rightX = x + w;
            br->midScaleX = 0.5f;
            br->text = b->text;
            br->lyrics = b->lyric;
            if (b->noteCount) {
                /* notes from string 1 down; soundArr holds string number and fret of each */
                br->noteRenderArr = alloc(s, b->noteCount * sizeof(NoteRender));
                br->soundArr = alloc(s, b->noteCount * 2 * sizeof(int));
                br->length = b->noteCount;
                for (int str = 1, j = 0; str <= in->strings; str++)
                    for (int ni = 0; ni < b->noteCount; ni++)
                        if (b->notes[ni].string == str) {
                            note_render(&br->noteRenderArr[j], &b->notes[ni], s, br, tr->yArr, in->strings);
                            br->soundArr[j * 2] = str;
                            br->soundArr[j * 2 + 1] = b->notes[ni].fret;
                            j++;
                        }
                br->startY = br->noteRenderArr[0].midPoint.y;
                br->endY = br->noteRenderArr[b->noteCount - 1].midPoint.y;
            }
            if (b->hasChord) {
                ChordRender *c = &tr->chordRenderArr[tr->chordRenderLength];
                br->chordName = br->markName = br->rawName = b->chordName;
                br->baseFret = (u8)b->baseFret;
                br->fretArr = alloc(s, in->strings);
                memcpy(br->fretArr, b->frets, in->strings);
                if (b->hasFingers) {
                    br->fingerArr = alloc(s, in->strings);
                    memcpy(br->fingerArr, b->fingers, in->strings);
                }
                c->markName = b->chordName;
                c->baseFret = br->baseFret;
                c->fretArr = br->fretArr;
                c->fingerArr = br->fingerArr;
                c->chordRenderIndex = tr->chordRenderLength++;
                c->beatRenderIndex = bi;
                c->chordOffsetWidth = x;
                chordFrets = br->fretArr;
            }
            /* a beat whose notes all lie in the chord in force: 100 or 200 by the chord's turn */
            if (chordFrets && b->noteCount) {
                int inChord = 1;
                for (int ni = 0; ni < b->noteCount; ni++) inChord &= chordFrets[b->notes[ni].string - 1] == b->notes[ni].fret;
                br->chordStatus = inChord ? 100 * (1 + (tr->chordRenderLength - 1) % 2) : 0;
            }
            tr->beatWidthArr[bi] = w;
            tr->beatWidthOffsetArr[bi] = x;
            tr->beatTimeArr[bi] = br->beatTime;
            tr->beatTimeOffsetArr[bi] = t;
            x += w;
            t += br->beatTime;
        }
        mr->measureWidth = x - mr->measureOffsetWidth;
        tr->measureWidthArr[mi] = mr->measureWidth;
        tr->measureWidthOffsetArr[mi] = mr->measureOffsetWidth;
        measure_groups(s, mr, tr->beatRenderArr + mr->beatOffsetLength, ins + mr->beatOffsetLength);
    }
    tr->totalWidth = x;
    /* a chord spans up to the next chord */
    for (int i = 0; i < tr->chordRenderLength; i++) {
        ChordRender *c = &tr->chordRenderArr[i];
        float end = i + 1 < tr->chordRenderLength ? tr->chordRenderArr[i + 1].chordOffsetWidth : x;
        c->chordWidth = end - c->chordOffsetWidth;
        tr->beatRenderArr[c->beatRenderIndex].chordWidth = c->chordWidth;
        tr->chordWidthArr[i] = c->chordWidth;
        tr->chordWidthOffsetArr[i] = c->chordOffsetWidth;
    }
    free(ins);
}

/* lyrics belong to one track; every track shows them under its beats that start at the same time */
static void layout_lyrics(Score *s, MusicScoreRender *ms)
{
    TrackRender *src = NULL;
    size_t total = 1;
    ms->lyricsTrackIndex = -1;
    for (int i = 0; i < ms->trackNum && !src; i++)
        for (int b = 0; b < ms->trackRenderArr[i].beatRenderLength && !src; b++)
            if (ms->trackRenderArr[i].beatRenderArr[b].lyrics) { src = &ms->trackRenderArr[i]; ms->lyricsTrackIndex = i; }
    for (int i = 0; i < ms->trackNum; i++) {
        TrackRender *tr = &ms->trackRenderArr[i];
        int count = 0, j = 0;
        if (src) for (int b = 0; b < src->beatRenderLength; b++) count += src->beatRenderArr[b].lyrics != NULL;
        tr->lyricsRenderArr = alloc(s, count * sizeof(LyricsRender));
        tr->lyricsWidthArr = alloc(s, count * sizeof(float));
        tr->lyricsWidthOffsetArr = alloc(s, count * sizeof(float));
        for (int b = 0; src && b < src->beatRenderLength; b++) {
            BeatRender *from = &src->beatRenderArr[b], *to;
            LyricsRender *l;
            if (!from->lyrics) continue;
            if (tr == src) j = b;
            while (j < tr->beatRenderLength && tr->beatRenderArr[j].beatOffsetTime < from->beatOffsetTime - 1e-4f) j++;
            if (j == tr->beatRenderLength || tr->beatRenderArr[j].beatOffsetTime > from->beatOffsetTime + 1e-4f) continue;
            to = &tr->beatRenderArr[j];
            to->lyrics = from->lyrics;
            l = &tr->lyricsRenderArr[tr->lyricsRenderLength];
            l->data = from->lyrics;
            l->lyricsRenderIndex = tr->lyricsRenderLength;
            l->beatRenderIndex = j;
            l->lyricsOffsetWidth = to->beatOffsetWidth;
            l->lyricsWidth = to->beatWidth;
            tr->lyricsWidthArr[tr->lyricsRenderLength] = l->lyricsWidth;
            tr->lyricsWidthOffsetArr[tr->lyricsRenderLength++] = l->lyricsOffsetWidth;
        }
    }
    for (int b = 0; src && b < src->beatRenderLength; b++)
        if (src->beatRenderArr[b].lyrics) total += strlen(src->beatRenderArr[b].lyrics) + 1;
    ms->lyrics = alloc(s, total);
    for (int b = 0; src && b < src->beatRenderLength; b++)
        if (src->beatRenderArr[b].lyrics) {
            if (*ms->lyrics) strcat(ms->lyrics, " ");
            strcat(ms->lyrics, src->beatRenderArr[b].lyrics);
        }
}

static char *read_file(const char *path)
{
    FILE *f = fopen(path, "rb");
    char *text;
    long size;
    if (!f) { fprintf(stderr, "ralvebex: %s: %s\n", path, strerror(errno)); return NULL; }
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    if (size < 0 || size > (1 << 24)) { fprintf(stderr, "ralvebex: %s: not a score file\n", path); fclose(f); return NULL; }
    text = malloc(size + 1);
    if (fread(text, 1, size, f) != (size_t)size) size = 0;
    text[size] = 0;
    fclose(f);
    if (memchr(text, 0, size)) { fprintf(stderr, "ralvebex: %s: not a text score\n", path); free(text); return NULL; }
    return text;
}

/* type: every caller passes 0. uniformFlag 1: a beat's width is its length (a quarter = baseNoteWidth), so that
 * width follows time; 0: as on paper, a beat shorter than an eighth still takes half of baseNoteWidth. */
void *ralvebex_parse(const char *fileName, const int *headNum, RenderInfor *renderInfor, int type, int uniformFlag)
{
    Score *s;
    TrackIn *tracks = NULL;
    int count = 0, head = headNum && *headNum > 0 ? *headNum : 0, ok;
    char *text = fileName ? read_file(fileName) : NULL;
    RenderInfor none = { 0 };
    (void)type;
    if (!text) return NULL;
    if (!renderInfor) renderInfor = &none;
    s = calloc(1, sizeof(Score));
    ok = read_score(fileName, text, s, &tracks, &count);
    free(text);
    if (ok) {
        MusicScoreRender *ms = &s->ms;
        ms->trackNum = count;
        ms->trackRenderArr = alloc(s, count * sizeof(TrackRender));
        ms->indexArr = alloc(s, count * sizeof(int));
        ms->indexLength = count;
        for (int i = 0; i < count; i++) {
            TrackRender *tr = &ms->trackRenderArr[i];
            ms->indexArr[i] = i;
            tr->channel = i;
            layout_track(s, tr, &tracks[i], head, renderInfor, uniformFlag);
            if (tr->beatRenderLength) {
                BeatRender *last = &tr->beatRenderArr[tr->beatRenderLength - 1];
                if (last->beatOffsetTime + last->beatTime > ms->totalTime) ms->totalTime = last->beatOffsetTime + last->beatTime;
            }
        }
        layout_lyrics(s, ms);
        ms->measureRenderArr = ms->trackRenderArr[0].measureRenderArr;
        ms->measureRenderLength = ms->trackRenderArr[0].measureRenderLength;
        ms->measureWidthArr = ms->trackRenderArr[0].measureWidthArr;
        ms->measureWidthOffsetArr = ms->trackRenderArr[0].measureWidthOffsetArr;
        ms->totalWidth = ms->trackRenderArr[0].totalWidth;
        ms->strCount = ms->trackRenderArr[0].stringNum;
        ms->strYArr = ms->yArr = ms->trackRenderArr[0].yArr;
        ms->borderSplitScaleY = ms->alterSplitScaleY = 1;
        ms->_renderInfor = renderInfor == &none ? NULL : renderInfor;
        ms->speed = 1;
        if (!ms->title) ms->title = keep(s, "");
    }
    for (int i = 0; i < count; i++) { free(tracks[i].m); free(tracks[i].b); }
    free(tracks);
    if (!ok) { score_free(s); return NULL; }
    return s;
}

/* transposes: with indexArrPtr, track indexArr[i] by keyArr[i] semitones for lenOrKey tracks; else every track by lenOrKey */
void ralvebex_addKey(MusicScoreRender *ms, const int *indexArrPtr, const int *keyArrPtr, int lenOrKey)
{
    if (!ms) return;
    if (!indexArrPtr) {
        for (int i = 0; i < ms->trackNum; i++) ms->trackRenderArr[i]._adKey += lenOrKey;
        return;
    }
    for (int i = 0; i < lenOrKey; i++)
        if (indexArrPtr[i] >= 0 && indexArrPtr[i] < ms->trackNum) ms->trackRenderArr[indexArrPtr[i]]._adKey += keyArrPtr ? keyArrPtr[i] : 0;
}

void *ralvebex_free(MusicScoreRender *ms)
{
    if (ms) {
        midiPlayer_forget(ms);
        score_free((Score *)ms);
    }
    return NULL;
}

/* the test page's file check: the UTF-16 name, 0 when the file opens, else the system's error code */
int testOpenFile(const unsigned short *name)
{
    char path[4096];
    size_t n = 0;
    FILE *f;
    for (; name && *name && n + 4 < sizeof path; name++) {
        unsigned c = *name;
        if (c >= 0xD800 && c < 0xDC00 && name[1] >= 0xDC00 && name[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++name - 0xDC00);
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xC0 | c >> 6); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { path[n++] = (char)(0xE0 | c >> 12); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else { path[n++] = (char)(0xF0 | c >> 18); path[n++] = (char)(0x80 | (c >> 12 & 0x3F)); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    path[n] = 0;
    f = fopen(path, "rb");
    if (!f) return errno;
    fclose(f);
    return 0;
}

const unsigned short *testFileName(const unsigned short *name)
{
    return name;
}
