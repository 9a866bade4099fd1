// Stand-in for AVPro Video's MediaPlayer: plays nothing, but opens (a URL's file is fetched), raises the player events and keeps the
// playback clock frame by frame over the file's duration.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;

namespace RenderHeads.Media.AVProVideo
{
    public enum ErrorCode { None = 0, LoadFailed = 100 }

    public class MediaPlayerEvent : UnityEvent<MediaPlayer, MediaPlayerEvent.EventType, ErrorCode>
    {
        public enum EventType { MetaDataReady, ReadyToPlay, Started, FirstFrameReady, FinishedPlaying, Closing, Error, Unstalled }
    }

    public interface IMediaControl
    {
        void Play();
        void Pause();
        void Stop();
        bool IsPlaying();
        void Seek(float timeMs);
        void SeekFast(float timeMs);
        float GetCurrentTimeMs();
        void SetPlaybackRate(float rate);
        void SetVolume(float volume);
        void MuteAudio(bool mute);
    }

    public interface IMediaInfo
    {
        float GetDurationMs();
    }

    public class MediaPlayer : MonoBehaviour
    {
        /// <summary>
        /// Only AbsolutePathOrURL exists here, while AVPro Video also resolves paths relative to
        /// folders such as StreamingAssets.
        /// </summary>
        public enum FileLocation { AbsolutePathOrURL }

        /// <summary>
        /// AVPro Video reports the decoder's own duration. This stub reads it from the MP4 header,
        /// uses this value when that fails, and reports 0 for a missing file or failed download.
        /// </summary>
        const float DefaultDurationMs = 60000f; // when the length cannot be read from the file

        public string m_VideoPath;
        public bool m_AutoOpen = true;
        public bool m_AutoStart = true;

        MediaPlayerEvent events;
        [NonSerialized] Playback playback;
        bool debugGui;

        public MediaPlayerEvent Events => events ?? (events = new MediaPlayerEvent());
        public IMediaControl Control => Clock;
        public IMediaInfo Info => Clock;
        Playback Clock => playback ?? (playback = new Playback(this));

        public bool OpenVideoFromFile(FileLocation location, string path, bool autoPlay = true)
        {
            m_VideoPath = path;
            Clock.Open(path, autoPlay);
            return true;
        }

        public void CloseVideo()
        {
            if (Clock.opened) Fire(MediaPlayerEvent.EventType.Closing, ErrorCode.None);
            Clock.Close();
        }

        public void Play() => Clock.Play();
        public void Pause() => Clock.Pause();
        public void Stop() => Clock.Pause();
        public void SetDebugGuiEnabled(bool enabled) => debugGui = enabled;

        // a video set in the inspector opens when the player starts, unless the code opened one first
        void Start()
        {
            if (m_AutoOpen && !Clock.opened && !string.IsNullOrEmpty(m_VideoPath)) Clock.Open(m_VideoPath, m_AutoStart);
        }

        void Update() => Clock.Tick(Time.deltaTime);

        internal void Fire(MediaPlayerEvent.EventType type, ErrorCode code) => Events.Invoke(this, type, code);

        // The media clock: opening stages over the next frames, then the position advancing while playing.
        sealed class Playback : IMediaControl, IMediaInfo
        {
            readonly MediaPlayer player;
            internal bool opened;
            bool failed, loading, ready, wantPlay, started, finished, muted;
            int stage, opening;
            float durationMs, positionMs, rate = 1f, volume = 1f;

            internal Playback(MediaPlayer player) { this.player = player; }

            internal void Open(string path, bool autoPlay)
            {
                Close();
                opened = true;
                wantPlay = autoPlay;
                string local = LocalPath(path);
                if (local != null)
                {
                    failed = !File.Exists(local);
                    durationMs = failed ? 0f : Mp4.DurationMs(local) ?? DefaultDurationMs;
                    return;
                }
                // a URL: the file it names is fetched (through GUITAR_SERVER); one that does not answer is an error
                loading = true;
                int current = ++opening;
                Task.Run(async () =>
                {
                    byte[] data = null;
                    try
                    {
                        FetchResult r = await WebFetch.Send(new HttpRequestMessage(HttpMethod.Get, path), null, WebFetch.DefaultConnectTimeout, CancellationToken.None, null);
                        if (r.Status >= 200 && r.Status <= 299) data = r.Data;
                    }
                    catch (Exception) { }
                    EngineLoop.Post(() =>
                    {
                        if (current != opening || !opened) return;
                        loading = false;
                        failed = data == null;
                        durationMs = failed ? 0f : Mp4.DurationMs(new MemoryStream(data)) ?? DefaultDurationMs;
                    });
                });
            }

            internal void Close()
            {
                opened = failed = loading = ready = wantPlay = started = finished = false;
                stage = 0;
                durationMs = positionMs = 0f;
            }

