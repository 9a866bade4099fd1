/* Replacement of the app's native library ChordLibrary (libChordLibrary.so), written from its C# callers
 * (ChordLibrary_Internal, ChordUtils, ChordFretboard, ChordClassify, ChordLibraryScene and ChordUtil's interval tables):
 * strum check, inversion names, finger assignment, the fretboard voicing search and the difficulty classes.
 *
 * Conventions of the callers: tones are pitch classes 0..11 (C = 0); a tuning is MIDI notes from the lowest string up;
 * fret and finger arrays run in the same order; fret -1 = string not played, 0 = open; finger -1 = not played, 0 = open,
 * 1..4 = index..little finger (a barre is the same finger on several strings). A rule is the chord's intervals above the
 * root (ChordUtil: M = {4,7}, m7 = {3,7,10}, ...). "Transform" is the inversion: 0 = root in the bass, k = the tone of
 * rule[k-1] in the bass (the lowest note, which on a re-entrant ukulele need not be on the lowest string). "Coef" of a voicing is the number of its chord's optional tones it leaves out: the root, the
 * rule's first interval (third or sus), its third (sixth or seventh) and its last (the tone that names the chord) must
 * sound; the others (the fifth, middle extensions) may be left out when the strings do not suffice. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define MAX_STRINGS 12
#define MAX_TONES 12
#define HAND_FRETS 4     /* the hand covers four frets */
#define FINGERS 4
#define LAST_POSITION 12 /* above it the shapes repeat an octave higher */

