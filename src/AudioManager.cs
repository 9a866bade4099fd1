/*
 * Plays sound effects and MP3 clips through one AudioSource that is added in Awake. Sound effects
 * are loaded by enum name from a streaming-assets folder on first use and then cached in memory. A
 * remote MP3 is played from a temporary-cache file if one exists; otherwise it is fetched by URL,
 * played, and saved to that file. Before an MP3 plays, the previous clip is destroyed unless it is
 * a cached effect. OnMp3PlayCall is called once when an MP3 starts and is then cleared.
 */
using UnityEngine;
using System.Collections;
using XLua;
using System.Collections.Generic;
using System.IO;

public class AudioManager : UnitySingleton<AudioManager>
{
	/// <summary>
	/// AudioClip开始播放回调
	/// </summary>
	/// <param name="clip"></param>
	[CSharpCallLua]
	public delegate void OnMp3PlayDel(AudioClip clip);
	/// <summary>
	/// Called with the clip when an MP3 starts playing, then set to null, so it must be assigned
	/// again before each play.
	/// </summary>
	public OnMp3PlayDel OnMp3PlayCall;
    /// <summary>
    /// 音效文件名
    /// </summary>
    public enum SoundEffect
    {
        Open,
        Close
    }

    //缓存已播放过的音效
    private Dictionary<SoundEffect, AudioClip> cachedAudioClip;
    /// <summary>
    /// 音效文件路径
    /// </summary>
    private string soundEffectPath;

    /// <summary>
    /// Folder where downloaded MP3 files are saved, using the last path segment of the URL as the
    /// file name.
    /// </summary>
    private string audioPath;

    private AudioSource _audioSource;

    void Awake()
    {
        _audioSource = gameObject.AddComponent<AudioSource>();

        cachedAudioClip = new Dictionary<SoundEffect, AudioClip>();
        soundEffectPath = Application.streamingAssetsPath + "/mp3/";
        audioPath = Application.temporaryCachePath + "/audios/";
    }

    public void PlayMp3(string mp3Url)
    {
        // Cached effect clips are not destroyed, because they will be played again.
        if (_audioSource.clip != null && !cachedAudioClip.ContainsValue(_audioSource.clip))
        {
            Destroy(_audioSource.clip);
        }
        string lastPath = UtilTools.getLastPath(mp3Url);
        string filePath = audioPath + lastPath;

        Debug.Log("PlayMp3_________Filepath____" + filePath);
        //播放本地文件
        if (File.Exists(filePath))
        {
            StartCoroutine(playLocalAudio(filePath));
        }
        else
        {
            if (!Directory.Exists(audioPath))
            {
                Directory.CreateDirectory(audioPath);
            }
            //播放并保存
            StartCoroutine(loadPlayLocalAudio(mp3Url));
        }
    }

    /// <summary>
    /// 播放答题后的声音
    /// </summary>
    /// <param name="mp3Url"></param>
    public void PlayAnswerMdMp3(string mp3Url)
    {
        if (_audioSource.clip != null && !cachedAudioClip.ContainsValue(_audioSource.clip))
        {
            Destroy(_audioSource.clip);
        }

        Debug.Log("PlayMp3_________Filepath____" + mp3Url);
        //播放本地文件
        if (File.Exists(mp3Url))
        {
            StartCoroutine(playLocalAudio(mp3Url));
        }
        else
        {
            if (!Directory.Exists(audioPath))
            {
                Directory.CreateDirectory(audioPath);
            }
            //播放并保存
            StartCoroutine(loadPlayLocalAudio(mp3Url));
        }
    }

    public void StopMp3()
    {
        // The clip is cleared only when something is playing, so a clip that has already finished
        // stays assigned.
        if (_audioSource.isPlaying)
        {
            _audioSource.Stop();
            _audioSource.clip = null;
        }
    }

