/* Stand-in for bgtandroid's MIDI player and toolbox. The speaker is a device: nothing sounds; the player keeps the
 * score's tracks (and the metronome, the track after the last) on or off, the speed, the position that advances with
 * the clock while playing, and the beats played; the toolbox keeps its program and the last notes it was given. */
#include <string.h>
#include <time.h>
#include "ralvebex.h"

#define MAX_TRACKS 32

static struct {
    MusicScoreRender *ms;
    float totalTime, speed, startPos, pos;
    int playing, trackCount, beatsPlayed;
    u8 trackOn[MAX_TRACKS + 1];
    double startClock;
    char soundFont[512];
} player;

static struct {
    int program, created, plays, length, channel, durationTick, playType;
    int notes[16], velocities[16];
} toolbox;

static double now(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return ts.tv_sec + ts.tv_nsec / 1e9;
}

/* beats of the turned-on tracks that start before the position */
static int beats_before(float pos)
{
    int count = 0;
    for (int i = 0; player.ms && i < player.trackCount; i++) {
        const TrackRender *tr = &player.ms->trackRenderArr[i];
        if (!player.trackOn[i]) continue;
        for (int b = 0; b < tr->beatRenderLength && tr->beatRenderArr[b].beatOffsetTime < pos; b++) count += !tr->beatRenderArr[b].isEmpty;
    }
    return count;
}

static void advance(void)
{
    float pos;
    if (!player.playing) return;
    pos = player.startPos + (float)(now() - player.startClock) * player.speed;
    if (pos >= player.totalTime) { pos = player.totalTime; player.playing = 0; }
    player.beatsPlayed += beats_before(pos) - beats_before(player.pos);
    player.pos = pos;
}

void midiPlayer_createWithMSRender(MusicScoreRender *ms, const char *soundFont)
{
    memset(&player, 0, sizeof player);
    player.ms = ms;
    player.speed = 1;
    player.totalTime = ms ? ms->totalTime : 0;
    player.trackCount = ms ? (ms->trackNum < MAX_TRACKS ? ms->trackNum : MAX_TRACKS) : 0;
    memset(player.trackOn, 1, sizeof player.trackOn);
    if (soundFont) strncpy(player.soundFont, soundFont, sizeof player.soundFont - 1);
}

void midiPlayer_forget(MusicScoreRender *ms)
{
    if (player.ms == ms) { advance(); player.ms = NULL; player.playing = 0; }
}

void midiPlayer_startAtTime(float time)
{
    advance();
    player.pos = player.startPos = time < 0 ? 0 : time > player.totalTime ? player.totalTime : time;
    player.startClock = now();
    player.playing = player.ms != NULL && player.pos < player.totalTime;
}

void midiPlayer_stop(void)
{
    advance();
    player.playing = 0;
}

float midiPlayer_curTime(void)
{
    advance();
    return player.pos;
}

void midiPlayer_setSpeed(float speed)
{
    if (speed <= 0) return;
    advance();
    player.startPos = player.pos;
    player.startClock = now();
    player.speed = speed;
}

void midiPlayer_turnOnTrack(int trackIndex)
{
    advance();
    if (trackIndex >= 0 && trackIndex <= MAX_TRACKS) player.trackOn[trackIndex] = 1;
}

void midiPlayer_turnOffTrack(int trackIndex)
{
    advance();
    if (trackIndex >= 0 && trackIndex <= MAX_TRACKS) player.trackOn[trackIndex] = 0;
}

void midiPlayer_free(void)
{
    memset(&player, 0, sizeof player);
}

void midiToolbox_create(int program)
{
    memset(&toolbox, 0, sizeof toolbox);
    toolbox.program = program;
    toolbox.created = 1;
}

void midiToolbox_playArpeggio(const int *noteArr, const int *velocityArr, int length, int channel, int durationTick, int playType)
{
    toolbox.length = length < 16 ? (length > 0 ? length : 0) : 16;
    for (int i = 0; i < toolbox.length; i++) {
        toolbox.notes[i] = noteArr[i];
        toolbox.velocities[i] = velocityArr ? velocityArr[i] : 0;
    }
    toolbox.channel = channel;
    toolbox.durationTick = durationTick;
    toolbox.playType = playType;
    toolbox.plays++;
}
