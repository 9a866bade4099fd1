/*
 * Turns a .ralvebex score into managed render data. parse hands the file name, head measure count
 * and render settings to the native parser, then copies every native structure into managed arrays
 * and strings, so the managed score stays usable after the native one is freed. Native pointers
 * are owned here: each successful parse records its score pointer and its render-settings block in
 * a static map, and ralvebex_free releases both. Slicing and vertical layout work only on the
 * managed copy, rebuilding indices, widths and times. They also update the static headTime and
 * slicedOffsetTime that callers read afterwards.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using Native = RALVEBEXParse.RALVEBEXParse_Internal;

namespace RALVEBEXParse
{
    // .ralvebex 曲谱：用原生库 bgtandroid 解析，把原生结构转成托管结构；截取片段、竖排分行
    public class RALVEBEXParse
    {
        // 最近一次 parse 得到的原生曲谱
        private static IntPtr msRenderPtr = IntPtr.Zero;
        // 还没释放的原生曲谱 -> 传给它的 RenderInfor（原生曲谱持有该指针，释放曲谱时一并释放）
        private static Dictionary<IntPtr, IntPtr> liveRenders = new Dictionary<IntPtr, IntPtr>();

        // 竖排时一行歌词、一行和弦图占的高度
        private const float LyricsLineHeight = 40;
        private const float ChordLineHeight = 100;

        // 最近一次 parse / slice 结果的头部（预备）小节时长，秒
        public static float headTime;
        // 最近一次 slice 的片段在原曲谱（含头部小节）中的开始时间，秒；parse 后为 0
        public static float slicedOffsetTime;

        // headNum：在曲谱前加的头部小节数
        public static MusicScoreRender parse(string fileName, int headNum, RenderInfor renderInfor, int type, int uniformFlag)
        {
            // Each argument goes to native code in unmanaged memory: the name as a UTF-8 copy, the
            // head count as one int passed by pointer, and the render settings as a marshaled
            // Native.RenderInfor.
            IntPtr namePtr = Marshal.StringToCoTaskMemUTF8(fileName);
            IntPtr headPtr = Marshal.AllocHGlobal(sizeof(int));
            Marshal.WriteInt32(headPtr, headNum);
            IntPtr inforPtr = Marshal.AllocHGlobal(Marshal.SizeOf<Native.RenderInfor>());
            Marshal.StructureToPtr(toNative(renderInfor), inforPtr, false);
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Native.ralvebex_parse(namePtr, headPtr, inforPtr, type, uniformFlag);
            }
            finally
            {
                // The name and head count are freed whatever happens. The settings block is freed
                // only when no score came back; on success it is kept in liveRenders under the
                // score pointer and released together with it.
                Marshal.FreeCoTaskMem(namePtr);
                Marshal.FreeHGlobal(headPtr);
                if (ptr == IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(inforPtr);
                }
                else
                {
                    liveRenders[ptr] = inforPtr;
                }
            }
            // The statics are reset before the result is checked, so a failed parse leaves
            // msRenderPtr at zero and both times at 0. Any earlier score pointer is replaced here
            // without being freed, and it can still be released by passing it to ralvebex_free.
            msRenderPtr = ptr;
            slicedOffsetTime = 0;
            headTime = 0;
            if (ptr == IntPtr.Zero)
            {
                Debug.LogError("ralvebex_parse failed: " + fileName);
                // On failure the caller gets a default score whose track array is null;
                // getHeadMeasureTime and sliceMusicScoreRender both treat that as empty.
                return new MusicScoreRender();
            }
            // Everything is copied out of native memory at this point, so the returned score does
            // not depend on the native one staying alive.
            MusicScoreRender ms = convertMusicScore(Marshal.PtrToStructure<Native.MusicScoreRender>(ptr));
            // Example: with headNum 2, if measure 2 of track 0 starts on a beat at 4.0 s, headTime
            // becomes 4.0.
            headTime = getHeadMeasureTime(ms, headNum);
            return ms;
        }

        public static IntPtr currentMSRenderPtr()
        {
            return msRenderPtr;
        }

        public static void ralvebex_free()
        {
            ralvebex_free(msRenderPtr);
        }

        public static void ralvebex_free(IntPtr ptr)
        {
            IntPtr inforPtr;
            // Only pointers registered by parse are freed, and each only once; zero, unknown or
            // already freed pointers return here, so a repeated call does nothing.
            if (!liveRenders.TryGetValue(ptr, out inforPtr))
            {
                return;
            }
            Native.ralvebex_free(ptr);
            Marshal.FreeHGlobal(inforPtr);
            liveRenders.Remove(ptr);
            // Clearing the current pointer keeps currentMSRenderPtr from handing out freed memory.
            if (ptr == msRenderPtr)
            {
                msRenderPtr = IntPtr.Zero;
            }
        }

        // 前 headNum 个小节的时长
        public static float getHeadMeasureTime(MusicScoreRender ms, int headNum)
        {
            // Head time is measured on the first track only. No tracks or a non-positive headNum
            // give 0, and a headNum past the last measure gives the end of the score.
            if (ms.trackRenderArr == null || ms.trackRenderArr.Length == 0 || headNum <= 0)
            {
                return 0;
            }
            return measureStartTime(ms.trackRenderArr[0], headNum);
        }

        // 调号（升号为正、降号为负的个数）-> 简谱调名，如 1=G、1=bE
        public static string GetKeyName(sbyte key)
        {
            string[] sharpKeys = { "C", "G", "D", "A", "E", "B", "#F", "#C" };
            string[] flatKeys = { "C", "F", "bB", "bE", "bA", "bD", "bG", "bC" };
            // Counts beyond seven are clamped to seven. Examples: 2 gives 1=D, -3 gives 1=bE, 0
            // gives 1=C, and -9 is clamped to give 1=bC.
            int count = Math.Min(Math.Abs((int)key), 7);
            return "1=" + (key >= 0 ? sharpKeys[count] : flatKeys[count]);
        }

        // 截取片段：保留前 headNum 个头部小节，接上第 startIndex..endIndex 小节（含两端，下标含头部小节）
        public static MusicScoreRender sliceMusicScoreRender(MusicScoreRender ms, int headNum, int startIndex, int endIndex)
        {
            // A score without tracks, such as the result of a failed parse, is returned unchanged
            // and the static times are not touched.
            if (ms.trackRenderArr == null)
            {
                return ms;
            }
            // Every track is sliced with the same measure range; the copy gets a new track array,
            // so ms keeps its own.
            MusicScoreRender sliced = ms;
            sliced.trackRenderArr = new TrackRender[ms.trackRenderArr.Length];
            for (int i = 0; i < ms.trackRenderArr.Length; i++)
            {
                sliced.trackRenderArr[i] = sliceTrack(ms.trackRenderArr[i], headNum, startIndex, endIndex);
            }
            if (sliced.trackRenderArr.Length > 0)
            {
                // The score-level measure count and total time come from the first sliced track,
                // while slicedOffsetTime is read from the unsliced first track at the clamped
                // start. Example: headNum 1, startIndex 3 and endIndex 4 of ten measures keep
                // measures 0, 3 and 4 as 0, 1 and 2, and slicedOffsetTime becomes measure 3's
                // original start time.
                TrackRender track = ms.trackRenderArr[0];
                TrackRender first = sliced.trackRenderArr[0];
                sliced.measureRenderLength = first.measureRenderLength;
                sliced.totalTime = measureStartTime(first, first.measureRenderLength);
                slicedOffsetTime = measureStartTime(track, Math.Max(startIndex, headNum));
            }
            // Recomputed from the sliced first track; because kept measures were shifted to start
            // where the head ends, this gives the head's end time.
            headTime = getHeadMeasureTime(sliced, headNum);
            return sliced;
        }

        // 竖排：把 trackIndex 音轨的小节按 baseWidth 分行，宽度偏移改为相对行首；stretch 时除末行外拉伸到整行宽
        public static MusicScoreRender layoutMusicScoreRenderToVertical(MusicScoreRender ms, RenderInfor renderInfor, out LineRender[] lineRenderArr, bool stretch, int trackIndex)
        {
            TrackRender t = ms.trackRenderArr[trackIndex];
            // The arrays written below are replaced with copies first (measures through copy()),
            // so the rescaling writes into the copies rather than the arrays of ms.
            t.measureRenderArr = Array.ConvertAll(t.measureRenderArr, m => m.copy());
            t.beatRenderArr = (BeatRender[])t.beatRenderArr.Clone();
            t.chordRenderArr = (ChordRender[])t.chordRenderArr?.Clone();
            t.lyricsRenderArr = (LyricsRender[])t.lyricsRenderArr?.Clone();
            t.lyricsWidthArr = (float[])t.lyricsWidthArr?.Clone();
            t.lyricsWidthOffsetArr = (float[])t.lyricsWidthOffsetArr?.Clone();

            List<LineRender> lines = new List<LineRender>();
            int count = t.measureRenderArr.Length;
            int chordCount = t.chordRenderArr == null ? 0 : t.chordRenderArr.Length;
            int lyricsCount = t.lyricsRenderArr == null ? 0 : t.lyricsRenderArr.Length;
            int chordIndex = 0;
            int lyricsIndex = 0;
            float offsetY = 0;
            int m = 0;
            // Lines are filled greedily. A line always takes its first measure, even one wider
            // than baseWidth, then adds measures while the running width stays within baseWidth.
            // Example: baseWidth 1000 and widths 300, 400, 350 and 200 give lines [0, 1] at 700
            // and [2, 3] at 550.
            while (m < count)
            {
                int firstMeasure = m;
                float width = t.measureRenderArr[m].measureWidth;
                m++;
                while (m < count && width + t.measureRenderArr[m].measureWidth <= renderInfor.baseWidth)
                {
                    width += t.measureRenderArr[m].measureWidth;
                    m++;
                }
                // Stretching skips the last line (m == count) and lines that already fill or
                // exceed the width. In the example, the first line is scaled by 1000 / 700 ≈ 1.43
                // and the last keeps 1.
                float scale = (stretch && m < count && width > 0 && width < renderInfor.baseWidth) ? renderInfor.baseWidth / width : 1;
                float lineStart = t.measureRenderArr[firstMeasure].measureOffsetWidth;

                LineRender line = new LineRender();
                line.measureStartIndex = firstMeasure;
                line.measureEndIndex = m - 1;
                line.beatStartIndex = t.measureRenderArr[firstMeasure].beatOffsetLength;
                // Starting one below the start marks an empty beat range until a measure sets the
                // real end, which is the last beat of the line's last measure.
                line.beatEndIndex = line.beatStartIndex - 1;
                for (int i = firstMeasure; i < m; i++)
                {
                    MeasureRender measure = t.measureRenderArr[i];
                    measure.measureOffsetWidth = (measure.measureOffsetWidth - lineStart) * scale;
                    measure.measureWidth *= scale;
                    line.beatEndIndex = measure.beatOffsetLength + measure.length - 1;
                }
                for (int i = line.beatStartIndex; i <= line.beatEndIndex; i++)
                {
                    // Beat offsets become relative to the line's first measure and are then
                    // scaled; beatOffsetMeasureWidth is already measured from its own measure, so
                    // it is only scaled.
                    t.beatRenderArr[i].beatOffsetWidth = (t.beatRenderArr[i].beatOffsetWidth - lineStart) * scale;
                    t.beatRenderArr[i].beatWidth *= scale;
                    t.beatRenderArr[i].beatOffsetMeasureWidth *= scale;
                }

                line.chordStartIndex = chordIndex;
                // Chords and lyrics are taken in array order while their beat falls on or before
                // the line's last beat, so both arrays must be sorted by beat. The running index
                // carries over to the next line, and a line with none gets an end index one below
                // its start.
                while (chordIndex < chordCount && t.chordRenderArr[chordIndex].beatRenderIndex <= line.beatEndIndex)
                {
                    t.chordRenderArr[chordIndex].chordOffsetWidth = (t.chordRenderArr[chordIndex].chordOffsetWidth - lineStart) * scale;
                    t.chordRenderArr[chordIndex].chordWidth *= scale;
                    chordIndex++;
                }
                line.chordEndIndex = chordIndex - 1;

                line.lyricsStartIndex = lyricsIndex;
                while (lyricsIndex < lyricsCount && t.lyricsRenderArr[lyricsIndex].beatRenderIndex <= line.beatEndIndex)
                {
                    t.lyricsRenderArr[lyricsIndex].lyricsOffsetWidth = (t.lyricsRenderArr[lyricsIndex].lyricsOffsetWidth - lineStart) * scale;
                    if (t.lyricsWidthArr != null)
                    {
                        t.lyricsWidthArr[lyricsIndex] *= scale;
                    }
                    if (t.lyricsWidthOffsetArr != null)
                    {
                        // The offset array copies the relocated lyric offset rather than being
                        // scaled separately.
                        t.lyricsWidthOffsetArr[lyricsIndex] = t.lyricsRenderArr[lyricsIndex].lyricsOffsetWidth;
                    }
                    lyricsIndex++;
                }
                line.lyricsEndIndex = lyricsIndex - 1;

                line.stringNum = t.stringNum;
                line.lineWidth = width * scale;
                line.topHeight = renderInfor.top;
                line.bottomHeight = renderInfor.bottom;
                // Chord room is added only when the track has chords and this line owns at least
                // one; lyrics room is added only when the score has a lyrics track and this line
                // owns lyrics.
                line.chordHeight = (t.hasChord != 0 && line.chordEndIndex >= line.chordStartIndex) ? ChordLineHeight : 0;
                line.lyricsHeight = (ms.lyricsTrackIndex != -1 && line.lyricsEndIndex >= line.lyricsStartIndex) ? LyricsLineHeight : 0;
                // Example: top 20, chord row 100, spaceHeight 15 for 6 strings, lyrics 40 and
                // bottom 20 give 270; offsetY stacks lines downward, so the next line starts at
                // 270.
                line.lineHeight = line.topHeight + line.chordHeight + renderInfor.spaceHeight * t.stringNum + line.lyricsHeight + line.bottomHeight;
                line.offsetY = offsetY;
                offsetY += line.lineHeight;
                lines.Add(line);
            }
            // The per-beat width and time arrays are rebuilt from the rescaled beats so they agree
            // with beatRenderArr.
            fillBeatArrs(ref t);

            lineRenderArr = lines.ToArray();
            // Only the laid-out track is replaced, in a cloned track array; the other tracks are
            // shared with ms.
            MusicScoreRender result = ms;
            result.trackRenderArr = (TrackRender[])ms.trackRenderArr.Clone();
            result.trackRenderArr[trackIndex] = t;
            return result;
        }

        // 第 measureIndex 小节的开始时间；超出时为曲末
        private static float measureStartTime(TrackRender t, int measureIndex)
        {
            // A measure starts at the offset time of its first beat. Any index at or past the
            // measure count gives the end of the last beat, and a track without beats gives 0.
            if (measureIndex < t.measureRenderLength)
            {
                return t.beatRenderArr[t.measureRenderArr[measureIndex].beatOffsetLength].beatOffsetTime;
            }
            if (t.beatRenderLength == 0)
            {
                return 0;
            }
            BeatRender last = t.beatRenderArr[t.beatRenderLength - 1];
            return last.beatOffsetTime + last.beatTime;
        }

        /// <summary>
        /// Builds one track for sliceMusicScoreRender. Head measures stay in place and the chosen
        /// measures move to follow them; indices, total width, per-beat arrays, chords and lyrics
        /// are then rebuilt.
        /// </summary>
        private static TrackRender sliceTrack(TrackRender t, int headNum, int startIndex, int endIndex)
        {
            int count = t.measureRenderLength;
            // headNum is clamped to the measure count, the start cannot fall inside the head, and
            // the end is capped at the last measure. If the range ends up empty, only the head is
            // kept and nothing is shifted.
            headNum = Math.Max(0, Math.Min(headNum, count));
            startIndex = Math.Max(startIndex, headNum);
            endIndex = Math.Min(endIndex, count - 1);
            // 片段接在头部小节之后
            float shiftWidth = 0;
            float shiftTime = 0;
            if (startIndex <= endIndex)
            {
                // The shifts move the start measure to where the head ends, using totalWidth when
                // the head covers every measure. Example: a head ending at width 200 and 2.0 s,
                // with the start measure at 1500 and 12.0 s, gives shifts of -1300 and -10.0.
                float headEndWidth = headNum < count ? t.measureRenderArr[headNum].measureOffsetWidth : t.totalWidth;
                shiftWidth = headEndWidth - t.measureRenderArr[startIndex].measureOffsetWidth;
                shiftTime = measureStartTime(t, headNum) - measureStartTime(t, startIndex);
            }

            List<MeasureRender> measures = new List<MeasureRender>();
            List<BeatRender> beats = new List<BeatRender>();
            // Maps each kept beat's old index to its new one, so chords and lyrics follow their
            // beats and drop out when their beat was cut.
            Dictionary<int, int> beatMap = new Dictionary<int, int>();
            for (int i = 0; i < count; i++)
            {
                if (i >= headNum && (i < startIndex || i > endIndex))
                {
                    continue;
                }
                float sw = i < headNum ? 0 : shiftWidth;
                float st = i < headNum ? 0 : shiftTime;
                MeasureRender measure = t.measureRenderArr[i].copy();
                measure.measureRenderIndex = measures.Count;
                measure.measureOffsetWidth += sw;
                int firstBeat = measure.beatOffsetLength;
                // Indices are renumbered in output order, while fields such as measureInforIndex
                // and beatInMeasureIndex keep their original values.
                measure.beatOffsetLength = beats.Count;
                for (int b = firstBeat; b < firstBeat + measure.length; b++)
                {
                    BeatRender beat = t.beatRenderArr[b];
                    beatMap[b] = beats.Count;
                    beat.beatRenderIndex = beats.Count;
                    beat.measureRenderIndex = measure.measureRenderIndex;
                    beat.beatOffsetWidth += sw;
                    beat.beatOffsetTime += st;
                    beats.Add(beat);
                }
                measures.Add(measure);
            }

            TrackRender sliced = t;
            sliced.measureRenderArr = measures.ToArray();
            sliced.measureRenderLength = measures.Count;
            sliced.beatRenderArr = beats.ToArray();
            sliced.beatRenderLength = beats.Count;
            // totalWidth is where the last kept measure ends, or 0 when no measure is kept.
            sliced.totalWidth = measures.Count == 0 ? 0 : measures[measures.Count - 1].measureOffsetWidth + measures[measures.Count - 1].measureWidth;
            fillBeatArrs(ref sliced);

            if (t.chordRenderArr != null)
            {
                List<ChordRender> chords = new List<ChordRender>();
                foreach (ChordRender c in t.chordRenderArr)
                {
                    int newBeat;
                    if (beatMap.TryGetValue(c.beatRenderIndex, out newBeat))
                    {
                        ChordRender chord = c;
                        // Each chord moves by the same distance as its beat. hasChord becomes 0
                        // when no chord survives, but it is left unchanged when the track had no
                        // chord array.
                        chord.chordOffsetWidth += sliced.beatRenderArr[newBeat].beatOffsetWidth - t.beatRenderArr[c.beatRenderIndex].beatOffsetWidth;
                        chord.beatRenderIndex = newBeat;
                        chord.chordRenderIndex = chords.Count;
                        chords.Add(chord);
                    }
                }
                sliced.chordRenderArr = chords.ToArray();
                sliced.hasChord = chords.Count > 0 ? t.hasChord : 0;
            }

            if (t.lyricsRenderArr != null)
            {
                List<LyricsRender> lyrics = new List<LyricsRender>();
                List<float> widths = new List<float>();
                List<float> offsets = new List<float>();
                for (int i = 0; i < t.lyricsRenderArr.Length; i++)
                {
                    LyricsRender l = t.lyricsRenderArr[i];
                    int newBeat;
                    if (beatMap.TryGetValue(l.beatRenderIndex, out newBeat))
                    {
                        l.lyricsOffsetWidth += sliced.beatRenderArr[newBeat].beatOffsetWidth - t.beatRenderArr[l.beatRenderIndex].beatOffsetWidth;
                        l.beatRenderIndex = newBeat;
                        l.lyricsRenderIndex = lyrics.Count;
                        lyrics.Add(l);
                        // Widths are carried over per kept lyric (0 when the track has no width
                        // array), and the offset array mirrors the shifted lyric offsets.
                        widths.Add(t.lyricsWidthArr == null ? 0 : t.lyricsWidthArr[i]);
                        offsets.Add(l.lyricsOffsetWidth);
                    }
                }
                sliced.lyricsRenderArr = lyrics.ToArray();
                sliced.lyricsRenderLength = lyrics.Count;
                sliced.lyricsWidthArr = widths.ToArray();
                sliced.lyricsWidthOffsetArr = offsets.ToArray();
            }
            return sliced;
        }

        // 音轨上按节拍排列的宽度、时间数组，与各节拍的字段一致
        private static void fillBeatArrs(ref TrackRender t)
        {
            // Rebuilt from the beat entries, so after any edit to the beats these four arrays
            // match them index for index.
            int n = t.beatRenderArr.Length;
            t.beatWidthArr = new float[n];
            t.beatWidthOffsetArr = new float[n];
            t.beatTimeArr = new float[n];
            t.beatTimeOffsetArr = new float[n];
            for (int i = 0; i < n; i++)
            {
                t.beatWidthArr[i] = t.beatRenderArr[i].beatWidth;
                t.beatWidthOffsetArr[i] = t.beatRenderArr[i].beatOffsetWidth;
                t.beatTimeArr[i] = t.beatRenderArr[i].beatTime;
                t.beatTimeOffsetArr[i] = t.beatRenderArr[i].beatOffsetTime;
            }
        }

        #region 原生结构 -> 托管结构

        /// <summary>
        /// Copies the eight settings fields into the native layout that parse marshals for the
        /// parser.
        /// </summary>
        private static Native.RenderInfor toNative(RenderInfor r)
        {
            Native.RenderInfor n = new Native.RenderInfor();
            n.baseWidth = r.baseWidth;
            n.viewHeight = r.viewHeight;
            n.viewWidth = r.viewWidth;
            n.top = r.top;
            n.bottom = r.bottom;
            n.detMargin = r.detMargin;
            n.spaceHeight = r.spaceHeight;
            n.baseNoteWidth = r.baseNoteWidth;
            return n;
        }

        private static MusicScoreRender convertMusicScore(Native.MusicScoreRender n)
        {
            MusicScoreRender ms = new MusicScoreRender();
            // Each native array becomes a managed one only when its pointer is non-zero; a zero
            // pointer leaves the field null.
            ms.trackRenderArr = convertArr<Native.TrackRender, TrackRender>(n.trackRenderArr, n.trackNum, convertTrack);
            ms.trackNum = n.trackNum;
            ms.measureRenderLength = n.measureRenderLength;
            ms.totalTime = n.totalTime;
            ms.lyricsTrackIndex = n.lyricsTrackIndex;
            ms.title = Marshal.PtrToStringUTF8(n.title);
            ms.tempo = n.tempo;
            ms.lyrics = Marshal.PtrToStringUTF8(n.lyrics);
            return ms;
        }

        private static TrackRender convertTrack(Native.TrackRender n)
        {
            // The string count sets the size of every per-string array of the track, its beats and
            // its chords, so it is read before those are converted.
            int stringNum = n.stringNum;
            TrackRender t = new TrackRender();
            t.beatRenderArr = convertArr<Native.BeatRender, BeatRender>(n.beatRenderArr, n.beatRenderLength, b => convertBeat(b, stringNum));
            t.beatRenderLength = n.beatRenderLength;
            t.beatWidthArr = valueArr<float>(n.beatWidthArr, n.beatRenderLength);
            t.beatWidthOffsetArr = valueArr<float>(n.beatWidthOffsetArr, n.beatRenderLength);
            t.beatTimeArr = valueArr<float>(n.beatTimeArr, n.beatRenderLength);
            t.beatTimeOffsetArr = valueArr<float>(n.beatTimeOffsetArr, n.beatRenderLength);
            t.chordRenderArr = convertArr<Native.ChordRender, ChordRender>(n.chordRenderArr, n.chordRenderLength, c => convertChord(c, stringNum));
            t.hasChord = n.hasChord;
            t.lyricsRenderArr = convertArr<Native.LyricsRender, LyricsRender>(n.lyricsRenderArr, n.lyricsRenderLength, convertLyrics);
            t.lyricsRenderLength = n.lyricsRenderLength;
            t.lyricsWidthArr = valueArr<float>(n.lyricsWidthArr, n.lyricsRenderLength);
            t.lyricsWidthOffsetArr = valueArr<float>(n.lyricsWidthOffsetArr, n.lyricsRenderLength);
            t.measureRenderArr = convertArr<Native.MeasureRender, MeasureRender>(n.measureRenderArr, n.measureRenderLength, convertMeasure);
            t.measureRenderLength = n.measureRenderLength;
            t.totalWidth = n.totalWidth;
            t.name = Marshal.PtrToStringUTF8(n.name);
            t.instrument = n.instrument;
            t.stringNum = n.stringNum;
            t.capo = n.capo;
            t.tuneArr = valueArr<byte>(n.tuneArr, stringNum);
            t._adKey = n._adKey;
            return t;
        }

        private static BeatRender convertBeat(Native.BeatRender n, int stringNum)
        {
            BeatRender b = new BeatRender();
            b.isEmpty = n.isEmpty;
            b.denominator = n.denominator;
            b.measureInforIndex = n.measureInforIndex;
            b.measureRenderIndex = n.measureRenderIndex;
            b.beatInMeasureIndex = n.beatInMeasureIndex;
            b.beatRenderIndex = n.beatRenderIndex;
            b.upStroke = n.upStroke;
            b.downStroke = n.downStroke;
            b.upArpeggio = n.upArpeggio;
            b.downArpeggio = n.downArpeggio;
            b.noteRenderArr = convertArr<Native.NoteRender, NoteRender>(n.noteRenderArr, n.length, convertNote);
            b.length = n.length;
            b.fretArr = valueArr<sbyte>(n.fretArr, stringNum);
            b.fingerArr = valueArr<sbyte>(n.fingerArr, stringNum);
            b.lyrics = Marshal.PtrToStringUTF8(n.lyrics);
            b.beatTime = n.beatTime;
            b.beatOffsetTime = n.beatOffsetTime;
            b.beatWidth = n.beatWidth;
            b.beatOffsetWidth = n.beatOffsetWidth;
            b.beatOffsetMeasureWidth = n.beatOffsetMeasureWidth;
            // Two ints per note are copied, so soundArr holds length * 2 values.
            b.soundArr = valueArr<int>(n.soundArr, n.length * 2);
            b.chordStatus = n.chordStatus;
            b.isDotted = n.isDotted;
            b.isDoubleDotted = n.isDoubleDotted;
            b.duration = n.duration;
            b.text = Marshal.PtrToStringUTF8(n.text);
            return b;
        }

        private static MeasureRender convertMeasure(Native.MeasureRender n)
        {
            MeasureRender m = new MeasureRender();
            m.measureInforIndex = n.measureInforIndex;
            m.measureRenderIndex = n.measureRenderIndex;
            m.numerator = n.numerator;
            m.denominator = n.denominator;
            m.tempo = n.tempo;
            m.key = n.key;
            m.length = n.length;
            m.beatOffsetLength = n.beatOffsetLength;
            m.measureWidth = n.measureWidth;
            m.measureOffsetWidth = n.measureOffsetWidth;
            // Grouping and tuplet details are optional; when a pointer is zero, the measure keeps
            // whatever new MeasureRender() set.
            if (n.parseInfor != IntPtr.Zero)
            {
                Native.ParseInfor p = Marshal.PtrToStructure<Native.ParseInfor>(n.parseInfor);
                m.parseInfor.groupArr = valueArr<int>(p.groupArr, p.groupLength);
                m.parseInfor.groupLength = p.groupLength;
                if (p.tupletInfor != IntPtr.Zero)
                {
                    // The three tuplet arrays are parallel, and each is read with the same length.
                    Native.TupletInfor tp = Marshal.PtrToStructure<Native.TupletInfor>(p.tupletInfor);
                    m.parseInfor.tupletInfor.tupletArr = valueArr<int>(tp.tupletArr, tp.length);
                    m.parseInfor.tupletInfor.indexArr = valueArr<int>(tp.indexArr, tp.length);
                    m.parseInfor.tupletInfor.countArr = valueArr<int>(tp.countArr, tp.length);
                    m.parseInfor.tupletInfor.length = tp.length;
                }
            }
            return m;
        }

        private static NoteRender convertNote(Native.NoteRender n)
        {
            NoteRender note = new NoteRender();
            note.fret = n.fret;
            note.index = n.index;
            note.isTied = n.isTied;
            note.isHammerOnOrPullOff = n.isHammerOnOrPullOff;
            note.isPalmMute = n.isPalmMute;
            note.isDead = n.isDead;
            if (n.bendRender != IntPtr.Zero)
            {
                // Only the bend type is taken from the native bend data.
                note.bendRender.type = Marshal.PtrToStructure<Native.BendRender>(n.bendRender).type;
            }
            note.slide = n.slide;
            note.harmonic = n.harmonic;
            return note;
        }

        private static ChordRender convertChord(Native.ChordRender n, int stringNum)
        {
            ChordRender c = new ChordRender();
            c.markName = Marshal.PtrToStringUTF8(n.markName);
            c.baseFret = n.baseFret;
            c.fretArr = valueArr<sbyte>(n.fretArr, stringNum);
            c.fingerArr = valueArr<sbyte>(n.fingerArr, stringNum);
            c.chordRenderIndex = n.chordRenderIndex;
            c.beatRenderIndex = n.beatRenderIndex;
            c.chordOffsetWidth = n.chordOffsetWidth;
            c.chordWidth = n.chordWidth;
            return c;
        }

        private static LyricsRender convertLyrics(Native.LyricsRender n)
        {
            LyricsRender l = new LyricsRender();
            l.data = Marshal.PtrToStringUTF8(n.data);
            l.lyricsRenderIndex = n.lyricsRenderIndex;
            l.beatRenderIndex = n.beatRenderIndex;
            l.lyricsOffsetWidth = n.lyricsOffsetWidth;
            return l;
        }

        // 指针指向 count 个连续的原生结构；空指针得 null
        private static R[] convertArr<N, R>(IntPtr ptr, int count, Func<N, R> convert) where N : struct
        {
            // Elements are read at a stride of Marshal.SizeOf<N>(), the marshaled size, so each
            // Native struct must match the native layout; a count of 0 gives an empty array.
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            int size = Marshal.SizeOf<N>();
            R[] arr = new R[count];
            for (int i = 0; i < count; i++)
            {
                arr[i] = convert(Marshal.PtrToStructure<N>(ptr + i * size));
            }
            return arr;
        }

        // 指针指向 count 个连续的数；空指针得 null
        private static unsafe T[] valueArr<T>(IntPtr ptr, int count) where T : unmanaged
        {
            // ToArray copies the values, so the result stays valid after the native memory is
            // freed; a zero pointer gives null even when count is 0.
            return ptr == IntPtr.Zero ? null : new ReadOnlySpan<T>((void*)ptr, count).ToArray();
        }

        #endregion
    }
}
