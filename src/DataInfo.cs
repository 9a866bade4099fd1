/*
 * Holds the parsed score for the play game and a cached view of one track. GetMusic stores the
 * score and lists its track names. GetRenderInfo copies the chosen track's beat, measure, chord
 * and timing arrays into fields. GetMusic must run first, because GetRenderInfo reads msRender.
 */
using System.Collections.Generic;
using RALVEBEXParse;

// 弹奏游戏（GameScene）的曲谱数据：整首曲谱、各轨道名，以及当前轨道的节拍、小节、和弦
public class DataInfo
{
    public MusicScoreRender msRender;
    /// <summary>
    /// Positions match trackRenderArr, so a list index can be passed straight to GetRenderInfo.
    /// </summary>
    public List<string> trackList = new List<string>();

    public TrackRender mTrackRender;
    public BeatRender[] beatRenderArr;
    public MeasureRender[] measureRenderArr;
    public ChordRender[] chordRenderArr;
    public float[] beatWidthArr;
    public float[] beatWidthOffsetArr;
    public float[] beatTimeArr;
    public float[] beatTimeOffsetArr;

    public void GetMusic(MusicScoreRender msRender)
    {
        this.msRender = msRender;
        trackList.Clear();
        // Bounded by trackNum, not by the array length, so trackNum must not exceed
        // trackRenderArr.Length.
        for (int i = 0; i < msRender.trackNum; i++)
        {
            trackList.Add(msRender.trackRenderArr[i].name);
        }
    }

    public void GetRenderInfo(int trackIndex)
    {
        // An out-of-range trackIndex throws here, before any field changes.
        mTrackRender = msRender.trackRenderArr[trackIndex];
        // These fields hold the track's own arrays, not copies, so changes through them show up in
        // the track.
        beatRenderArr = mTrackRender.beatRenderArr;
        measureRenderArr = mTrackRender.measureRenderArr;
        chordRenderArr = mTrackRender.chordRenderArr;
        beatWidthArr = mTrackRender.beatWidthArr;
        beatWidthOffsetArr = mTrackRender.beatWidthOffsetArr;
        beatTimeArr = mTrackRender.beatTimeArr;
        beatTimeOffsetArr = mTrackRender.beatTimeOffsetArr;
    }
}
