/*
 * Stand-in for the app's native camera library VideoProcess (src/VideoProcess.cs and OnFrameAvailableCallback bind it).
 * The camera is a device: this library keeps the state that the callers drive (the preview texture that create makes,
 * preview running or stopped, front or back camera, the capture file and whether capture runs or is paused) and records
 * nothing; no file is written. When the preview starts or resumes it hands the preview texture to the update callback
 * and tells the frame-available callback that a frame is there, on the caller's thread, as the callers expect.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef void (*update_cb)(void *texPtr, int flag);
typedef void (*frame_cb)(void);

enum { CAPTURE_NONE, CAPTURE_RUNNING, CAPTURE_PAUSED };

static int lastTexture;         /* texture ids handed out so far */
static int texture;             /* the preview's texture, 0 when none */
static int mode, fps, running, front;
static int capture = CAPTURE_NONE;
static char capturePath[1024];
static update_cb updateCallback;
static frame_cb frameCallback;

static void frameReady(void)
{
	if (updateCallback) updateCallback((void *)(long)texture, 0);
	if (frameCallback) frameCallback();
}

/* a new preview of streamCount streams at fps frames a second; returns its texture id */
int videoProcess_create(int streamCount, int framesPerSecond)
{
	mode = streamCount;
	fps = framesPerSecond;
	running = 0;
	capture = CAPTURE_NONE;
	texture = ++lastTexture;
	return texture;
}

void videoProcess_start(void)
{
	if (!texture) return;
	running = 1;
	frameReady();
}

void videoProcess_stop(void) { running = 0; }

void videoProcess_resume(void)
{
	if (!texture || running) return;
	running = 1;
	frameReady();
}

/* frees the preview: capture ends and the texture is gone */
void videoProcess_clear(void)
{
	running = 0;
	capture = CAPTURE_NONE;
	texture = 0;
}

void videoProcess_changeCamera(int isFront) { front = isFront; }

/* path NULL: the library names the file itself */
void videoProcess_startCaptureWithPath(const char *path)
{
	if (!texture) return;
	if (path) snprintf(capturePath, sizeof capturePath, "%s", path);
	else snprintf(capturePath, sizeof capturePath, "capture%d.mp4", texture);
	capture = CAPTURE_RUNNING;
}

void videoProcess_pauseCapture(void) { if (capture == CAPTURE_RUNNING) capture = CAPTURE_PAUSED; }

void videoProcess_resumeCapture(void) { if (capture == CAPTURE_PAUSED) capture = CAPTURE_RUNNING; }

void videoProcess_endCapture(void) { capture = CAPTURE_NONE; }

void videoProcess_setUpdateCallback(void *fn) { updateCallback = (update_cb)fn; }

void videoProcess_setFrameAvailableCallback(void *fn) { frameCallback = (frame_cb)fn; }
