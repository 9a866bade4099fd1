using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// the app's click sounds and its voice clips, downloaded once and then played from the cache
public class SoundTests : AppTest
{
    // on a phone the click is loaded from the streaming assets the first time, then played at once from memory;
    // on the desktop the code leaves it silent (a clip loaded there would be empty)
    [Fact]
    public void ClickSoundsAreLoadedOnceThenPlayedFromMemory()
    {
        // AudioHelper and AudioManager each play through their own AudioSource.
        AudioSource helper = AudioHelper.Instance.GetComponent<AudioSource>();
        AudioSource manager = UnitySingleton<AudioManager>.Instance.GetComponent<AudioSource>();
        AudioHelper.PlayOpenSound();
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Close);
        // As the desktop, no clip is loaded even after 0.3 s.
        RunUntil(() => false, 0.3f);
        Assert.Null(helper.clip);
        Assert.Null(manager.clip);

        Application.platform = RuntimePlatform.IPhonePlayer;
        AudioHelper.PlayOpenSound();
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Close);
        // The first call on a phone only starts loading, so nothing plays yet.
        Assert.False(helper.isPlaying || manager.isPlaying);
        Assert.True(RunUntil(() => helper.clip != null && manager.clip != null));
        Assert.Equal(("Open", "Close"), (helper.clip.name, manager.clip.name));
        // The click clip is 0.05 s long.
        Assert.Equal(0.05f, helper.clip.length, 3);

        // This waits out the first playback so that the next calls are seen starting afresh.
        RunUntil(() => !helper.isPlaying && !manager.isPlaying);
        AudioHelper.PlayOpenSound();
        UnitySingleton<AudioManager>.Instance.PlaySoundEffect(AudioManager.SoundEffect.Close);
        Assert.True(helper.isPlaying && manager.isPlaying);
    }

    // a voice is downloaded and kept in the cache; the second time it plays from there; a voice the server lacks plays nothing
    [Fact]
    public void VoiceClipsAreCachedFromTheServer()
    {
        const string url = "http://audio.musicapp.example/files/audio/teacher_voice_b.wav";
        AudioManager audio = UnitySingleton<AudioManager>.Instance;
        AudioSource source = audio.GetComponent<AudioSource>();
        AudioClip played = null;
        // The callback receives the clip when it plays. It is set again before the second play.
        audio.OnMp3PlayCall = clip => played = clip;
        audio.PlayMp3(url);
        Assert.True(RunUntil(() => played != null));
        Assert.True(source.isPlaying);
        string cached = Path.Combine(Application.temporaryCachePath, "audios", "teacher_voice_b.wav");
        Assert.True(File.Exists(cached));
        // Requests so far are counted; the cached play must add none.
        int asked = server.Requests.Count(r => r.Path == "/files/audio/teacher_voice_b.wav");
        float length = played.length;

        audio.StopMp3();
        played = null;
        audio.OnMp3PlayCall = clip => played = clip;
        audio.PlayMp3(url);
        Assert.True(RunUntil(() => played != null));
        Assert.Equal(asked, server.Requests.Count(r => r.Path == "/files/audio/teacher_voice_b.wav"));
        Assert.True(length > 0);
        // The clip played from the cache is as long as the one downloaded.
        Assert.Equal(length, played.length);

        audio.StopMp3();
        audio.PlayMp3("http://audio.musicapp.example/files/audio/no_such_voice.wav");
        // The failed download gets a second; after that, nothing plays and nothing is written to
        // the cache.
        RunUntil(() => false, 1f);
        Assert.False(source.isPlaying);
        Assert.False(File.Exists(Path.Combine(Application.temporaryCachePath, "audios", "no_such_voice.wav")));
    }
}