static const char *sharpNames[12] = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
static const char *flatNames[12] = { "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };

static char *copyString(const char *s)
{
	char *r = malloc(strlen(s) + 1);
	strcpy(r, s);
	return r;
}

static int pitchClass(int n) { return ((n % 12) + 12) % 12; }

/* 1 when the played strings lie side by side (a strum sweeps them all without touching a muted one), at least two */
int chord_isStroke(const int *fretArr, int length)
{
	int first = -1, last = -1;
	for (int i = 0; i < length; i++) {
		if (fretArr[i] < 0) continue;
		if (first < 0) first = i;
		last = i;
	}
	if (first < 0 || last == first) return 0;
	for (int i = first; i <= last; i++)
		if (fretArr[i] < 0) return 0;
	return 1;
}

/* the chord's name, then its inversions: the name over each of its tones in the bass (flag 0: sharps, else flats) */
void chord_calTransformNameArr(const char *chordName, int baseNum, const int *ruleArr, int length, char ***nameArr, int flag)
{
	const char **names = flag ? flatNames : sharpNames;
	const char *name = chordName ? chordName : "";
	char **result = malloc(sizeof(char *) * (length + 1));
	result[0] = copyString(name);
	for (int i = 0; i < length; i++) {
		const char *bass = names[pitchClass(baseNum + ruleArr[i])];
		result[i + 1] = malloc(strlen(name) + strlen(bass) + 2);
		sprintf(result[i + 1], "%s/%s", name, bass);
	}
	*nameArr = result;
}

/* Fingers for the fretted notes, lowest fret first (then the lower string): each note takes the next finger, or the
 * finger matching its distance from the lowest fret while enough fingers are left for the notes after it. With a barre
 * the index finger lies across the lowest fret from its lowest string there to its highest, which needs every string in
 * between pressed at that fret or higher. Returns the fingers used (a barre counts once), or -1 when the hand can't. */
static int assignFingers(const int *fret, int *finger, int n, int barre)
{
	int minF = 0, maxF = 0, fretted = 0;
	for (int i = 0; i < n; i++) {
		finger[i] = fret[i] < 0 ? -1 : 0;
		if (fret[i] <= 0) continue;
		fretted++;
		if (minF == 0 || fret[i] < minF) minF = fret[i];
		if (fret[i] > maxF) maxF = fret[i];
	}
	if (fretted == 0) return barre ? -1 : 0;
	if (maxF - minF >= HAND_FRETS) return -1;
	int b0 = -1, b1 = -1;
	if (barre) {
		for (int i = 0; i < n; i++)
			if (fret[i] == minF) { if (b0 < 0) b0 = i; b1 = i; }
		if (b0 == b1) return -1;
		for (int i = b0; i <= b1; i++)
			if (fret[i] < minF) return -1;
	}
	int order[MAX_STRINGS], k = 0;
	for (int f = minF; f <= maxF; f++)
		for (int i = 0; i < n; i++)
			if (fret[i] == f && !(barre && f == minF && i >= b0 && i <= b1)) order[k++] = i;
	int last = barre ? 1 : 0;
	if (barre)
		for (int i = b0; i <= b1; i++)
			if (fret[i] == minF) finger[i] = 1;
	for (int j = 0; j < k; j++) {
		int cap = FINGERS - (k - 1 - j);
		int f = fret[order[j]] - minF + 1;
		if (f > cap) f = cap;
		if (f < last + 1) f = last + 1;
		if (f > cap) {
			for (int i = 0; i < n; i++) finger[i] = fret[i] < 0 ? -1 : 0;
			return -1;
		}
		finger[order[j]] = f;
		last = f;
	}
	return k + (barre ? 1 : 0);
}

/* separate fingers where they suffice, else a barre */
static int fingersFor(const int *fret, int *finger, int n)
{
	int r = assignFingers(fret, finger, n, 0);
	return r >= 0 ? r : assignFingers(fret, finger, n, 1);
}

int chord_calFinger(const int *fretArr, int *fingerArr, int length)
{
	if (length > MAX_STRINGS) return -1;
	return fingersFor(fretArr, fingerArr, length);
}

/* the same, with the barre first wherever the lowest fret is held on two strings or more */
int chord_calFinger1(const int *fretArr, int *fingerArr, int length)
{
	if (length > MAX_STRINGS) return -1;
	int r = assignFingers(fretArr, fingerArr, length, 1);
	return r >= 0 ? r : assignFingers(fretArr, fingerArr, length, 0);
}

/* ---- the fretboard search ---- */

typedef struct {
	int stringNum;
	int tune[MAX_STRINGS];
	int toneNum;
	int tone[MAX_TONES];      /* tone[0] is the root */
	int essential[MAX_TONES];
	int transform;            /* inversions wanted besides root position */
	int count, capacity;
	int **chordArr;
	int **fingerArr;
	char ***nameArr;
	int *coefArr;
	int *transformArr;
} ChordFretboard;

static void clearResults(ChordFretboard *fb)
{
	for (int i = 0; i < fb->count; i++) {
		free(fb->chordArr[i]);
		free(fb->fingerArr[i]);
		for (int s = 0; s < fb->stringNum; s++) free(fb->nameArr[i][s]);
		free(fb->nameArr[i]);
	}
	fb->count = 0;
}

int chordFretboard_new(ChordFretboard **ptr)
{
	*ptr = calloc(1, sizeof(ChordFretboard));
	return *ptr ? 0 : -1;
}

void chordFretboard_setTune(ChordFretboard *fb, const int *tuneArr, int length)
{
	clearResults(fb);
	fb->stringNum = length > MAX_STRINGS ? MAX_STRINGS : length;
	for (int i = 0; i < fb->stringNum; i++) fb->tune[i] = tuneArr[i];
}

void chordFretboard_setRule(ChordFretboard *fb, int baseChord, const int *ruleArr, int length)
{
	fb->toneNum = 1;
	fb->tone[0] = pitchClass(baseChord);
	fb->essential[0] = 1;
	for (int k = 0; k < length && fb->toneNum < MAX_TONES; k++) {
		int pc = pitchClass(baseChord + ruleArr[k]);
		int essential = k == 0 || k == 2 || k == length - 1;
		int t = 0;
		while (t < fb->toneNum && fb->tone[t] != pc) t++;
		if (t == fb->toneNum) {
			fb->tone[t] = pc;
			fb->essential[t] = 0;
			fb->toneNum++;
		}
		fb->essential[t] |= essential;
	}
}

void chordFretboard_enableTransform(ChordFretboard *fb, int flag) { fb->transform = flag; }

static int toneIndex(const ChordFretboard *fb, int pc)
{
	for (int t = 0; t < fb->toneNum; t++)
		if (fb->tone[t] == pc) return t;
	return -1;
}

static void addResult(ChordFretboard *fb, const int *fret, const int *finger, int coef, int transform)
{
	if (fb->count == fb->capacity) {
		fb->capacity = fb->capacity ? fb->capacity * 2 : 32;
		fb->chordArr = realloc(fb->chordArr, sizeof(int *) * fb->capacity);
		fb->fingerArr = realloc(fb->fingerArr, sizeof(int *) * fb->capacity);
		fb->nameArr = realloc(fb->nameArr, sizeof(char **) * fb->capacity);
		fb->coefArr = realloc(fb->coefArr, sizeof(int) * fb->capacity);
		fb->transformArr = realloc(fb->transformArr, sizeof(int) * fb->capacity);
	}
	int n = fb->stringNum, i = fb->count++;
	fb->chordArr[i] = malloc(sizeof(int) * n);
	fb->fingerArr[i] = malloc(sizeof(int) * n);
	fb->nameArr[i] = malloc(sizeof(char *) * n);
	memcpy(fb->chordArr[i], fret, sizeof(int) * n);
	memcpy(fb->fingerArr[i], finger, sizeof(int) * n);
	for (int s = 0; s < n; s++)
		fb->nameArr[i][s] = copyString(fret[s] < 0 ? "" : sharpNames[pitchClass(fb->tune[s] + fret[s])]);
	fb->coefArr[i] = coef;
	fb->transformArr[i] = transform;
}

typedef struct {
	ChordFretboard *fb;
	int position;             /* 0: open position (open strings and frets 1..4), p: the index finger at fret p */
	int wantTransform, wantCoef; /* -1: any */
	int firstOnly;
	int fret[MAX_STRINGS];
	int bestFret[MAX_STRINGS], bestFinger[MAX_STRINGS], bestScore, bestCoef, bestTransform;
} Search;

/* A voicing: every played string sounds a chord tone, the highest string sounds, muted strings lie below the played ones
 * (but for one right above the lowest played string), at least four strings sound (all of them on a four-string instrument), every
 * tone that must sound does, the hand can finger it, and it belongs to this position: an open string in the open
 * position, else its lowest fret at the position. */
static void checkVoicing(Search *s)
{
	ChordFretboard *fb = s->fb;
	int n = fb->stringNum, sounding = 0, inner = -1, bass = -1, low = -1, open = 0, minF = 0;
	int present[MAX_TONES] = { 0 };
	if (s->fret[n - 1] < 0) return;
	for (int i = 0; i < n; i++) {
		int f = s->fret[i];
		if (f < 0) {
			if (bass >= 0 && (i != bass + 1 || inner >= 0)) return;
			if (bass >= 0) inner = i;
			continue;
		}
		if (bass < 0) bass = i;
		if (low < 0 || fb->tune[i] + f < fb->tune[low] + s->fret[low]) low = i;
		sounding++;
		if (f == 0) open = 1;
		else if (minF == 0 || f < minF) minF = f;
		present[toneIndex(fb, pitchClass(fb->tune[i] + f))] = 1;
	}
	int need = n < 4 ? n : (n - 2 > 4 ? n - 2 : 4);
	if (sounding < need) return;
	if (s->position == 0 ? !open : (open || minF != s->position)) return;
	int coef = 0;
	for (int t = 0; t < fb->toneNum; t++) {
		if (present[t]) continue;
		if (fb->essential[t]) return;
		coef++;
	}
	int transform = toneIndex(fb, pitchClass(fb->tune[low] + s->fret[low]));
	if (!fb->transform && transform != 0) return;
	if (s->wantTransform >= 0 && transform != s->wantTransform) return;
	if (s->wantCoef >= 0 && coef != s->wantCoef) return;
	int finger[MAX_STRINGS];
	int used = fingersFor(s->fret, finger, n);
	if (used < 0) return;
	if (!s->firstOnly) {
		addResult(fb, s->fret, finger, coef, transform);
		return;
	}
	/* the first voicing of a position: strummable, fewest fingers, most strings, lowest frets */
	int score = (chord_isStroke(s->fret, n) ? 0 : 10000) + used * 1000 - sounding * 100;
	for (int i = 0; i < n; i++) score += s->fret[i] > 0 ? s->fret[i] : 0;
	if (s->bestScore >= 0 && score >= s->bestScore) return;
	s->bestScore = score;
	s->bestCoef = coef;
	s->bestTransform = transform;
	memcpy(s->bestFret, s->fret, sizeof(int) * n);
	memcpy(s->bestFinger, finger, sizeof(int) * n);
}

static void searchString(Search *s, int string)
{
	ChordFretboard *fb = s->fb;
	if (string == fb->stringNum) {
		checkVoicing(s);
		return;
	}
	int lo = s->position < 1 ? 1 : s->position;
	s->fret[string] = -1;
	searchString(s, string + 1);
	if (s->position == 0 && toneIndex(fb, pitchClass(fb->tune[string])) >= 0) {
		s->fret[string] = 0;
		searchString(s, string + 1);
	}
	for (int f = lo; f < lo + HAND_FRETS; f++) {
		if (toneIndex(fb, pitchClass(fb->tune[string] + f)) < 0) continue;
		s->fret[string] = f;
		searchString(s, string + 1);
	}
}

static void search(ChordFretboard *fb, int position, int wantTransform, int wantCoef, int firstOnly)
{
	Search s;
	memset(&s, 0, sizeof(s));
	s.fb = fb;
	s.position = position;
	s.wantTransform = wantTransform;
	s.wantCoef = wantCoef;
	s.firstOnly = firstOnly;
	s.bestScore = -1;
	if (fb->stringNum > 0 && fb->toneNum > 0) searchString(&s, 0);
	if (firstOnly && s.bestScore >= 0) addResult(fb, s.bestFret, s.bestFinger, s.bestCoef, s.bestTransform);
}

/* every voicing of the chord, from the open position up the neck */
void chordFretboard_exec(ChordFretboard *fb)
{
	clearResults(fb);
	for (int p = 0; p <= LAST_POSITION; p++) search(fb, p, -1, -1, 0);
}

/* the first voicing of that inversion, leaving out that many tones, with the hand at lowFret (0: the open position) */
void chordFretboard_execFirst(ChordFretboard *fb, int transformIndex, int coefIndex, int lowFret)
{
	clearResults(fb);
	search(fb, lowFret < 0 ? 0 : lowFret, transformIndex, coefIndex, 1);
}

int chordFretboard_getChordData(ChordFretboard *fb, int ***chordArrArr, int ***fingerArrArr, char ****nameArrArr,
	int **coefArr, int **transformArr)
{
	*chordArrArr = fb->chordArr;
	*fingerArrArr = fb->fingerArr;
	*nameArrArr = fb->nameArr;
	*coefArr = fb->coefArr;
	*transformArr = fb->transformArr;
	return fb->count;
}

/* the number of the chord's tones */
int chordFretboard_getMusicalLength(ChordFretboard *fb) { return fb->toneNum; }

int chordFretboard_getStringNum(ChordFretboard *fb) { return fb->stringNum; }

void chordFretboard_debug(ChordFretboard *fb, int flag)
{
	printf("chordFretboard: %d voicings", fb->count);
	for (int i = 0; i < fb->count; i++) {
		putchar(' ');
		for (int s = 0; s < fb->stringNum; s++) {
			int f = fb->chordArr[i][s];
			if (f < 0) putchar('x');
			else if (f < 10) putchar('0' + f);
			else printf("(%d)", f);
		}
	}
	putchar('\n');
	fflush(stdout);
}

void chordFretboard_free(ChordFretboard *fb)
{
	if (!fb) return;
	clearResults(fb);
	free(fb->chordArr);
	free(fb->fingerArr);
	free(fb->nameArr);
	free(fb->coefArr);
	free(fb->transformArr);
	free(fb);
}

/* ---- the difficulty classes ---- */

enum { SIMPLE, MIDDLE, HIGH, COMPLEX, CLASSES };

typedef struct {
	int rows;
	int *index[CLASSES];   /* rows * capacity */
	int *len[CLASSES];
	int **indexArr[CLASSES];
} ChordClassify;

int chordClassify_new(ChordClassify **ptr)
{
	*ptr = calloc(1, sizeof(ChordClassify));
	return *ptr ? 0 : -1;
}

static void clearClasses(ChordClassify *c)
{
	for (int g = 0; g < CLASSES; g++) {
		free(c->index[g]);
		free(c->len[g]);
		free(c->indexArr[g]);
		c->index[g] = NULL;
		c->len[g] = NULL;
		c->indexArr[g] = NULL;
	}
	c->rows = 0;
}

/* One row per inversion. In a row: simple = strummable, no barre, three fingers at most; middle = strummable with a
 * barre or four fingers; high = strummable but leaving out more tones than the fullest voicings of the chord do;
 * complex = a muted string among the played ones (not strummable). Each voicing keeps the fretboard's order. */
void chordClassify_exec(ChordClassify *c, ChordFretboard *fb)
{
	clearClasses(c);
	c->rows = fb->transform ? fb->toneNum : 1;
	int n = fb->count > 0 ? fb->count : 1;
	int minCoef = -1;
	for (int i = 0; i < fb->count; i++)
		if (minCoef < 0 || fb->coefArr[i] < minCoef) minCoef = fb->coefArr[i];
	for (int g = 0; g < CLASSES; g++) {
		c->index[g] = malloc(sizeof(int) * c->rows * n);
		c->len[g] = calloc(c->rows, sizeof(int));
		c->indexArr[g] = malloc(sizeof(int *) * c->rows);
		for (int r = 0; r < c->rows; r++) c->indexArr[g][r] = c->index[g] + r * n;
	}
	for (int i = 0; i < fb->count; i++) {
		int finger[MAX_STRINGS], used = fingersFor(fb->chordArr[i], finger, fb->stringNum), barre = 0;
		for (int s = 0; s < fb->stringNum; s++)
			for (int t = s + 1; t < fb->stringNum; t++)
				if (finger[s] > 0 && finger[s] == finger[t]) barre = 1;
		int g;
		if (!chord_isStroke(fb->chordArr[i], fb->stringNum)) g = COMPLEX;
		else if (fb->coefArr[i] > minCoef) g = HIGH;
		else if (barre || used >= FINGERS) g = MIDDLE;
		else g = SIMPLE;
		int r = fb->transformArr[i] < c->rows ? fb->transformArr[i] : c->rows - 1;
		c->indexArr[g][r][c->len[g][r]++] = i;
	}
}

int chordClassify_getClassifyData(ChordClassify *c, int ***simpleIndexArrArr, int **simpleLenArr, int ***middleIndexArrArr,
	int **middleLenArr, int ***highIndexArrArr, int **highLenArr, int ***complexIndexArrArr, int **complexLenArr)
{
	*simpleIndexArrArr = c->indexArr[SIMPLE];
	*simpleLenArr = c->len[SIMPLE];
	*middleIndexArrArr = c->indexArr[MIDDLE];
	*middleLenArr = c->len[MIDDLE];
	*highIndexArrArr = c->indexArr[HIGH];
	*highLenArr = c->len[HIGH];
	*complexIndexArrArr = c->indexArr[COMPLEX];
	*complexLenArr = c->len[COMPLEX];
	return c->rows;
}

void chordClassify_debug(ChordClassify *c)
{
	static const char *names[CLASSES] = { "simple", "middle", "high", "complex" };
	printf("chordClassify: %d rows", c->rows);
	for (int g = 0; g < CLASSES; g++) {
		int total = 0;
		for (int r = 0; r < c->rows; r++) total += c->len[g][r];
		printf(" %s %d", names[g], total);
	}
	putchar('\n');
	fflush(stdout);
}

void chordClassify_free(ChordClassify *c)
{
	if (!c) return;
	clearClasses(c);
	free(c);
}
