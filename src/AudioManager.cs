/*
 * Plays audio on four AudioSources that Awake adds to the singleton's own GameObject: looping
 * background music, a "sound" channel that plays a clip or a slice of one through a coroutine, an
 * "other" channel with an end callback, and overlapping one-shots. The sound and other channels
 * each keep an id counter. A waiting coroutine compares the id it was started with against the
 * current counter and drops its callbacks once they differ, so only the latest request on a
 * channel calls back. The sources are null until Awake has run.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 声音管理：背景音乐、语音(sound)、其他音效(other)、一次性音效(oneShot)
/// </summary>
public class AudioManager : UnitySingleton<AudioManager>
{
    AudioSource _bg;
    AudioSource _sound;
    AudioSource _other;
    AudioSource _oneShot;

    // 每次播放或停止都加一，旧协程发现不一致就不再回调
    int _soundId;
    int _otherId;

    void Awake()
    {
        _bg = gameObject.AddComponent<AudioSource>();
        _bg.loop = true;
        _sound = gameObject.AddComponent<AudioSource>();
        _other = gameObject.AddComponent<AudioSource>();
        _oneShot = gameObject.AddComponent<AudioSource>();
    }

    public void PlayBgSound(AudioClip clip)
    {
        _bg.clip = clip;
        _bg.Play();
    }

    public void StopBgSound()
    {
        _bg.Stop();
    }

    public void StopAllSound()
    {
        _soundId++;
        _otherId++;
        _sound.Stop();
        _other.Stop();
    }

    public void StopAll()
    {
        StopAllSound();
        StopBgSound();
    }

    public void PlaySound(AudioClip clip, Action callback = null)
    {
        if (clip == null)
        {
            return;
        }
        // Plays the whole clip from 0 s for clip.length seconds, once; callback runs after that
        // wait.
        StartCoroutine(playSound(++_soundId, clip, 0, clip.length, false, 1, null, callback));
    }

    /// <summary>
    /// 播放一段，结束后回调
    /// </summary>
    public void PlaySound(AudioClip clip, int startMs, int endMs, Action callback = null)
    {
        if (clip == null)
        {
            return;
        }
        // Milliseconds become seconds here, for example startMs 1500 and endMs 4000 give start 1.5
        // s and length 2.5 s.
        StartCoroutine(playSound(++_soundId, clip, startMs / 1000f, (endMs - startMs) / 1000f, false, 1, null, callback));
    }

    /// <summary>
    /// 卡片：一段播放count次(isLoop则一直循环)，每次重播时回调
    /// </summary>
    public void PlaySound(AudioClip clip, int startMs, int endMs, bool isLoop, int count, Action callback)
    {
        if (clip == null)
        {
            return;
        }
        // Here the callback is passed as onRepeat, not onEnd: it fires before every pass after the
        // first, and nothing is called when the last pass finishes.
        StartCoroutine(playSound(++_soundId, clip, startMs / 1000f, (endMs - startMs) / 1000f, isLoop, count, callback, null));
    }

    IEnumerator playSound(int id, AudioClip clip, float start, float length, bool isLoop, int count, Action onRepeat, Action onEnd)
    {
        // With isLoop the count is ignored, and only a newer play or stop ends the loop. With
        // count 3, passes i = 0, 1 and 2 play, and onRepeat runs before i = 1 and i = 2.
        for (int i = 0; isLoop || i < count; i++)
        {
            if (i > 0 && onRepeat != null)
            {
                onRepeat();
                // onRepeat may itself start another sound or stop everything, and this check keeps
                // this coroutine from overriding that.
                if (id != _soundId)
                {
                    yield break;
                }
            }
            _sound.Stop();
            _sound.clip = clip;
            _sound.time = start;
            _sound.Play();
            yield return new WaitForSeconds(length);
            if (id != _soundId)
            {
                yield break;
            }
        }
        // Reached only when the loop runs out normally, so a superseded coroutine never stops the
        // newer sound or calls onEnd.
        _sound.Stop();
        if (onEnd != null)
        {
            onEnd();
        }
    }

    public void PlayOtherSound(AudioClip clip, Action callback = null)
    {
        if (clip == null)
        {
            return;
        }
        _other.Stop();
        _other.clip = clip;
        _other.Play();
        // The id is taken after the new play starts, so an older otherEnd that is still waiting
        // sees a different id and skips its callback.
        StartCoroutine(otherEnd(++_otherId, clip.length, callback));
    }

    IEnumerator otherEnd(int id, float length, Action callback)
    {
        yield return new WaitForSeconds(length);
        if (id == _otherId && callback != null)
        {
            callback();
        }
    }

    public void PlayAudioOneShot(AudioClip clip)
    {
        if (clip != null)
        {
            // PlayOneShot lets clips overlap on this source, and StopAllSound and StopAll never
            // silence them.
            _oneShot.PlayOneShot(clip);
        }
    }
}
