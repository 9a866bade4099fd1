/*
 * Stand-in for the app's Android audio library native_audio (src/AndroidAudio/AndroidAudio.cs binds it); here only the
 * developer tuner scene TestAndroidTunerCallback reaches it. It records from the same microphone stand-in and finds the
 * pitch with the same engine as stubs/native/AudioProcess (its source is included). As on Android, the tuner callback
 * is called on the recording thread; the app's callback hands the result to the main thread itself.
 */
#include "../AudioProcess/audioprocess.c"

static void runNow(void) { audioProcess_runCallbacks(); }

void *createEngine(void) { audioProcess_setPost(runNow); return NULL; }
int createAudioRecorder(int samplingrate) { audioProcess_create((float)samplingrate, 0, 0); return 0; }
void *startRecording(void) { audioProcess_start(); return NULL; }
void *stopRecording(void) { audioProcess_pause(); return NULL; }
void registerTunerCallback(void *fn, int m) { (void)m; audioProcess_setCallback(fn, MODE_TUNE); }

/* 0: the tuner listens; -1: nothing */
void setAudioMode(int m)
{
    pthread_mutex_lock(&lock);
    mode = m == 0 ? MODE_TUNE : 0;
    tuneStarted = m == 0;
    pthread_mutex_unlock(&lock);
}