	public void PlayOpenSound()
	{
		PlaySoundEffect(SoundEffect.Open);
	}

    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="effectType">音效类型枚举</param>
    public void PlaySoundEffect(SoundEffect effectType)
    {
        // Cached effects use PlayOneShot, which does not replace the current clip.
        if (cachedAudioClip.ContainsKey(effectType))
        {
            //播放音效，这里缓存到本地直接播放
            _audioSource.PlayOneShot(cachedAudioClip[effectType]);
        }
        else
        {
            string filePathStr = soundEffectPath + effectType.ToString() + ".mp3";
            //从目录加载声音文件，加载完播放并缓存AudioClip
            StartCoroutine(playAndCacheSoundEffect(filePathStr, effectType));
        }
    }

    /// <summary>
    /// 播放并缓存本地声音效果文件到内存
    /// </summary>
    /// <param name="mp3Path">mp3路径</param>
    /// <param name="effectType">音效枚举类型</param>
    /// <returns></returns>
    IEnumerator playAndCacheSoundEffect(string mp3Path, SoundEffect effectType)
    {
        string voiceurl = "file:///" + mp3Path;
        if (PlatformUtil.isAndroid())
        {
            voiceurl = mp3Path;
        }
        Debug.Log("playAndCacheSoundEffect________mp3Path" + voiceurl);

        // On Windows nothing is played or cached, so every call runs this coroutine again.
        if (PlatformUtil.isWin())
            yield break;

        WWW www = new WWW(voiceurl);
        yield return www;
        if (www.error == null && www.isDone)
        {
            if (_audioSource != null)
            {
                // On first use the effect replaces the current clip and is played with Play. That
                // clip is then cached for later PlayOneShot calls.
                _audioSource.clip = www.GetAudioClip();
                _audioSource.Play();
                //将播放过的音效缓存到内存
                cachedAudioClip[effectType] = _audioSource.clip;
            }
            else
            {
                Debug.Log("AudioSource is null");
            }
        }
        else
        {
            Debug.Log("playAndCacheSoundEffect________playLocalAudio failed" + www.error);
        }

        www.Dispose();
    }

    /// <summary>
    /// 播放本地声音效果文件
    /// </summary>
    /// <param name="mp3Path">mp3路径</param>
    /// <returns></returns>
    IEnumerator playLocalAudio(string mp3Path)
    {
        string voiceurl = "file:///" + mp3Path;

        WWW www = new WWW(voiceurl);
        yield return www;
        if (www.error == null && www.isDone)
        {
            if (_audioSource != null)
            {
                // The file is decoded explicitly as MPEG, as a non-3D clip that is not streamed.
                _audioSource.clip = www.GetAudioClip(false,false,AudioType.MPEG);
                _audioSource.Play();
				if (OnMp3PlayCall != null)
				{
					OnMp3PlayCall(_audioSource.clip);
					OnMp3PlayCall = null;
				}
                Debug.Log("playLocalAudio Play");
            }
            else
            {
                Debug.Log("AudioSource is null");
            }
        }
        else
        {
            Debug.Log("playLocalAudio________playLocalAudio failed");
        }

        www.Dispose();
    }

    /// <summary>
    /// 从服务端查找并保存声音效果文件到本地播放
    /// </summary>
    /// <param name="mp3Url">Url</param>
    /// <returns></returns>
    IEnumerator loadPlayLocalAudio(string mp3Url)
    {
        WWW www = new WWW(mp3Url);
        yield return www;
        if (www.error == null && www.isDone)
        {
            if (_audioSource != null)
            {
                _audioSource.clip = www.GetAudioClip(false,false,AudioType.MPEG);
                _audioSource.Play();
				if (OnMp3PlayCall != null)
				{
					OnMp3PlayCall(_audioSource.clip);
					OnMp3PlayCall = null;
				}

                string lastPath = UtilTools.getLastPath(mp3Url);
                string filePath = audioPath + lastPath;

                Debug.Log("loadPlayLocalAudio____toFilepath____" + filePath);
                //保存
                FileStream fileStream = new FileStream(filePath, FileMode.Create);
                fileStream.Write(www.bytes, 0, www.bytes.Length);
                fileStream.Flush();
                fileStream.Close();
                fileStream.Dispose();

                Debug.Log("loadPlayLocalAudio Play and save");
            }
            else
            {
                Debug.Log("AudioSource is null");
            }
        }
        else
        {
            Debug.Log("loadPlayLocalAudio failed");
        }

        www.Dispose();
    }
}