            internal void Tick(float dt)
            {
                if (!opened) return;
                if (!ready)
                {
                    if (loading) return;
                    if (failed)
                    {
                        if (stage++ == 0) return; // the failure reaches the events a frame after the open, as the opening thread reports it
                        opened = false;
                        player.Fire(MediaPlayerEvent.EventType.Error, ErrorCode.LoadFailed);
                        return;
                    }
                    // Events come on fixed frames here: MetaDataReady on the first update after
                    // opening, then ReadyToPlay, Started (when play was requested) and
                    // FirstFrameReady together on the next. AVPro Video raises each one when its
                    // decoder reaches that stage.
                    if (stage++ == 0) { player.Fire(MediaPlayerEvent.EventType.MetaDataReady, ErrorCode.None); return; }
                    ready = true;
                    player.Fire(MediaPlayerEvent.EventType.ReadyToPlay, ErrorCode.None);
                    if (!started && IsPlaying()) { started = true; player.Fire(MediaPlayerEvent.EventType.Started, ErrorCode.None); }
                    player.Fire(MediaPlayerEvent.EventType.FirstFrameReady, ErrorCode.None);
                    return;
                }
                if (!IsPlaying()) return;
                if (!started) { started = true; player.Fire(MediaPlayerEvent.EventType.Started, ErrorCode.None); }
                // The position advances by frame time times rate, not from a decoder as in AVPro
                // Video.
                positionMs += dt * 1000f * rate;
                if (positionMs < durationMs) return;
                positionMs = durationMs;
                finished = true;
                player.Fire(MediaPlayerEvent.EventType.FinishedPlaying, ErrorCode.None);
            }

            public void Play()
            {
                if (finished) { finished = false; positionMs = 0f; }
                wantPlay = true;
            }

            public void Pause() => wantPlay = false;
            public void Stop() => wantPlay = false;
            public bool IsPlaying() => ready && wantPlay && !finished;
            public void Seek(float timeMs) { positionMs = Math.Clamp(timeMs, 0f, durationMs); finished = false; }
            public void SeekFast(float timeMs) => Seek(timeMs);
            public float GetCurrentTimeMs() => positionMs;
            public void SetPlaybackRate(float value) => rate = value;
            /// <summary>
            /// Volume and mute are only stored and no sound is produced, unlike AVPro Video, which
            /// applies them to its audio output.
            /// </summary>
            public void SetVolume(float value) => volume = value;
            public void MuteAudio(bool mute) => muted = mute;
            public float GetDurationMs() => durationMs;

            // The file path for a local file, null for a network URL.
            static string LocalPath(string path)
            {
                if (string.IsNullOrEmpty(path)) return "";
                if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) return path.Substring(7);
                return path.Contains("://") ? null : path;
            }
        }
    }

    // Reads a video's length from an MP4/MOV file: the moov/mvhd box's timescale and duration.
    internal static class Mp4
    {
        internal static float? DurationMs(string path)
        {
            try { return DurationMs(File.OpenRead(path)); }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        internal static float? DurationMs(Stream s)
        {
            try
            {
                using var r = new BinaryReader(s);
                long moov = FindBox(r, 0, s.Length, "moov");
                if (moov < 0) return null;
                long mvhd = FindBox(r, moov + 8, BoxEnd(r, moov), "mvhd");
                if (mvhd < 0) return null;
                s.Position = mvhd + 8;
                int version = r.ReadByte();
                s.Position += 3 + (version == 1 ? 16 : 8);
                uint timescale = ReadU32(r);
                ulong duration = version == 1 ? ((ulong)ReadU32(r) << 32) | ReadU32(r) : ReadU32(r);
                return timescale == 0 ? (float?)null : (float)(duration * 1000.0 / timescale);
            }
            catch (IOException) { return null; }
        }

        static long FindBox(BinaryReader r, long from, long to, string type)
        {
            for (long pos = from; pos + 8 <= to;)
            {
                r.BaseStream.Position = pos + 4;
                string t = System.Text.Encoding.ASCII.GetString(r.ReadBytes(4));
                if (t == type) return pos;
                long end = BoxEnd(r, pos);
                if (end <= pos) return -1;
                pos = end;
            }
            return -1;
        }

        // Where the box starting at pos ends (size 1: 64-bit size follows; size 0: to the end of the file).
        static long BoxEnd(BinaryReader r, long pos)
        {
            r.BaseStream.Position = pos;
            long size = ReadU32(r);
            if (size == 1) { r.BaseStream.Position = pos + 8; size = (long)(((ulong)ReadU32(r) << 32) | ReadU32(r)); }
            else if (size == 0) size = r.BaseStream.Length - pos;
            return pos + size;
        }

        static uint ReadU32(BinaryReader r)
        {
            byte[] b = r.ReadBytes(4);
            if (b.Length < 4) throw new EndOfStreamException();
            return (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }
    }
}
