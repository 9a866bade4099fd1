/*
 * Wraps the native MIDI player: create sets the instrument program, and midiToolbox_playArpeggio
 * copies the note and velocity arrays into unmanaged buffers, passes them to the native call and
 * frees both buffers afterwards, even if the call throws.
 */
using System;
using System.Runtime.InteropServices;

namespace MIDIToolbox
{
    /// <summary>
    /// 直接弹奏 MIDI 音符（和弦试听），合成在原生库 bgtandroid 中完成
    /// </summary>
    public class MidiToolbox
    {
        const string PluginName = "bgtandroid";

        // program 为 GM 音色号（24 尼龙弦吉他，25 钢弦吉他）
        [DllImport(PluginName, EntryPoint = "midiToolbox_create")]
        public static extern void create(int program);

        [DllImport(PluginName, EntryPoint = "midiToolbox_playArpeggio")]
        private static extern void playArpeggio(IntPtr noteArr, IntPtr velocityArr, int length, int channel, int durationTick, int playType);

        public static void midiToolbox_playArpeggio(int[] noteArr, int[] velocityArr, int channel, int durationTick, int playType)
        {
            IntPtr notePtr = PtrConvert.PtrConvert.unConvertArr(noteArr, false);
            IntPtr velocityPtr = PtrConvert.PtrConvert.unConvertArr(velocityArr, false);
            try
            {
                // The length comes from noteArr alone, so velocityArr must be at least as long as
                // noteArr.
                playArpeggio(notePtr, velocityPtr, noteArr.Length, channel, durationTick, playType);
            }
            finally
            {
                Marshal.FreeHGlobal(notePtr);
                Marshal.FreeHGlobal(velocityPtr);
            }
        }
    }
}
