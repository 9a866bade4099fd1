/* AudioProcess_x86: the desktop name of the same audio engine (stubs/native/AudioProcess), where the time stamp
   is also exported under its plain name. */
#include "../AudioProcess/audioprocess.c"

uint64_t getTimeStamp(void) { return audioProcess_getTimeStamp(); }
