/*
 * Adds guide playback to GuitarTuner. getTunerData reads the resource through the base class's
 * GetBITResource, and each guide method uses only the first entry of voiceArr or videoArr. Video
 * also needs a MediaPlayer from setMediaPlayer; without one, or without data, playVideoGuide and
 * pauseVideo do nothing. Both kinds of guide resolve their paths against LessonData's current
 * lesson id.
 */
using BIT;
using RenderHeads.Media.AVProVideo;
using UnityEngine;

// 横屏调音器（调音场景和课程里的调音练习）：在 GuitarTuner 的调音之上加了引导视频和提示语音
public class TunerLand : GuitarTuner
{
    private MediaPlayer mediaPlayer;
    private bool isSpecialTunerMode = false;

    /// <summary>
    /// Returns the prefab's component on an inactive object, which the caller must activate. The
    /// method hides GuitarTuner.Create through new, so a call made as GuitarTuner.Create still
    /// builds the base tuner.
    /// </summary>
    public static new TunerLand Create()
    {
        GameObject obj = Instantiate(Resources.Load<GameObject>("Prefabs/Tuner/TunerLand"));
        TunerLand tuner = obj.GetComponent<TunerLand>();
        obj.SetActive(false);
        return tuner;
    }

    //特殊调弦（非标准调弦）模式
    public void setSpecialTunerMode(bool special)
    {
        isSpecialTunerMode = special;
    }

    //自动识别当前弦：取消手动选中的弦
    public void setAutoMode(bool auto)
    {
        // setAutoMode(false) does nothing.
        if (auto)
        {
            onStringClick(0, false);
        }
    }

    public void setMediaPlayer(MediaPlayer player)
    {
        mediaPlayer = player;
    }

    //引导方式：0 无，1 示范视频，2 提示语音
    public int getGuideType()
    {
        TunerData data = getTunerData();
        return data != null ? data.guideType : 0;
    }

    public void playVideoGuide()
    {
        TunerData data = getTunerData();
        if (mediaPlayer == null || data == null || data.videoArr == null || data.videoArr.Length == 0)
        {
            return;
        }
        string path = Util.URLtoLessonPath(data.videoArr[0], Singleton<LessonData>.Instance.getCurrentLessonId(), true);
        mediaPlayer.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, path, true);
    }

    public void pauseVideo()
    {
        if (mediaPlayer != null)
        {
            mediaPlayer.Pause();
        }
    }

    public void playTipsVoice()
    {
        TunerData data = getTunerData();
        if (data == null || data.voiceArr == null || data.voiceArr.Length == 0)
        {
            return;
        }
        UnitySingleton<AudioManager>.Instance.PlayMp3(Util.URLtoLessonPath(data.voiceArr[0], Singleton<LessonData>.Instance.getCurrentLessonId()));
    }

    //单独打开调音场景时的引导：有提示语音就播放
    public void playGuide()
    {
        playTipsVoice();
    }

    private TunerData getTunerData()
    {
        BITResource res = GetBITResource();
        return res != null ? res.data as TunerData : null;
    }
}
