/*
 * Drives the app end to end through the App harness. Each test starts or signs in, then acts by
 * tapping scene paths, changing network reachability or time scale, or showing image targets. It
 * then waits with App.Until and checks the hierarchy, the game state and the log. All tests share
 * one app, the singleton managers and PlayerPrefs, so a test that changes a password, server,
 * download limit or book version restores it in a finally block. Jobs holds lookups several tests
 * need, plus SignInAgain and a three-frame synthetic touch gesture.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DragonBones;
using EasyAR;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test a job of JOBS.md, through the scripts as Scenes/Main joins them, then the error paths they take.
public class SignInTests
{
    /// <summary>
    /// Path of the text in the mascot's speech bubble, which is where sign-in tells the user what
    /// is happening.
    /// </summary>
    const string Talk = "MainPanel/LowPanel/animation/toast/talk/Text";

    [Fact]
    public void FirstStartAsksPermissionThenSignsInToBookMode()
    {
        // Cold start instead of App.SignIn, so the connecting text, the permission request and the
        // background audio can be seen before the mask lifts.
        App.Start();
        Assert.True(App.Until(() => App.Find(Talk).activeInHierarchy && App.Text(Talk) == "正在努力连接服务器..."));
        Assert.True(App.Logged("android.permission.READ_PHONE_STATE|true"));
        Assert.True(App.Logged("[audio] bg"));
        // The mask over the low panel lifting marks the end of sign-in; the other tests wait on
        // the same sign.
        Assert.True(App.Until(() => !App.Find("MainPanel/LowPanel/mask").activeSelf));
        Assert.Equal(BookInfo.Type.Book, App.Game.GetCurrentBookType());
        Assert.True(App.Find("MainPanel/LowPanel/lowButtons/book/Checkmark").activeSelf);
        Assert.False(App.Find(Talk).activeInHierarchy);
        // The app's own version is logged as 100, the figure the older-server case in UpdateTests
        // compares against.
        Assert.True(App.Until(() => App.Logged("LastVersionCode:100")));
    }

    [Fact]
    public void NoNetworkShowsTheNoticeAndTheTimeoutSignsInAgain()
    {
        App.Start();
        // Going offline after start makes the connection attempt show the no-network text and play
        // noWifi.
        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.True(App.Until(() => App.Text(Talk) == "没有网络了,请连接网络..."));
        Assert.True(App.Logged("[audio] noWifi"));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Five-fold game time lets the retry timer run out within the wait, so sign-in completes
        // once the network is back.
        Time.timeScale = 5;
        Assert.True(App.Until(() => !App.Find("MainPanel/LowPanel/mask").activeSelf, 5));
    }

    [Fact]
    public void TheFormatErrorCodeSendsTheRequestAgain()
    {
        App.Start();
        // Login keeps its key in a private instance field. A different key set at run time makes
        // replies fail to decrypt, which Login reports as a format error.
        FieldInfo key = typeof(Login).GetField("AES_KEY", BindingFlags.NonPublic | BindingFlags.Instance);
        Login login = App.Find("Login").GetComponent<Login>();
        key.SetValue(login, "0123456789abcdef");
        // At least two format errors show that the request was sent again rather than dropped
        // after the first failure.
        Assert.True(App.Until(() => App.Count("数据格式错误") >= 2));
        FieldInfo belong = typeof(Timing).GetField("TimingListBelong", BindingFlags.NonPublic | BindingFlags.Instance);
        // Retries reuse one timer: the Timing group "Login" holds exactly one entry however often
        // the request repeats.
        Assert.Single(((Dictionary<string, List<TimingInfo>>)belong.GetValue(Timing.Instance))["Login"]);
        // Putting the key back lets the next retry succeed and sign-in finish.
        key.SetValue(login, "YOUR_AES_KEY_16B");
        Assert.True(App.Until(() => !App.Find("MainPanel/LowPanel/mask").activeSelf));
    }

    [Fact]
    public void ARefusedSignInShowsTheServersDesc()
    {
        // The password is set on the shared UserInfoManager before start, so the very first
        // sign-in request carries it.
        FieldInfo psw = typeof(UserInfoManager).GetField("_userPsw", BindingFlags.NonPublic | BindingFlags.Instance);
        psw.SetValue(Singleton<UserInfoManager>.Instance, "wrong");
        try
        {
            App.Start();
            // The bubble shows the text returned with the refusal, and the mask stays up, blocking
            // the panel.
            Assert.True(App.Until(() => App.Text(Talk) == "账号或密码错误"));
            Assert.True(App.Find("MainPanel/LowPanel/mask").activeSelf);
        }
        finally
        {
            // Restored in finally so the tests after this one sign in normally.
            psw.SetValue(Singleton<UserInfoManager>.Instance, "YOUR_PASSWORD");
        }
    }
}

public class UpdateTests
{
    [Fact]
    public void ANewerVersionOpensTheUpdateWindowAndTheJavaSideDownloadsIt()
    {
        // A separate server on a free port that reports 1.1.0, which is newer than the app.
        BookServer server = new BookServer(BookServer.GetFreePort(), "1.1.0");
        server.Start();
        // The app uses this server until the finally block points it back at App.Server.
        App.UseServer(server);
        try
        {
            App.SignIn();
            const string window = "MainPanel/HighPanel/UpdatePanel(Clone)/window/";
            // The update window is then the only child of HighPanel.
            Assert.True(App.Until(() => App.Find("MainPanel/HighPanel").transform.childCount == 1));
            Assert.Equal("1.1.0版本更新", App.Text(window + "title"));
            // The cloud recogniser is stopped while the window is open and runs again once the
            // window closes.
            Assert.False(Jobs.CloudRunning());
            App.Tap(window + "close");
            Assert.Equal(0, App.Find("MainPanel/HighPanel").transform.childCount);
            Assert.True(Jobs.CloudRunning());

            // Closing the window is not remembered: after a restart it opens again.
            App.Restart();
            Assert.True(App.Until(() => App.Find("MainPanel/HighPanel").transform.childCount == 1));
            App.Tap(window + "sure");
            // Tapping sure opens the server's APK path on the same port.
            Assert.True(App.Logged("OpenURL: http://127.0.0.1:" + server.Port + "/app/latest.apk"));

            // The Android side: RequestUpdate hands the URL to requestUpdateCallback, DownloadNewVersionApp uses it.
            Assert.Equal("Mono Phone", AndroidManager.Instance.GetDeviceModel());
            Assert.NotEmpty(AndroidManager.Instance.GetDeviceMacID());
            AndroidManager.Instance.RequestUpdate();
            // One second of game time lets the update request answer before the download needs its
            // URL.
            PlayerLoop.Run(1);
            string progress = null;
            AndroidManager.Instance.DownloadNewVersionApp(p => progress = p);
            // The progress callback receives text, and "100" marks the whole file received.
            Assert.True(App.Until(() => progress == "100"));
        }
        finally
        {
            // Restored before Stop so no later request goes to a stopped server.
            App.UseServer(App.Server);
            server.Stop();
        }

        // 0.11.0 is older than the app's 1.0.0, though its digits make the larger number.
        BookServer older = new BookServer(BookServer.GetFreePort(), "0.11.0");
        older.Start();
        App.UseServer(older);
        try
        {
            App.SignIn();
            // 0.11.0 is logged as 110 against the app's 100, yet no update window opens.
            Assert.True(App.Until(() => App.Logged("LastVersionCode:110")));
            Assert.Equal(0, App.Find("MainPanel/HighPanel").transform.childCount);
        }
        finally
        {
            App.UseServer(App.Server);
            older.Stop();
        }
    }
}

public class ModeTests
{
    /// <summary>
    /// Prefix of the low panel, which holds the mode buttons and the scan panels.
    /// </summary>
    const string Low = "MainPanel/LowPanel/";

    [Fact]
    public void ModeButtonsSwitchMarksPanelsAndMascotBehindAGuard()
    {
        App.SignIn();
        // The card button switches the book type and sets the checkmarks in both rows of buttons,
        // low and left.
        App.Tap(Low + "lowButtons/card");
        Assert.Equal(BookInfo.Type.Card, App.Game.GetCurrentBookType());
        Assert.True(App.Find(Low + "lowButtons/card/Checkmark").activeSelf && App.Find(Low + "leftButtons/card/Checkmark").activeSelf);
        Assert.False(App.Find(Low + "lowButtons/book/Checkmark").activeSelf || App.Find(Low + "leftButtons/book/Checkmark").activeSelf);
        Assert.True(App.Find(Low + "CardScanPanel").activeSelf && !App.Find(Low + "BookScanPanel").activeSelf);
        // The mascot's "book" armature plays the transition from book mode to card mode.
        Assert.Equal("newAnimation_HBenterYJ", Jobs.Armature("book").animation.lastAnimationName);
        Assert.True(App.Logged("[audio] cardStart"));

        // A model tap straight after a switch is ignored, because the switch guard still holds.
        App.Tap(Low + "leftButtons/model");
        Assert.Equal(BookInfo.Type.Card, App.Game.GetCurrentBookType());
        // After 0.35 s the guard has expired and the same tap switches to model mode.
        PlayerLoop.Run(0.35f);
        App.Tap(Low + "leftButtons/model");
        Assert.Equal(BookInfo.Type.Model, App.Game.GetCurrentBookType());
        Assert.True(App.Find(Low + "ModelScanPanel").activeSelf && App.Find(Low + "leftButtons/model/Checkmark").activeSelf);
        Assert.Equal("newAnimation_YJenter3D", Jobs.Armature("book").animation.lastAnimationName);

        PlayerLoop.Run(0.35f);
        // Tapping the mode already chosen does not arm the guard, since the book tap right after
        // it still switches.
        App.Tap(Low + "lowButtons/model");
        App.Tap(Low + "lowButtons/book");
        Assert.Equal(BookInfo.Type.Book, App.Game.GetCurrentBookType());

        PlayerLoop.Run(0.35f);
        // Offline, the card tap shows the NoWifi animation instead. cardStart still counts once
        // for the whole test, so no switch took place.
        Application.internetReachability = NetworkReachability.NotReachable;
        App.Tap(Low + "lowButtons/card");
        Assert.Equal(MainPanel.AnimType.NoWifi, App.Game.MainPanel.CurAnim);
        Assert.Equal(1, App.Count("[audio] cardStart"));
    }
}

public class MascotTests
{
    [Fact]
    public void ATapReactsThenIdlesAndAMinuteAloneSleeps()
    {
        App.SignIn();
        // The mascot's face armature; its last animation name tells which state the face is in.
        DragonBones.Animation face = Jobs.Armature("expression").animation;
        App.Tap("MainPanel/LowPanel/animation/Button");
        // A tap plays one of three reactions at random, so any of the three is accepted.
        Assert.Matches("^expression_fk[123]$", face.lastAnimationName);
        Assert.True(App.Logged("[audio] fk"));
        // After the reaction, the face returns to idle within the wait.
        Assert.True(App.Until(() => face.lastAnimationName == "expression_wsb", 3));
        // Forty-fold game time lets a minute without input pass within the wait, ending in the
        // sleep animation.
        Time.timeScale = 40;
        Assert.True(App.Until(() => face.lastAnimationName == "expression_sj", 5));
        Time.timeScale = 1;
        // Download progress changes the face at once, with no frame run in between.
        App.Game.MainPanel.GoDownloadProgress(0.2f);
        Assert.Equal("expression_xz", face.lastAnimationName);
    }
}

public class BookTests
{
    const string Isbn = "9787000000001";

    [Fact]
    public void ABookSeenIsDownloadedUnpackedLoadedAndItsPagePlayed()
    {
        App.SignIn();
        // A book not on the phone is downloaded with a log line, then unpacked under
        // DataPath/isbn/isbn with its config.json.
        App.ReadBook(Isbn, 2);
        Assert.True(App.Logged("没有该绘本，下载绘本"));
        Assert.True(File.Exists(Path.Combine(App.DataPath, Isbn, Isbn, "config.json")));
        Assert.Equal(Isbn, App.Game.CurBookInfo.Isbn);
        Assert.Equal(BookInfo.Type.Book, App.Game.CurBookInfo.BookType);
        // Page targets are named isbn-n. Filtering on "-" leaves out the cover target, and the
        // pages must come in order 1 to 4.
        Assert.Equal(new[] { Isbn + "-1", Isbn + "-2", Isbn + "-3", Isbn + "-4" }, Jobs.Tracker().TargetNames.Where(n => n.Contains("-")));
        Assert.True(Jobs.Tracker().IsTracking);
        // The progress bar hides once loading completes, and the book's own audio plays.
        Assert.False(App.Find("MainPanel/LowPanel/progress").activeSelf);
        Assert.True(App.Until(() => App.Logged("[audio] " + Isbn)));

        // Another cover of the open book is filtered out as the same book.
        App.See(Isbn + "_3");
        Assert.True(App.Logged("同一本书,过滤..."));
        // An id starting 230 is a card book; in book mode it is filtered and the current book
        // stays.
        App.See("2300000000001_1");
        Assert.True(App.Logged("不是当前标签种类的书，过滤..."));
        Assert.Equal(Isbn, App.Game.CurBookInfo.Isbn);
    }

    [Fact]
    public void ABookOnThePhoneLoadsFromDiskUnlessTheServerHasANewerOne()
    {
        App.SignIn();
        App.ReadBook(Isbn);
        // Restarting loads the downloaded book's cover target, isbn_0, into the local tracker.
        Jobs.SignInAgain();
        Assert.True(App.Until(() => Jobs.Tracker().TargetNames.Contains(Isbn + "_0")));
        App.ReadBook(Isbn);
        // When the server reports the same version, the local images load without a download.
        Assert.True(App.Logged("当前绘本没有新版本，加载本地识别图"));

        // A newer version on the server makes the next read download again and store version 2.
        App.Server.SetVersion(Isbn, 2);
        try
        {
            Jobs.SignInAgain();
            App.ReadBook(Isbn);
            Assert.True(App.Logged("当前绘本有新版本：2"));
            Assert.Equal(2, Singleton<UserInfoManager>.Instance.GetBookVersion(Isbn));
        }
        finally
        {
            // Reset in finally so other tests see version 1.
            App.Server.SetVersion(Isbn, 1);
        }

        Jobs.SignInAgain();
        // Offline, the local images are used without asking the server.
        Application.internetReachability = NetworkReachability.NotReachable;
        App.ReadBook(Isbn);
        Assert.True(App.Logged("当前没有网络，加载本地识别图"));
    }

    [Fact]
    public void ACutOffDownloadResumesTrackingAndABookWithoutItsConfigIsFetchedAgain()
    {
        App.SignIn();
        // Cuts the network as soon as the download begins, so the download fails partway.
        Application.LogCallback cutOff = (text, stack, type) =>
        {
            if (text == "没有该绘本，下载绘本")
            {
                Application.internetReachability = NetworkReachability.NotReachable;
            }
        };
        Application.logMessageReceived += cutOff;
        try
        {
            App.See(Isbn + "_1");
            Assert.True(App.Until(() => App.Logged("www download error")));
            // After the failed download the cloud recogniser runs again, and no partial book
            // folder remains.
            Assert.True(App.Until(() => Jobs.CloudRunning(), 1));
            Assert.False(Directory.Exists(Path.Combine(App.DataPath, Isbn)));
        }
        finally
        {
            // Removed in finally so later downloads are not cut off.
            Application.logMessageReceived -= cutOff;
        }

        Jobs.SignInAgain();
        App.ReadBook(Isbn);
        string config = Path.Combine(App.DataPath, Isbn, Isbn, "config.json");
        // A book folder without its config is reported as a config error and downloaded again,
        // which restores config.json.
        File.Delete(config);
        Jobs.SignInAgain();
        App.ReadBook(Isbn);
        Assert.True(App.Logged("该书籍jsonp配置表存在错误！"));
        Assert.True(File.Exists(config));
    }

    [Fact]
    public void APageSeenPlaysItsSegmentWhileTheMascotReads()
    {
        App.SignIn();
        App.ReadBook(Isbn);
        DragonBones.Animation face = Jobs.Armature("expression").animation;
        // Waits for idle first, so the next face change can only come from the page.
        Assert.True(App.Until(() => face.lastAnimationName == "expression_wsb", 3));
        // A page target sets the current data id. The face then reads (fy), plays ds, and returns
        // to idle.
        App.See(Isbn + "-3");
        Assert.Equal(Isbn + "-3", App.Game.CurDataId);
        Assert.Equal("expression_fy", face.lastAnimationName);
        Assert.True(App.Until(() => face.lastAnimationName == "expression_ds", 2));
        Assert.True(App.Until(() => face.lastAnimationName == "expression_wsb", 3));
    }

    [Fact]
    public void ACardPageShowsItsPicturesAndAnimatesEachRepeat()
    {
        App.SignIn();
        // Card mode is chosen first, so the 230 book is accepted rather than filtered.
        App.Tap("MainPanel/LowPanel/lowButtons/card");
        App.ReadBook("2300000000001", 2);
        const string pic = "MainPanel/LowPanel/CardScanPanel/pic/";
        Assert.True(App.Until(() => App.Find(pic + "leftPic").activeInHierarchy && App.Find(pic + "rightPic").activeInHierarchy));
        // Card pages hide the mascot and show the two pictures under a top picture whose sprite is
        // named card.
        Assert.False(App.Find("MainPanel/LowPanel/animation").activeSelf);
        Assert.Equal("card", App.Find(pic + "bg/topPic").GetComponent<Image>().sprite.name);
        // The page audio is expected three times, and the left picture grows past 1.2 of its size
        // while it animates.
        Assert.True(App.Until(() => App.Count("[audio] 2300000000001") == 3, 6));
        Transform left = App.Find(pic + "leftPic").transform;
        Assert.True(App.Until(() => left.localScale.x > 1.2f, 2));

        // Another card book seen mid-animation stops it at the cards' own size.
        Transform right = App.Find(pic + "rightPic").transform;
        App.See("2300000000002_1");
        Assert.Equal(1, left.localScale.x);
        // Neither picture leaves scale 1 for 1.5 s afterwards, so the stopped animation does not
        // restart.
        Assert.False(App.Until(() => left.localScale.x != 1 || right.localScale.x != 1, 1.5f));
    }

    [Fact]
    public void ADownloadedBooksCoverSeenSwitchesToThatBook()
    {
        App.SignIn();
        // Two books are downloaded, and the second becomes current.
        App.ReadBook(Isbn);
        App.ReadBook("9787000000002");
        // The first book's cover is now in the local tracker, so seeing it switches back without a
        // download.
        App.See(Isbn + "_0");
        Assert.True(App.Logged("本地识别到换书了！======>" + Isbn + "_0"));
        Assert.True(App.Until(() => App.Game.CurBookInfo.Isbn == Isbn));
    }
}

public class TrialTests
{
    [Fact]
    public void AFourthNewBookOpensTheActivationPanelWhichTheServerRefuses()
    {
        App.SignIn();
        // The first book read is stored as a free book; the two entries added next make three.
        App.ReadBook("9787000000001");
        UserInfoManager user = Singleton<UserInfoManager>.Instance;
        Assert.Equal(new[] { "9787000000001" }, user.GetReadFreeBookIsbn());
        user.SetReadFreeBookIsbn("9787000000002");
        user.SetReadFreeBookIsbn("9787000000003");
        // A fourth new book opens the activation panel instead of downloading, and the low panel
        // hides.
        App.See("9787000000004_1");
        const string panel = "MainPanel/HighPanel/QRScanPanel(Clone)";
        Assert.True(App.Until(() => App.Find("MainPanel/HighPanel").transform.Find("QRScanPanel(Clone)") != null));
        Assert.False(App.Find("MainPanel/LowPanel").activeSelf);
        Assert.False(Directory.Exists(Path.Combine(App.DataPath, "9787000000004")));

        // Phone.Scan passes a code to the panel. The server refuses it, the toast says so, and the
        // activation flag is not set to 1.
        Phone.Scan("CODE-1234");
        Assert.True(App.Until(() => App.Text(panel + "/toast/Text") == "激活码无效"));
        Assert.NotEqual(1, PlayerPrefs.GetInt(Constant.BOOK_ACTIVE_KEY));
        // Back removes the panel, shows the low panel again, clears IsWidnows and restarts the
        // cloud recogniser.
        App.Tap(panel + "/back");
        Assert.Equal(0, App.Find("MainPanel/HighPanel").transform.childCount);
        Assert.True(App.Find("MainPanel/LowPanel").activeSelf);
        Assert.False(App.Game.MainPanel.IsWidnows);
        Assert.True(Jobs.CloudRunning());
    }

    [Fact]
    public void AnActivatedPhoneReadsAFourthBook()
    {
        App.SignIn();
        // With the activation flag at 1, three free books already read do not block a fourth.
        PlayerPrefs.SetInt(Constant.BOOK_ACTIVE_KEY, 1);
        foreach (string isbn in new[] { "9787000000001", "9787000000002", "9787000000003" })
        {
            Singleton<UserInfoManager>.Instance.SetReadFreeBookIsbn(isbn);
        }
        App.ReadBook("9787000000004");
    }
}

public class BookIndexTests
{
    [Fact]
    public void OnlyTheNewestBooksStayOnThePhone()
    {
        UserInfoManager user = Singleton<UserInfoManager>.Instance;
        // Only two books may stay on the phone; the limit is reset to 50 in finally.
        user.MaxNum_BookDownloadedLimit = 2;
        try
        {
            App.SignIn();
            App.ReadBook("9787000000001");
            App.ReadBook("9787000000002");
            App.ReadBook("9787000000003");
            // The list holds the newest book first. The third download pushes out the first, and
            // that book's folder and cover target are removed.
            Assert.Equal(new[] { "9787000000003", "9787000000002" }, user.GetDownloadedBookList());
            Assert.False(Directory.Exists(Path.Combine(App.DataPath, "9787000000001")));
            Assert.True(Directory.Exists(Path.Combine(App.DataPath, "9787000000002")));
            Assert.DoesNotContain("9787000000001_0", Jobs.Tracker().TargetNames);
            Assert.Contains("9787000000003_0", Jobs.Tracker().TargetNames);
        }
        finally
        {
            user.MaxNum_BookDownloadedLimit = 50;
        }
    }
}

public class ModelTests
{
    const string Book = "2210000000001";

    /// <summary>
    /// Signs in, switches to model mode and reads the model book, then returns the scan panel's
    /// ModelPanel.
    /// </summary>
    static ModelPanel SignInToModels()
    {
        App.SignIn();
        App.Tap("MainPanel/LowPanel/lowButtons/model");
        App.ReadBook(Book, 1);
        return App.Find("MainPanel/LowPanel/ModelScanPanel").GetComponent<ModelPanel>();
    }

    [Fact]
    public void ACardShowsItsModelWithTonedPinyinAndFollowsGestures()
    {
        ModelPanel panel = SignInToModels();
        Assert.True(panel.GoScan.activeSelf);
        Assert.False(panel.GoModel.activeSelf);

        // Two cards are shown in turn; the last one seen wins, so the apple model (_2) appears.
        App.See(Book + "-3");
        App.See(Book + "-2");
        Transform model = panel.GoModel.transform.Find(Book + "_2(Clone)");
        PlayerLoop.Run(0.2f);
        // The apple row is type 0, which does not enter its "anim" state on its own.
        Assert.False(model.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("anim"));
        Assert.True(panel.GoModel.activeSelf && !panel.GoScan.activeSelf);
        Assert.Equal(new Vector3(0, 30, 0), model.localPosition);
        Assert.Equal(Vector3.one * 120, model.localScale);
        Transform cn = panel.GoModel.transform.Find("text/word(Clone)/cn(Clone)");
        Assert.Equal("苹", cn.GetComponent<Text>().text);
        // The character and its toned pinyin come from the apple row's spell.
        Assert.Equal("píng", cn.Find("spell").GetComponent<Text>().text);

        // Two fingers 200 px apart end 2200 px apart, and the scale is expected to double from 120
        // to 240.
        Jobs.Fingers(new Vector2(400, 900), new Vector2(600, 900), new Vector2(-1000, 0));
        Assert.Equal(Vector3.one * 240, model.localScale);
        // Fingers 400 px apart end 20 px apart; the expected scale is 60.
        Jobs.Fingers(new Vector2(300, 900), new Vector2(700, 900), new Vector2(190, 0));
        Assert.Equal(Vector3.one * 60, model.localScale);
        float yaw = model.localEulerAngles.y;
        // One finger moves 100 px. The yaw change is brought into 0..360 by adding 720 and taking
        // the remainder. It must equal 300, meaning 60 degrees back, to one decimal.
        Jobs.Fingers(new Vector2(500, 900), null, new Vector2(100, 0));
        Assert.Equal(300, (model.localEulerAngles.y - yaw + 720) % 360, 1);
    }

    [Fact]
    public void ALinkedTypeOneModelAnimatesThenSwapsAndTestStepsThroughModels()
    {
        ModelPanel panel = SignInToModels();
        // The panda row is type 1 and linked to _4: the panda appears within a second while its
        // linked model stays hidden.
        App.See(Book + "-3");
        Transform model = panel.GoModel.transform.Find(Book + "_3(Clone)");
        Transform linked = panel.GoModel.transform.Find(Book + "_4(Clone)");
        Assert.False(model.gameObject.activeSelf);
        Assert.True(App.Until(() => model.gameObject.activeSelf, 1));
        Assert.False(linked.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 30, 0), model.localPosition);
        Assert.Equal(Vector3.one * 96, model.localScale);

        Time.timeScale = 5;
        // At five-fold time the panda's animation ends and the panda hides, while the word text
        // still reads 熊.
        Assert.True(App.Until(() => !model.gameObject.activeSelf, 3));
        Assert.Equal("熊", panel.GoModel.transform.Find("text/word(Clone)/cn(Clone)").GetComponent<Text>().text);
        // The animation button then shows the linked model and plays its "anim" state.
        App.Tap("MainPanel/LowPanel/ModelScanPanel/anim_bt");
        Assert.True(linked.gameObject.activeSelf);
        Assert.True(linked.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("anim"));

        // Another page of the book brings back the scan view.
        App.See(Book + "-1");
        Assert.True(panel.GoScan.activeSelf);
        // An unknown card id is logged as not found; TestDown then steps to the apple model.
        panel.Found(Book + "_9");
        Assert.True(App.Logged("找不到该卡片数据————————" + Book + "_9"));
        panel.TestDown();
        Transform apple = panel.GoModel.transform.Find(Book + "_2(Clone)");
        Assert.NotNull(apple);

        // An unknown card leaves the shown model working.
        panel.Found(Book + "_9");
        App.Tap("MainPanel/LowPanel/ModelScanPanel/anim_bt");
        Assert.True(apple.GetChild(0).GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("anim"));
    }
}

public class ScreenshotTests
{
    const string Panel = "MainPanel/HighPanel/SearchPanel(Clone)/ScreenShot/";

    [Fact]
    public void TheSearchPanelSavesAPictureAndBackResumesTracking()
    {
        App.SignIn();
        App.Tap("MainPanel/LowPanel/BookScanPanel/searchButtons/search");
        // Portrait uses the por layout, and opening search stops both the cloud recogniser and
        // local tracking.
        Assert.True(App.Find(Panel + "por").activeSelf && !App.Find(Panel + "land").activeSelf);
        Assert.False(Jobs.CloudRunning() || Jobs.Tracker().IsTracking);
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // One frame lets the panel notice the new orientation and switch to the land layout.
        PlayerLoop.Frame();
        Assert.True(App.Find(Panel + "land").activeSelf && !App.Find(Panel + "por").activeSelf);

        App.Tap(Panel + "land/save");
        // Save and back are hidden during the save, so the picture holds no buttons; they come
        // back afterwards.
        Assert.False(App.Find(Panel + "land/save").activeSelf || App.Find(Panel + "land/back").activeSelf);
        Assert.True(App.Until(() => App.Logged("saveAlbum:")));
        string jpg = Directory.GetFiles(Path.Combine(App.DataPath, "ScreenShots"), "*.jpg").Single();
        // Exactly one file is written, and its first two bytes are the JPEG start marker.
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpg).Take(2));
        Assert.True(App.Until(() => App.Find(Panel + "land/save").activeSelf, 2));

        App.Tap(Panel + "land/back");
        // Back removes the panel, restarts cloud and local tracking, and clears IsWidnows.
        Assert.Equal(0, App.Find("MainPanel/HighPanel").transform.childCount);
        Assert.True(Jobs.CloudRunning() && Jobs.Tracker().IsTracking);
        Assert.False(App.Game.MainPanel.IsWidnows);

        App.Tap("MainPanel/LowPanel/BookScanPanel/searchButtons/landSearch");
        // If a download progress is showing, back leaves the cloud recogniser stopped.
        App.Game.MainPanel.ShowProgress(30);
        App.Tap(Panel + "land/back");
        Assert.False(Jobs.CloudRunning());
    }
}

public class BarcodeTests
{
    /// <summary>
    /// Signs in, points the camera at a test picture and taps scan. The scanner closes by itself
    /// once the tip shows, and the tip text is returned.
    /// </summary>
    static string Scan(string picture)
    {
        App.SignIn();
        WebCamTexture.Picture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", picture);
        App.Tap("BookCityPanel/city/scan");
        Assert.True(App.Find("BookCityPanel/scanner").activeSelf && !App.Find("BookCityPanel/city").activeSelf);
        Assert.True(App.Until(() => App.Find("BookCityPanel/tip").activeSelf));
        Assert.False(App.Find("BookCityPanel/scanner").activeSelf);
        Assert.True(App.Find("BookCityPanel/city").activeSelf);
        return App.Text("BookCityPanel/tip");
    }

    [Fact]
    public void ABarcodeOfABookInTheCatalogueIsFound()
    {
        Assert.Equal("找到这本书了，放心阅读吧！", Scan("isbn-9787000000001.png"));
    }

    [Fact]
    public void ABarcodeOfAnotherBookIsNotYetSupportedAndBackReturns()
    {
        Assert.Equal("还不能识别这本书，已经将此数据发送给官方，并会尽快支持。", Scan("isbn-9787111111115.png"));
        // The next book scanned gets its own answer, not the last one's.
        WebCamTexture.Picture = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "isbn-9787000000001.png");
        App.Tap("BookCityPanel/city/scan");
        Assert.True(App.Until(() => App.Text("BookCityPanel/tip") == "找到这本书了，放心阅读吧！"));
        // Scan followed by back closes the scanner by hand, before any code is read.
        App.Tap("BookCityPanel/city/scan");
        App.Tap("BookCityPanel/scanner/back");
        Assert.True(App.Find("BookCityPanel/city").activeSelf && !App.Find("BookCityPanel/scanner").activeSelf);

        // Offline no reply comes: the code read is checked once, not every frame.
        Application.internetReachability = NetworkReachability.NotReachable;
        App.Tap("BookCityPanel/city/scan");
        // Offline, the code read gets no reply, and only one request error is logged over 2.5 s.
        PlayerLoop.Run(2.5f);
        Assert.Equal(1, App.Count("www http request error"));
    }
}

public class NetworkTests
{
    [Fact]
    public void TheHeartbeatShowsNoWifiOfflineAndRestoresTheModeOnline()
    {
        App.SignIn();
        App.Tap("MainPanel/LowPanel/lowButtons/card");
        Application.internetReachability = NetworkReachability.NotReachable;
        Time.timeScale = 10;
        // At ten-fold time the heartbeat notices the loss within the wait, logs it and shows
        // NoWifi.
        Assert.True(App.Until(() => App.Game.MainPanel.CurAnim == MainPanel.AnimType.NoWifi, 2));
        Assert.True(App.Logged("检测网络心跳不正常...已断开"));
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        // Once back online, the card mode's idle animation and its panel return, not book mode's.
        Assert.True(App.Until(() => App.Game.MainPanel.CurAnim == MainPanel.AnimType.IdleCard, 2));
        Assert.True(App.Find("MainPanel/LowPanel/CardScanPanel").activeSelf);
    }

    [Fact]
    public void PauseStopsTheHeartbeatAndTheAREngineAndResumeRestoresThem()
    {
        App.SignIn();
        Time.timeScale = 10;
        // Pausing stops the AR engine and the heartbeat; the heartbeat log count does not change
        // over a second.
        PlayerLoop.Pause(true);
        Assert.True(EasyAR.Engine.Paused);
        int beats = App.Count("检测网络心跳");
        PlayerLoop.Run(1);
        Assert.Equal(beats, App.Count("检测网络心跳"));

        Application.internetReachability = NetworkReachability.NotReachable;
        // Resuming while offline shows NoWifi at once and restarts the cloud recogniser. Once
        // online, a good heartbeat brings back book idle.
        PlayerLoop.Pause(false);
        Assert.False(EasyAR.Engine.Paused);
        Assert.Equal(MainPanel.AnimType.NoWifi, App.Game.MainPanel.CurAnim);
        Assert.True(Jobs.CloudRunning());
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        Assert.True(App.Until(() => App.Count("检测网络心跳正常") > 0 && App.Game.MainPanel.CurAnim == MainPanel.AnimType.IdleBook, 2));
    }

    [Fact]
    public void ReconnectMakesTheCloudRecogniserAgainUnderEasyAR()
    {
        App.SignIn();
        EasyCloudTargetBehaviour old = App.Game.CloudTarget;
        // ReconnectCloud destroys the old cloud target; after the frame, Unity's overloaded ==
        // reports the destroyed object as null.
        App.Game.StartCoroutine(App.Game.ReconnectCloud());
        PlayerLoop.Frame();
        Assert.True(old == null);
        Assert.True(App.Until(() => UnityEngine.Object.FindObjectOfType<EasyCloudTargetBehaviour>() != null, 3));
        // The new target is created under the EasyAR object and, once tracking, reports cloud
        // hits.
        Assert.Equal("EasyAR", App.Game.CloudTarget.transform.parent.name);
        App.Game.CloudTarget.StartTrack();
        App.See("9787000000001_1");
        Assert.True(App.Logged("cloud found 9787000000001_1"));
    }
}

public class OralTests
{
    [Fact]
    public void ARecordingIsPlayedBackAndScored()
    {
        App.SignIn();
        // The recorder is added to a new object rather than found in the scene.
        OralEnglishTesting oral = new GameObject("OralEnglishTesting").AddComponent<OralEnglishTesting>();
        oral.StartRecord();
        Assert.True(Microphone.IsRecording(null));
        oral.StopRecord();
        Assert.False(Microphone.IsRecording(null));
        // The second AudioSource on AudioManager holds the recording played back, 3 × 16000
        // samples long.
        AudioClip played = UnitySingleton<AudioManager>.Instance.gameObject.GetComponents<AudioSource>()[1].clip;
        Assert.Equal(3 * 16000, played.samples);
        // Scoring sends the recording, and the test ends when a reply containing a "score" key is
        // logged.
        oral.WordSpokenTest();
        Assert.True(App.Until(() => App.Logged("\"score\"")));
    }
}

static class Jobs
{
    /// <summary>
    /// Takes the first CloudRecognizerBehaviour found in the scene and reads its IsRunning flag.
    /// </summary>
    public static bool CloudRunning()
    {
        return UnityEngine.Object.FindObjectOfType<CloudRecognizerBehaviour>().IsRunning;
    }

    public static ImageTrackerBehaviour Tracker()
    {
        return App.Find("EasyAR/LocalImageTracker").GetComponent<ImageTrackerBehaviour>();
    }

    public static UnityArmatureComponent Armature(string name)
    {
        return App.Find("MainPanel/LowPanel/animation/" + name).GetComponent<UnityArmatureComponent>();
    }

    /// <summary>
    /// Restarts and waits for the mask to lift, as at first sign-in.
    /// </summary>
    public static void SignInAgain()
    {
        App.Restart();
        Assert.True(App.Until(() => !App.Find("MainPanel/LowPanel/mask").activeSelf));
    }

    /// <summary>One or two fingers down, then moved by move (the second one the other way), then lifted.</summary>
    public static void Fingers(Vector2 first, Vector2? second, Vector2 move)
    {
        Touch[] down = Touches(first, second, Vector2.zero, TouchPhase.Began);
        Input.SetTouches(down);
        PlayerLoop.Frame();
        // Subtracting from a null Vector2? gives null, so a one-finger gesture stays one finger in
        // the moved frame.
        Input.SetTouches(Touches(first + move, second - move, move, TouchPhase.Moved));
        PlayerLoop.Frame();
        // An empty touch set lifts every finger on the third frame.
        Input.SetTouches();
        PlayerLoop.Frame();
    }

    static Touch[] Touches(Vector2 first, Vector2? second, Vector2 delta, TouchPhase phase)
    {
        // Both fingers share the phase; the second finger's delta is the first one's reversed.
        Touch one = new Touch { fingerId = 0, position = first, deltaPosition = delta, phase = phase };
        if (second == null)
        {
            return new[] { one };
        }
        return new[] { one, new Touch { fingerId = 1, position = second.Value, deltaPosition = delta * -1, phase = phase } };
    }
}
