using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// L: between two practices of a lesson the transfer panel says its voice and goes on once the voice has been heard
public class TransferTests : AppTest
{
    [Fact]
    public void TheVoiceTransferWaitsForTheDownloadedVoiceThenGoesOn()
    {
        SceneManager.LoadScene("TransferPanel");
        EngineLoop.Step();
        TransferPanel panel = Object.FindObjectOfType<TransferPanel>();
        bool finished = false;
        // Only the finish callback is recorded; the first argument is left null.
        panel.regsiterCallback(null, () => finished = true);

        panel.playTipsVoice("http://audio.musicapp.example/files/audio/transfer_voice.wav");
        AudioSource voice = UnitySingleton<AudioManager>.Instance.GetComponent<AudioSource>();
        Assert.True(RunUntil(() => voice.isPlaying));
        float started = Time.time;
        Assert.Equal(1.5f, voice.clip.length, 2);

        Assert.True(RunUntil(() => finished));
        // The finish must come at most 0.15 before the 1.5 clip ends. Finishing earlier or later
        // both fail.
        Assert.InRange(Time.time - started, 1.35f, 1.5f);
        Assert.False(panel.gameObject.activeSelf);
    }
}
