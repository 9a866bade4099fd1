/*
 * Exposes the native MIDI player as static extern calls into one library. The C# side keeps no
 * state of its own, so the player's lifetime and the meaning of times, speeds and track indices
 * are defined by the native code. Creation takes the native score pointer that RALVEBEXParse.parse
 * returns, not the managed score.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// 曲谱的 MIDI 播放（用解析后的曲谱和音色库合成），在原生库 bgtandroid 中完成
/// </summary>
public static class MidiPlayer
{
    /// <summary>
    /// Every DllImport below uses this constant, so all entry points must come from this one
    /// library.
    /// </summary>
    const string PluginName = "bgtandroid";

    // msRender 为 RALVEBEX 解析得到的原生曲谱，soundFont 为 .sf2 音色库路径
    [DllImport(PluginName, EntryPoint = "midiPlayer_createWithMSRender")]
    public static extern void createWithMSRender(IntPtr msRender, string soundFont);
    [DllImport(PluginName, EntryPoint = "midiPlayer_startAtTime")]
    public static extern void startAtTime(float time);
    [DllImport(PluginName, EntryPoint = "midiPlayer_stop")]
    public static extern void stop();
    [DllImport(PluginName, EntryPoint = "midiPlayer_curTime")]
    public static extern float curTime();
    [DllImport(PluginName, EntryPoint = "midiPlayer_setSpeed")]
    public static extern void setSpeed(float speed);
    [DllImport(PluginName, EntryPoint = "midiPlayer_turnOnTrack")]
    public static extern void turnOnTrack(int trackIndex);
    [DllImport(PluginName, EntryPoint = "midiPlayer_turnOffTrack")]
    public static extern void turnOffTrack(int trackIndex);
    [DllImport(PluginName, EntryPoint = "midiPlayer_free")]
    public static extern void free();
}
