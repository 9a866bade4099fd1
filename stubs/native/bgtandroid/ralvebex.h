/* Stand-in for the app's native library bgtandroid: the score layout that RALVEBEXParse_Internal.cs declares,
 * field for field in the same order and types (C# byte = unsigned char, sbyte = signed char, IntPtr = pointer,
 * char = one marshalled byte), so that Marshal.PtrToStructure reads it as it is. */
#ifndef RALVEBEX_H
#define RALVEBEX_H

typedef unsigned char u8;
typedef signed char s8;

typedef struct { float x, y; } Point;
typedef struct { float width, height; } Size;

typedef struct {
    int baseTempo; float baseWidth, viewHeight, viewWidth, top, bottom, detMargin;
    Size fingerSize, fingerMarginSize, backgroundSize;
    void *strSizeArr, *validStrHeightArr, *rawStrSizeArr, *rawValidStrHeightArr; int rawStrCount;
    void *strCountArr, *indexArrArr, *strSizeArrArr, *validStrHeightArrArr; int strCount;
    Size borderSplitSize, alterSplitSize; float spaceHeight, baseNoteWidth;
} RenderInfor;

typedef struct { char type; } BendRender;

typedef struct {
    u8 fret, dynamic, index; void *fingerArr;
    u8 isTied, isLeftHandTapping, isHammerOnOrPullOff, isPalmMute, isDead, isStaccato, isAccented, isHeavyAccented, isTremoloPicking;
    void *graceRender; BendRender *bendRender; u8 slide;
    Point leftPoint, midPoint, rightPoint;
    int slideStatus, hammerOnOrPullOffStatus, xStatus;
    u8 numbered, isAsc, isDesc, isReset, isHeavyAsc, isHeavyDesc; s8 octave; u8 harmonic;
    u8 numbered1, isAsc1, isDesc1, isReset1, isHeavyAsc1, isHeavyDesc1; s8 octave1, positionIndex, direction;
} NoteRender;

typedef struct {
    u8 isEmpty; int numerator, denominator, measureInforIndex, measureRenderIndex, beatInMeasureIndex, beatRenderIndex;
    u8 upStroke, downStroke, upArpeggio, downArpeggio;
    NoteRender *noteRenderArr; int length;
    char *chordName; u8 baseFret; s8 *fretArr, *fingerArr; char *markName, *rawName; float chordWidth;
    char *lyrics; float beatTime, beatOffsetTime; Point point;
    float beatWidth, beatOffsetWidth, beatOffsetMeasureWidth, leftX, midX, rightX, midScaleX, marginScaleX;
    int *soundArr; void *pitchArr, *dynamicArr;
    int status, blockStatus, chordStatus, zIndex;
    u8 numbered, isAsc, isDesc; s8 octave; u8 _isHPS, _isTie, _isDead, isDotted, isDoubleDotted, duration, nTuplet;
    void *noteRenderLinearArr; u8 linearType; s8 direction, maxPositionIndex, minPositionIndex;
    float startY, endY; int groupNum; char *text;
} BeatRender;

typedef struct { int *tupletArr, *indexArr, *countArr; int length; } TupletInfor;
typedef struct { int numerator, denominator; } DurationInfor;

typedef struct {
    int *groupArr; int groupLength; TupletInfor *tupletInfor; DurationInfor *durationInforArr; void *drawInforArr;
    int length; void *blockArr; int blockLength, _refNum;
} ParseInfor;

typedef struct {
    int measureInforIndex, measureRenderIndex, numerator, denominator, tempo; Point point; float scaleX, scaleY;
    void *alterSplitPointArr, *borderSplitPointArr; s8 key; u8 triplet; int length, beatOffsetLength;
    float measureWidth, measureOffsetWidth; ParseInfor *parseInfor;
} MeasureRender;

typedef struct {
    char *markName; u8 baseFret; s8 *fretArr, *fingerArr; int chordRenderIndex, beatRenderIndex;
    float chordOffsetWidth, chordWidth;
} ChordRender;

typedef struct { char *data; int lyricsRenderIndex, beatRenderIndex; float lyricsOffsetWidth, lyricsWidth; } LyricsRender;

typedef struct {
    BeatRender *beatRenderArr; int beatRenderLength;
    float *beatWidthArr, *beatWidthOffsetArr, *beatTimeArr, *beatTimeOffsetArr;
    ChordRender *chordRenderArr; int chordRenderLength; float *chordWidthArr, *chordWidthOffsetArr; int hasChord;
    LyricsRender *lyricsRenderArr; int lyricsRenderLength; float *lyricsWidthArr, *lyricsWidthOffsetArr;
    int majorTempo, minUnitDuration;
    MeasureRender *measureRenderArr; int measureRenderLength; float totalWidth; float *measureWidthArr, *measureWidthOffsetArr;
    float *strYArr, *yArr; char *name; int instrument; u8 volume; int stringNum, port, channel, channelE; u8 capo;
    u8 *tuneArr; int _adKey, flag1, flag2; void *data1, *data2;
} TrackRender;

typedef struct {
    int *indexArr; int indexLength; TrackRender *trackRenderArr; int trackNum;
    MeasureRender *measureRenderArr; int measureRenderLength; float totalTime; int lyricsTrackIndex;
    void *render, *renderStave; float *strYArr, *yArr; float borderSplitScaleY, alterSplitScaleY, totalWidth;
    float *measureWidthArr, *measureWidthOffsetArr; int strCount; RenderInfor *_renderInfor; float speed;
    char *version, *title, *subtitle, *interpret, *album, *author, *copyright, *tablatureAuthor, *tablatureInfor;
    int tempo; s8 key; char *lyrics;
} MusicScoreRender;

/* ralvebex.c: the score that the MIDI player plays is forgotten by it when freed */
void midiPlayer_forget(MusicScoreRender *ms);

#endif
