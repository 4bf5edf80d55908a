/*
 * Runs string-keyed countdown timers on a lazily created object that survives scene loads.
 * AddTimingEvent stores a TimingInfo, optionally groups it under a belong tag, and subscribes its
 * GoTiming to an event that FixedUpdate raises every physics step. A timer that reaches zero
 * removes itself, then calls its callback.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class Timing : MonoBehaviour
{
    private static Timing _inst;

    private Dictionary<string, TimingInfo> TimingList = new Dictionary<string, TimingInfo>();

    private Dictionary<string, List<TimingInfo>> TimingListBelong = new Dictionary<string, List<TimingInfo>>();

    public static Timing Instance
    {
        get
        {
            if (_inst == null)
            {
                _inst = new GameObject("Timing").AddComponent<Timing>();
                DontDestroyOnLoad(_inst.gameObject);
            }
            return _inst;
        }
    }

    private delegate void TimingEvent(float deltaTime);
    private event TimingEvent _timingEvent;





    public void AddTimingEvent(string key, float time, Action callback, string belong = "")
    {
        // Adding an existing key replaces that timer and discards its remaining countdown, so a
        // key maps to at most one live timer.
        if (TimingList.ContainsKey(key))
        {
            RemoveTimingEvent(key);
        }
        TimingInfo info = new TimingInfo(key, time, callback, belong);
        TimingList.Add(key, info);

        if (!string.IsNullOrEmpty(belong))
        {
            if (TimingListBelong.ContainsKey(belong))
            {
                TimingListBelong[belong].Add(info);
            }
            else
            {
                List<TimingInfo> list = new List<TimingInfo>();
                list.Add(info);
                TimingListBelong.Add(belong, list);
            }
        }

        _timingEvent += info.GoTiming;
    }

    public void RemoveTimingEvent(string key)
    {
        if (TimingList.ContainsKey(key))
        {
            _timingEvent -= TimingList[key].GoTiming;
            if (!string.IsNullOrEmpty(TimingList[key].Belong) && TimingListBelong.ContainsKey(TimingList[key].Belong))
            {
                TimingListBelong[TimingList[key].Belong].Remove(TimingList[key]);
            }

            TimingList.Remove(key);
        }
    }


    /// <summary>
    /// 移除特定归属的计时器
    /// </summary>
    /// <param name="belong"></param>
    public void RemoveTimingEventsByBelong(string belong)
    {
        if (!string.IsNullOrEmpty(belong) && TimingListBelong.ContainsKey(belong))
        {
            List<TimingInfo> list = TimingListBelong[belong];
            // The loop runs backwards because RemoveTimingEvent deletes each entry from this same
            // list; a forward loop would skip entries.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                RemoveTimingEvent(list[i].Key);
            }
            TimingListBelong.Remove(belong);
        }
    }




    private void FixedUpdate()
    {
        if (_timingEvent != null)
        {
            // Each step subtracts fixedDeltaTime, so with a 0.02 s step a 1 s timer fires around
            // the 50th step.
            _timingEvent(Time.fixedDeltaTime);
        }
    }


    private void OnDestroy()
    {
        _inst = null;
    }



}




public class TimingInfo
{
    public string Key;
    public string Belong;
    float Time;
    Action Callback;
    Action<string> Remove;

    public TimingInfo(string key, float time, Action callback, string belong)
    {
        Key = key;
        Belong = belong;
        Time = time;
        Callback = callback;
    }

    public void GoTiming(float deltaTime)
    {
        Time -= deltaTime;
        if (Time <= 0)
        {
            // Removing first lets the callback re-add the same key without the new timer being
            // deleted afterwards.
            Timing.Instance.RemoveTimingEvent(Key);
            Callback();
        }
    }


}
