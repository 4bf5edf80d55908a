// The start: stands in for Unity's player and for the phone around it, nothing more. It loads Scenes/Main,
// runs frames with the clock, and reads the phone's acts from standard input, one a line (see README).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static readonly ConcurrentQueue<string> _lines = new ConcurrentQueue<string>();
    static readonly Queue<Touch[]> _touches = new Queue<Touch[]>();
    static volatile bool _eof;
    static float _waitUntil;

    static void Main()
    {
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                _lines.Enqueue(line);
            }
            _eof = true;
        });
        reader.IsBackground = true;
        reader.Start();

        PlayerLoop.LoadScene("Main");
        while (true)
        {
            if (_touches.Count > 0)
            {
                Input.SetTouches(_touches.Dequeue());
            }
            PlayerLoop.Frame();
            Thread.Sleep(15);
            if (Time.time < _waitUntil || _touches.Count > 0)
            {
                continue;
            }
            string act;
            if (!_lines.TryDequeue(out act))
            {
                if (_eof)
                {
                    break;
                }
                continue;
            }
            if (!Act(act.Trim()))
            {
                break;
            }
        }
        Console.Out.Flush();
        Environment.Exit(0);
    }

    static bool Act(string line)
    {
        if (line.Length == 0 || line.StartsWith("#"))
        {
            return true;
        }
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        Console.WriteLine("> " + line);
        switch (verb)
        {
            case "tap":
                GameObject go = Find(arg);
                Button button = go != null && go.activeInHierarchy ? go.GetComponent<Button>() : null;
                if (button == null)
                {
                    Console.WriteLine("no button to tap at " + arg);
                }
                else
                {
                    // Unlike a real touch in Unity, which reaches onClick through the EventSystem
                    // only when the Button is enabled, interactable and not covered by other UI,
                    // this stub invokes onClick on any Button whose object is active in the
                    // hierarchy.
                    PlayerLoop.Post(button.onClick.Invoke);
                }
                break;
            case "see":
                EasyAR.Phone.See(arg);
                break;
            case "scan":
                EasyAR.Phone.Scan(arg);
                break;
            case "camera":
                WebCamTexture.Picture = Path.GetFullPath(arg);
                break;
            case "drag":
                float dx = Number(arg);
                _touches.Enqueue(new[] { Finger(0, 540, 960, 0, TouchPhase.Began) });
                for (int i = 1; i <= 5; i++)
                {
                    _touches.Enqueue(new[] { Finger(0, 540 + dx * i / 5, 960, dx / 5, TouchPhase.Moved) });
                }
                _touches.Enqueue(new[] { Finger(0, 540 + dx, 960, 0, TouchPhase.Ended) });
                _touches.Enqueue(new Touch[0]);
                break;
            case "pinch":
                float d = Number(arg) / 2;
                _touches.Enqueue(new[] { Finger(0, 440, 960, 0, TouchPhase.Began), Finger(1, 640, 960, 0, TouchPhase.Began) });
                for (int i = 1; i <= 5; i++)
                {
                    _touches.Enqueue(new[] { Finger(0, 440 - d * i / 5, 960, -d / 5, TouchPhase.Moved), Finger(1, 640 + d * i / 5, 960, d / 5, TouchPhase.Moved) });
                }
                _touches.Enqueue(new[] { Finger(0, 440 - d, 960, 0, TouchPhase.Ended), Finger(1, 640 + d, 960, 0, TouchPhase.Ended) });
                _touches.Enqueue(new Touch[0]);
                break;
            case "offline":
                // Unity exposes Application.internetReachability as read-only, while this stub
                // lets these acts set it.
                Application.internetReachability = NetworkReachability.NotReachable;
                break;
            case "online":
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "turn":
                Screen.orientation = arg == "landscape" ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
                break;
            case "pause":
                PlayerLoop.Pause(true);
                break;
            case "resume":
                PlayerLoop.Pause(false);
                break;
            case "wait":
                _waitUntil = Time.time + Number(arg);
                break;
            case "show":
                foreach (GameObject root in PlayerLoop.Roots)
                {
                    Show(root.transform, root.name);
                }
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown act: " + line);
                break;
        }
        return true;
    }

    static float Number(string text)
    {
        return float.Parse(text, CultureInfo.InvariantCulture);
    }

    static Touch Finger(int id, float x, float y, float dx, TouchPhase phase)
    {
        return new Touch { fingerId = id, position = new Vector2(x, y), deltaPosition = new Vector2(dx, 0), phase = phase };
    }

    static GameObject Find(string path)
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        foreach (GameObject root in PlayerLoop.Roots)
        {
            if (root.name == parts[0])
            {
                Transform t = parts.Length == 1 ? root.transform : root.transform.Find(parts[1]);
                if (t != null)
                {
                    return t.gameObject;
                }
            }
        }
        return null;
    }

    static void Show(Transform t, string path)
    {
        if (!t.gameObject.activeSelf)
        {
            return;
        }
        Text text = t.GetComponent<Text>();
        Console.WriteLine(text != null ? path + " \"" + text.text + "\"" : path);
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            Show(child, path + "/" + child.name);
        }
    }
}
