/*
 * Runs one sound player that survives scene loads, with a looping BGM source, three SE sources and
 * four voice sources, and applies the shared SoundVolume mute and levels to all of them every
 * frame. Play resolves a path in order: a name in localFile loads from Resources, a clip in the
 * static cache plays directly, and otherwise GetAudioClip reads the file from persistentDataPath,
 * caches it and plays it. Looping requests go to the BGM source and the rest to a free SE source.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Only Mute is serialized. The three levels are NonSerialized, so each new instance starts at BGM
/// 1, Voice 1 and SE 0.2, the same defaults Init restores.
/// </summary>
[System.Serializable]
public class SoundVolume
{
    public bool Mute = false;
    [System.NonSerialized]
    public float BGM = 1;
    [System.NonSerialized]
    public float Voice = 1;
    [System.NonSerialized]
    public float SE = 0.2f;
    public void Init()
    {
        BGM = 1;
        Voice = 1;
        SE = 0.2f;
        Mute = false;
    }
}

public class SoundManager : MonoBehaviour
{

    public static SoundManager instance;
    public SoundVolume volume = new SoundVolume();
    private AudioSource BGMsource;
    /// <summary>
    /// Three SE sources cap overlapping effects at three; PlaySE drops a request when all are busy.
    /// </summary>
    private AudioSource[] SEsources = new AudioSource[3];
    private AudioSource[] VoiceSources = new AudioSource[4];
    //サウンド
    public AudioClip[] BGM;
    public AudioClip[] SE;
    public AudioClip[] Voice;
    private string[] localFile = new string[0];

    /// <summary>
    /// Running total of bytes read by GetAudioClip across all loads, never reduced here.
    /// </summary>
    public static double soundAmountSize = 0;
    /// <summary>
    /// Static cache keyed by the path passed to Play. A null value marks a load in progress, and a
    /// failed load removes its entry so a later Play retries.
    /// </summary>
    private static Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();

    /// <summary>
    /// isOverWrite skips the localFile and cache checks and always starts a fresh load, whose
    /// result replaces the cached clip for that path.
    /// </summary>
    public void Play(string path, bool isLoop, bool isOverWrite = false)
    {
        if (!isOverWrite)
        {
            // Removes every "bgm/", "se/" and ".mp3" occurrence before comparing with localFile;
            // for example, "bgm/title.mp3" becomes "title".
            string file_name = path.Replace("bgm/", string.Empty).Replace("se/", string.Empty).Replace(".mp3", string.Empty);
            foreach (string name in localFile)
            {
                if (name == file_name)
                {
                    if (isLoop)
                    {
                        PlayBGM(Resources.Load<AudioClip>("BGM/" + name));
                    }
                    else
                    {
                        PlaySE(Resources.Load<AudioClip>("SE/" + name));
                    }
                    return;
                }
            }
            if (clips.ContainsKey(path))
            {
                if (clips[path] == null)
                {
                    // Requests made while a load is pending are dropped, not queued.
                    Debug.Log("読み込み中:" + path);
                    return;
                }
                else
                {
                    if (isLoop)
                    {
                        PlayBGM(clips[path]);
                    }
                    else
                    {
                        PlaySE(clips[path]);
                    }
                    return;
                }
            }
        }
        StartCoroutine(GetAudioClip(path, isLoop));
    }
    private IEnumerator GetAudioClip(string path, bool isLoop)
    {
        if (!clips.ContainsKey(path))
        {
            // The null placeholder goes in before the yield, so Play calls during the load see it
            // as in progress.
            clips.Add(path, null);
        }
        using (WWW www = new WWW("file://" + Application.persistentDataPath + "/" + path))
        {
            yield return www;
            if (www.error != null)
            {
                Debug.Log(www.error);
                clips.Remove(path);
            }
            else
            {
                soundAmountSize += www.bytesDownloaded;
                // Requests a 2D streaming clip; naming it after the path ties it to its cache key.
                AudioClip clip = www.GetAudioClip(false, true);
                clip.name = path;
                clips[path] = clip;
                if (isLoop)
                {
                    PlayBGM(clips[path]);
                }
                else
                {
                    PlaySE(clips[path]);
                }
            }
        }
    }
    // Awake
    void Awake()
    {
        // A duplicate destroys itself before adding any AudioSource, so only the first instance
        // owns sources.
        if (instance != null)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(this.gameObject);
        BGMsource = gameObject.AddComponent<AudioSource>();
        BGMsource.loop = true;
        for (int i = 0; i < SEsources.Length; ++i)
        {
            SEsources[i] = gameObject.AddComponent<AudioSource>();
        }
        for (int i = 0; i < VoiceSources.Length; ++i)
        {
            VoiceSources[i] = gameObject.AddComponent<AudioSource>();
        }
    }

    // Update
    void Update()
    {
        if (instance == null)
        {
            instance = this;
        }

        // Reapplied every frame, so changing volume takes effect on the next frame without any
        // other call.
        BGMsource.mute = volume.Mute;
        foreach(AudioSource source in SEsources )
        {
            source.mute = volume.Mute;
        }
        foreach (AudioSource source in VoiceSources)
        {
            source.mute = volume.Mute;
        }

        BGMsource.volume = volume.BGM;
        foreach (AudioSource source in SEsources)
        {
            source.volume = volume.SE;
        }
        foreach (AudioSource source in VoiceSources)
        {
            source.volume = volume.Voice;
        }
    }

    // BGM再生
    public void PlayBGM(AudioClip ac)
    {
        // 鳴らしてるBGMと同じだったら鳴らさない
        if (BGMsource.clip == ac) return;

        // A request for the clip already assigned returns early, so it does not restart. StopBGM
        // clears the clip, so the same clip can play again after a stop.
        BGMsource.Stop();
        BGMsource.clip = ac;
        BGMsource.Play();
    }

    // BGM停止
    public void StopBGM()
    {
        BGMsource.Stop();
        BGMsource.clip = null;
    }

    // SE再生. 再生中のSE数未満ならば再生する
    public void PlaySE(AudioClip ac)
    {
        // Uses the first idle source in array order; if all three are playing, the effect is
        // skipped.
        foreach (AudioSource source in SEsources)
        {
            if (!source.isPlaying)
            {
                source.clip = ac;
                source.Play();

                return;
            }
        }
    }

    // SE再生. ID指定. 再生中のSE数未満ならば再生する
    public void PlaySE(int id)
    {
        // id must be non-negative; only values at or beyond SE.Length are ignored.
        if (id >= SE.Length) return;

        foreach (AudioSource source in SEsources)
        {
            if (!source.isPlaying)
            {
                source.clip = SE[id];
                source.Play();

                return;
            }
        }
    }

    // SE停止
    public void StopSE()
    {
        foreach (AudioSource source in SEsources)
        {
            // Clearing the clip also frees each source, so the next PlaySE call takes the first
            // one.
            source.Stop();
            source.clip = null;
        }
    }

}
