using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The phone as the tests drive it: the book server stand-in in-process, a fresh persistentDataPath, and
/// Scenes/Main loaded and run as the Player runs it.
/// </summary>
public static class App
{
    public static readonly string DataPath = Path.Combine(Path.GetTempPath(), "picturebook-tests-" + Process.GetCurrentProcess().Id);
    public static readonly BookServer Server;
    static readonly List<string> _logs = new List<string>();

    static App()
    {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", DataPath);
        // Mono may run Constant's initializer before this one; give it the phone's folder as it would.
        Constant.RES_ADDRESS = string.Concat(Application.persistentDataPath, "/");
        Server = new BookServer(BookServer.GetFreePort(), "1.0.0");
        Server.Start();
        UseServer(Server);
        Application.logMessageReceived += (text, stack, type) => { lock (_logs) _logs.Add(text); };
    }

    public static void UseServer(BookServer server)
    {
        Environment.SetEnvironmentVariable("WWW_HOST", "http://127.0.0.1:" + server.Port);
    }

    /// <summary>A first start: nothing stored on the phone, online, portrait.</summary>
    public static void Start()
    {
        PlayerLoop.Reset();
        PlayerPrefs.DeleteAll();
        if (Directory.Exists(DataPath))
        {
            Directory.Delete(DataPath, true);
        }
        Restart();
    }

    /// <summary>The app started again on the same phone.</summary>
    public static void Restart()
    {
        PlayerLoop.Reset();
        Singleton<UserInfoManager>.Instance.UserToken = string.Empty;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Screen.orientation = ScreenOrientation.Portrait;
        lock (_logs) _logs.Clear();
        PlayerLoop.LoadScene("Main");
    }

    public static void SignIn()
    {
        Start();
        Assert.True(Until(() => !Find("MainPanel/LowPanel/mask").activeSelf), "signed in");
    }

    /// <summary>Runs frames until the condition holds or the real seconds pass.</summary>
    public static bool Until(Func<bool> condition, float seconds = 10)
    {
        Stopwatch watch = Stopwatch.StartNew();
        while (watch.Elapsed.TotalSeconds < seconds)
        {
            PlayerLoop.Frame();
            if (condition())
            {
                return true;
            }
            System.Threading.Thread.Sleep(5);
        }
        return false;
    }

    public static bool Logged(string text)
    {
        lock (_logs) return _logs.Any(l => l.Contains(text));
    }

    public static int Count(string text)
    {
        lock (_logs) return _logs.Count(l => l.Contains(text));
    }

    public static GameObject Find(string path)
    {
        string[] parts = path.Split(new[] { '/' }, 2);
        GameObject root = PlayerLoop.Roots.First(r => r.name == parts[0]);
        return parts.Length == 1 ? root : root.transform.Find(parts[1]).gameObject;
    }

    public static string Text(string path)
    {
        return Find(path).GetComponent<Text>().text;
    }

    public static void Tap(string path)
    {
        GameObject go = Find(path);
        Assert.True(go.activeInHierarchy, path + " is shown");
        go.GetComponent<Button>().onClick.Invoke();
        PlayerLoop.Frame();
    }

    /// <summary>The camera sees a page or a cover, or the cloud recognises ISBN_PAGE.</summary>
    public static void See(string name)
    {
        EasyAR.Phone.See(name);
        PlayerLoop.Frame();
    }

    /// <summary>Signed in, in the mode of the book, the book seen on its page and loaded with that page played.</summary>
    public static void ReadBook(string isbn, int page = 1)
    {
        string loaded = "Target/" + isbn + "-1";
        Assert.True(Until(() => Find("EasyAR/CloudRecognizer").GetComponent<EasyAR.CloudRecognizerBehaviour>().IsRunning), "cloud running");
        See(isbn + "_" + page);
        Assert.True(Until(() => PlayerLoop.Roots.Any(r => r.name == "Target" && r.transform.Find(isbn + "-1") != null)
            && UnitySingleton<GameManager>.Instance.CurDataId == isbn + "-" + page), isbn + " loaded");
    }

    public static GameManager Game
    {
        get { return UnitySingleton<GameManager>.Instance; }
    }
}
