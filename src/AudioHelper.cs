/*
 * Plays audio through one AudioSource that sits on a lazily created GameObject kept across scene
 * loads. For a remote MP3, the file cached under the temporary cache folder is played when
 * present. Otherwise the MP3 is downloaded with WWW, played, and saved to that folder. Named sound
 * effects load from streaming assets, and their clips are kept in memory per effect. Call the
 * instance methods through Instance, because that getter is what creates the shared AudioSource.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.Utils;
using System.IO;


public class AudioHelper : MonoBehaviour {

    /// <summary>
    /// Set only in the Instance getter, so it stays null until that getter has run once.
    /// </summary>
    private static AudioSource _audioSource;
    private static AudioHelper _instance;
    public static string soundEffectPath = Application.streamingAssetsPath + "/mp3/";
    public static string audioPath = Application.temporaryCachePath + "/audios/";

    /// <summary>
    /// PlayMp3 checks this map before destroying the current clip, so cached effect clips stay
    /// usable.
    /// </summary>
    private Dictionary<SoundEffect, AudioClip> cachedAudioClip = new Dictionary<SoundEffect, AudioClip>();

    public enum SoundEffect
    {
        Open,
        Close
    }

    public static AudioHelper Instance
    {
        get
        {
            if (_instance == null)
            {
                GameObject gameObject = new GameObject();
                gameObject.name = "AudioHelper";
                _instance = gameObject.AddComponent<AudioHelper>();
                _audioSource = gameObject.AddComponent<AudioSource>();
                DontDestroyOnLoad(gameObject);
            }
            return _instance;
        }
    }

    public void PlayMp3(string mp3Url)
    {
        // Frees the previous clip before a new one is loaded, unless it is a cached effect clip
        // that later calls will replay.
        if (_audioSource.clip != null && !cachedAudioClip.ContainsValue(_audioSource.clip))
        {
            Destroy(_audioSource.clip);
        }
        // The cache name is only the URL's last path part from Util.getLastPath, so two URLs
        // ending in the same name share one cached file.
        string fileName =Util.getLastPath(mp3Url);
        string filepath = audioPath + fileName;
        Debug.Log("PlayMp3_________Filepath____" + filepath);
        if (File.Exists(filepath))
        {
            StartCoroutine(playLocalAudio(filepath));
        }
        else
        {
            // The folder must exist before loadPlayLocalAudio opens a FileStream in it.
            if (!Directory.Exists(audioPath))
            {
                Directory.CreateDirectory(audioPath);
            }
            StartCoroutine(loadPlayLocalAudio(mp3Url));
        }
        
    }

    public static void PlayOpenSound()
    {
        Instance.PlaySoundEffect(SoundEffect.Open);
    }

    /// <summary>
    /// The first request for an effect loads it in a coroutine and sets it as the source's clip.
    /// Later requests use PlayOneShot, which leaves the current clip alone.
    /// </summary>
    public void PlaySoundEffect(SoundEffect effectType)
    {
        if (cachedAudioClip.ContainsKey(effectType))
        {
            _audioSource.PlayOneShot(cachedAudioClip[effectType]);
        }
        else
        {
            string mp3Path = soundEffectPath + effectType.ToString() + ".mp3";
            StartCoroutine(playAndCacheSoundEffect(mp3Path, effectType));
        }
    }

    private IEnumerator playAndCacheSoundEffect(string mp3Path, SoundEffect effectType)
    {
        // WWW needs a file URL prefix for local paths; on Android the streaming assets path is
        // passed as it is.
        string voiceurl = "file:///" + mp3Path;
        if (PlatformUtil.isAndroid())
        {
            voiceurl = mp3Path;
        }
        Debug.Log("playAndCacheSoundEffect________mp3Path" + voiceurl);
        // On Windows nothing loads, so effects never play or get cached, and each call starts a
        // coroutine that ends at once.
        if (PlatformUtil.isWin())
        {
            yield break; //windows下播放音频有问题，WWW加载出来的clip长度为0，播放时出错
        }
        WWW www = new WWW(voiceurl);
        yield return www;
        if (www.error == null && www.isDone)
        {
            if (_audioSource != null)
            {
                _audioSource.clip = www.GetAudioClip();
                _audioSource.Play();
                // The clip is cached only after a successful load, so a failed effect is tried
                // again on the next call.
                cachedAudioClip[effectType] = _audioSource.clip;
                Debug.Log("playLocalAudio Play");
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

    private IEnumerator playLocalAudio(string mp3Path)
    {
        string voiceurl = "file:///" + mp3Path;
        WWW www = new WWW(voiceurl);
        yield return www;
        if (www.error == null && www.isDone)
        {
            if (_audioSource != null)
            {
                _audioSource.clip = www.GetAudioClip(false,false,AudioType.MPEG);
                _audioSource.Play();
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

    private IEnumerator loadPlayLocalAudio(string mp3Url)
    {
        WWW www = new WWW(mp3Url);
        yield return www;
        if (www.error == null && www.isDone)
        {
            if (_audioSource != null)
            {
                // The clip plays from memory first, and then the same bytes go to the path that
                // PlayMp3 checks next time. FileMode.Create overwrites any file already there.
                _audioSource.clip = www.GetAudioClip(false, false, AudioType.MPEG);
                _audioSource.Play();

                string fileName = Util.getLastPath(mp3Url);
                string filepath = audioPath + fileName;
                Debug.Log("loadPlayLocalAudio____toFilepath____" + filepath);
                FileStream fs = new FileStream(filepath, FileMode.Create);
                // 写入
                fs.Write(www.bytes, 0, www.bytes.Length);
                fs.Flush();//保证缓冲区所有数据写入完成
                fs.Close();
                fs.Dispose();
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
