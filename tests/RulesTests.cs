/*
 * Tests single rules in isolation. They cover Timing's keyed and grouped timers under faster game
 * time, UserInfoManager's lists and book versions in PlayerPrefs, and ModelPanel's pinyin and
 * model rows. They also cover the progress bar's two halves, how an id's prefix picks a mode in
 * cloud recognition, MyUtils' AES, and WWWUtils' reply code and failure path. Tests that need an
 * empty store clear PlayerPrefs first; the others start or sign in through App.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using LitJson;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TimingRules
{
    /// <summary>
    /// Advances game time in 0.05 s steps until Time.time reaches the goal, so a check may come up
    /// to one step late but never early.
    /// </summary>
    static void RunUntil(float gameTime)
    {
        while (Time.time < gameTime) PlayerLoop.Run(0.05f);
    }

    [Fact]
    public void TimerFiresOnceAfterItsTime()
    {
        // Reset plus ten-fold time lets a 2 s timer fire within a fraction of a real second.
        PlayerLoop.Reset();
        Time.timeScale = 10;
        float start = Time.time, firedAt = -1;
        int fired = 0;
        Timing.Instance.AddTimingEvent("once", 2, () => { fired++; firedAt = Time.time; });
        RunUntil(start + 5);
        Assert.Equal(1, fired);
        // 1.98 allows for float rounding while still ruling out an early fire.
        Assert.True(firedAt - start >= 1.98f, "not before its time: " + (firedAt - start));
    }

    [Fact]
    public void SameKeyReplacesTheOldTimer()
    {
        PlayerLoop.Reset();
        Time.timeScale = 10;
        float start = Time.time, newAt = -1;
        int old = 0, now = 0;
        Timing.Instance.AddTimingEvent("key", 0.5f, () => old++);
        // A second add with the same key drops the 0.5 s callback, so only the new 2 s timer
        // fires.
        Timing.Instance.AddTimingEvent("key", 2, () => { now++; newAt = Time.time; });
        RunUntil(start + 4);
        Assert.Equal(0, old);
        Assert.Equal(1, now);
        Assert.True(newAt - start >= 1.98f, "fired at the new time, not the old one: " + (newAt - start));

        // A callback may add its own key again.
        int again = 0;
        Action repeat = null;
        // A callback may add its own key again; the chain stops itself after the second run.
        repeat = () => { if (++again < 2) Timing.Instance.AddTimingEvent("again", 0.5f, repeat); };
        Timing.Instance.AddTimingEvent("again", 0.5f, repeat);
        RunUntil(Time.time + 3);
        Assert.Equal(2, again);
    }

    [Fact]
    public void RemovingAGroupRemovesOnlyItsTimers()
    {
        PlayerLoop.Reset();
        Time.timeScale = 10;
        string fired = "";
        // The last argument names the group; "none" is added without one.
        Timing.Instance.AddTimingEvent("a1", 0.5f, () => fired += "a1 ", "A");
        Timing.Instance.AddTimingEvent("a2", 1, () => fired += "a2 ", "A");
        Timing.Instance.AddTimingEvent("b", 0.5f, () => fired += "b ", "B");
        Timing.Instance.AddTimingEvent("none", 1, () => fired += "none ");
        // Only group A is removed: b fires at 0.5 s and none at 1 s, in that order.
        Timing.Instance.RemoveTimingEventsByBelong("A");
        RunUntil(Time.time + 2);
        Assert.Equal("b none ", fired);
    }
}

public class UserInfoRules
{
    static UserInfoManager User { get { return Singleton<UserInfoManager>.Instance; } }

    [Fact]
    public void FreeTrialListIsNullWhenEmptyAndAppendsWithBars()
    {
        // With the store cleared, an empty list reads as null rather than an empty array.
        PlayerPrefs.DeleteAll();
        Assert.Null(User.GetReadFreeBookIsbn());
        User.SetReadFreeBookIsbn("9787000000001");
        User.SetReadFreeBookIsbn("9787000000002");
        // Duplicates are kept; each call appends with a bar, in call order.
        User.SetReadFreeBookIsbn("9787000000001");
        Assert.Equal(new[] { "9787000000001", "9787000000002", "9787000000001" }, User.GetReadFreeBookIsbn());
        Assert.Equal("9787000000001|9787000000002|9787000000001", PlayerPrefs.GetString(Constant.READ_BOOK_FREE_ISBN));
    }

    [Fact]
    public void DownloadedListIgnoresEmpty()
    {
        PlayerPrefs.DeleteAll();
        Assert.Null(User.GetDownloadedBookList());
        User.SetDownloadedBookList("9787000000002|9787000000001");
        // Empty and null are ignored and leave the stored list unchanged.
        User.SetDownloadedBookList("");
        User.SetDownloadedBookList(null);
        Assert.Equal(new[] { "9787000000002", "9787000000001" }, User.GetDownloadedBookList());
    }

    [Fact]
    public void BookVersionDropsTheVAndKeepsTheOldOnABadOne()
    {
        PlayerPrefs.DeleteAll();
        // An ISBN never stored reads as 0.
        Assert.Equal(0, User.GetBookVersion("9787000000001"));
        // The leading V is dropped, and "12" is stored under the ISBN itself as the key.
        User.SetBookVersion("9787000000001", "V12");
        Assert.Equal(12, User.GetBookVersion("9787000000001"));
        Assert.Equal("12", PlayerPrefs.GetString("9787000000001"));
        // "V1.3" is not an integer, so version 12 is kept.
        User.SetBookVersion("9787000000001", "V1.3");
        Assert.Equal(12, User.GetBookVersion("9787000000001"));
        User.SetBookVersion("9787000000001", "13");
        Assert.Equal(13, User.GetBookVersion("9787000000001"));
    }

    [Fact]
    public void StoredListsAndVersionsSurviveARestart()
    {
        App.Start();
        User.SetReadFreeBookIsbn("9787000000001");
        User.SetDownloadedBookList("9787000000001");
        User.SetBookVersion("9787000000001", "V3");
        // After a restart the values are read back from PlayerPrefs.
        App.Restart();
        PlayerLoop.Run(0.2f);
        Assert.Equal(new[] { "9787000000001" }, User.GetReadFreeBookIsbn());
        Assert.Equal(new[] { "9787000000001" }, User.GetDownloadedBookList());
        Assert.Equal(3, User.GetBookVersion("9787000000001"));
    }
}

public class SpellAndModelConfigRules
{
    static ModelPanel Panel()
    {
        App.Start();
        GameObject go = App.Find("MainPanel/LowPanel/ModelScanPanel");
        // The model panel is inactive outside model mode; it is switched on so it loads its rows.
        go.SetActive(true);
        return go.GetComponent<ModelPanel>();
    }

    [Fact]
    public void ChineseSpellSplitsInitialMedialAndTonedFinal()
    {
        ModelPanel panel = Panel();
        // The tone digit becomes a mark on the final: hao3 gives h and ǎo.
        Assert.Equal(new[] { "h", "ǎo" }, panel.GetChineseSpell("hao3"));
        // A medial i is split off the final: xiong2 gives x, i and óng.
        Assert.Equal(new[] { "x", "i", "óng" }, panel.GetChineseSpell("xiong2"));
        Assert.Equal(new[] { "p", "íng" }, panel.GetChineseSpell("ping2"));
        Assert.Equal(new[] { "zh", "ú" }, panel.GetChineseSpell("zhu2"));
        // With no initial only the final is returned, and tone 0 leaves the final unmarked.
        Assert.Equal(new[] { "ā" }, panel.GetChineseSpell("a1"));
        Assert.Equal(new[] { "z", "i" }, panel.GetChineseSpell("zi0"));
    }

    [Fact]
    public void ModelRowsAreParsed()
    {
        ModelPanel panel = Panel();
        ModelInfo panda = panel.GetModelInfoByIsbn("2210000000001_3");
        Assert.Equal(new[] { "熊猫" }, panda.Chinese);
        // Panda is type 1, linked to _4, with two toned syllables in its first spell entry.
        Assert.Equal(1, panda.Type);
        Assert.Equal(1, panda.AnimType);
        Assert.Equal(new Vector3(0, 10, 0), panda.Pos);
        Assert.Equal(new Vector3(0, -120, 0), panda.Rotation);
        Assert.Equal(120, panda.Scale);
        Assert.Equal("2210000000001_4", panda.Connect);
        Assert.Equal(new[] { "xióng", "māo" }, panda.Spell[0]);

        ModelInfo apple = panel.GetModelInfoByLetter("2210000000001_2");
        // The apple row has no position, scale or link, so these stay at zero and null.
        Assert.Equal(0, apple.Type);
        Assert.Equal(Vector3.zero, apple.Pos);
        Assert.Equal(0, apple.Scale);
        Assert.Null(apple.Connect);
        Assert.Equal(new[] { "píng", "guǒ" }, apple.Spell[0]);

        // Both lookups return the same ModelInfo for the linked id, and both return null for an
        // unknown id.
        Assert.Same(panel.GetModelInfoByLetter(panda.Connect), panel.GetModelInfoByIsbn("2210000000001_4"));
        Assert.Null(panel.GetModelInfoByIsbn("2210000000001_9"));
        Assert.Null(panel.GetModelInfoByLetter("2210000000001_9"));
    }
}

public class ProgressRules
{
    [Fact]
    public void DownloadFillsTheFirstHalfAndImagesTheSecond()
    {
        App.Start();
        MainPanel main = App.Game.MainPanel;
        GameObject bar = App.Find("MainPanel/LowPanel/progress");
        RectTransform go = bar.transform.Find("go").GetComponent<RectTransform>();

        // Download fills the first half: 0.37 of it is 18.5 points, shown as 18%. The bar is 3.5
        // wide per point and 35 high.
        main.GoDownloadProgress(0.37f);
        Assert.True(bar.activeSelf);
        Assert.Equal("18%", App.Text("MainPanel/LowPanel/progress/Text"));
        Assert.Equal(new Vector2(3.5f * 18, 35), go.sizeDelta);

        // Image loading fills the second half: 60 becomes 50 + 60 / 2 = 80%.
        main.GoLoadImgProgress(60);
        Assert.Equal("80%", App.Text("MainPanel/LowPanel/progress/Text"));
        Assert.Equal(new Vector2(3.5f * 80, 35), go.sizeDelta);

        // At 100 the bar hides.
        main.GoLoadImgProgress(100);
        Assert.False(bar.activeSelf);

        // After the bar has hidden, 40 shows it again at 40% rather than 70%.
        main.GoLoadImgProgress(40);
        Assert.True(bar.activeSelf);
        Assert.Equal("40%", App.Text("MainPanel/LowPanel/progress/Text"));
        Assert.Equal(new Vector2(3.5f * 40, 35), go.sizeDelta);
    }
}

public class BookTypeRules
{
    [Fact]
    public void IsbnPrefixPicksTheModeInCloudFound()
    {
        App.SignIn();
        // ButtonLight index 1 glows for a card book and index 2 for a model book.
        Image[] light = App.Game.MainPanel.ButtonLight;
        Assert.True(App.Until(() => App.Find("EasyAR/CloudRecognizer").GetComponent<EasyAR.CloudRecognizerBehaviour>().IsRunning), "cloud running");

        // In book mode a card id (230…) is filtered with a log line and lights the card button.
        App.See("2300000000001_1");
        Assert.True(App.Until(() => light[1].color.a > 0, 2), "card glow");
        Assert.Equal(0, light[2].color.a);
        Assert.Equal(1, App.Count("不是当前标签种类的书"));

        // A model id (221…) is filtered the same way and lights the model button.
        App.See("2210000000001_1");
        Assert.True(App.Until(() => light[2].color.a > 0, 2), "model glow");
        Assert.Equal(2, App.Count("不是当前标签种类的书"));

        // A book id (978…) is accepted, so the filter count stays at 2.
        App.See("9787000000001_1");
        Assert.True(App.Logged("cloud found 9787000000001_1"), "book taken");
        Assert.Equal(2, App.Count("不是当前标签种类的书"));
    }
}

public class AesRules
{
    const string Key = "YOUR_AES_KEY_16B";

    [Fact]
    public void EncryptIsAes128EcbPkcs7InBase64AndDecryptUndoesIt()
    {
        // Round trip on text that mixes Chinese and ASCII.
        Assert.Equal("美致智慧伴读 demo", MyUtils.AESDecrypt(MyUtils.AESEncrypt("美致智慧伴读 demo", Key), Key));

        using (Aes aes = Aes.Create())
        {
            // 16 UTF-8 bytes make a 128-bit AES key; ECB with PKCS7 and Base64 output must match
            // MyUtils' text exactly.
            aes.Key = Encoding.UTF8.GetBytes(Key);
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            byte[] plain = Encoding.UTF8.GetBytes("demo_user");
            string expected = Convert.ToBase64String(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length));
            Assert.Equal(expected, MyUtils.AESEncrypt("demo_user", Key));
        }
    }
}

public class HttpCodeRules
{
    static WWWForm IsbnForm()
    {
        WWWForm form = new WWWForm();
        form.AddField("isbn", "9787000000001");
        return form;
    }

    [Fact]
    public void ReplyCodeIsReadAsAnInt()
    {
        App.Start();
        int code = 0;
        JsonData reply = null;
        // The reply code reaches the callback as an int; this request is expected to return 1000
        // for this ISBN.
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_CHECK_BOOK_EXIST, IsbnForm(), (c, json) => { code = c; reply = json; });
        Assert.True(App.Until(() => reply != null, 5), "reply");
        Assert.Equal(1000, code);
    }

    [Fact]
    public void NetworkFailureNeverCallsBackAndTellsTheUser()
    {
        App.SignIn();
        // Removing the GameManager group stops its timers, so only the requests below change the
        // panel.
        Timing.Instance.RemoveTimingEventsByBelong("GameManager");
        UserInfoManager user = Singleton<UserInfoManager>.Instance;
        string token = user.UserToken;
        bool called = false;
        Application.internetReachability = NetworkReachability.NotReachable;
        Assert.False(App.Find("MainPanel/LowPanel/animation/toast/talk").activeSelf, "connect text cleared at sign-in");

        // With an empty token the failure shows the connect text but not the NoWifi animation.
        user.UserToken = string.Empty;
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_CHECK_BOOK_EXIST, IsbnForm(), (c, json) => called = true);
        PlayerLoop.Run(0.1f);
        Assert.True(App.Find("MainPanel/LowPanel/animation/toast/talk").activeSelf, "connect text shown");
        Assert.Equal("没有网络了,请连接网络...", App.Text("MainPanel/LowPanel/animation/toast/talk/Text"));
        Assert.NotEqual(MainPanel.AnimType.NoWifi, App.Game.MainPanel.CurAnim);

        user.UserToken = token;
        // With the token, the same failure shows NoWifi; neither request reaches its callback.
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_CHECK_BOOK_EXIST, IsbnForm(), (c, json) => called = true);
        PlayerLoop.Run(0.1f);
        Assert.Equal(MainPanel.AnimType.NoWifi, App.Game.MainPanel.CurAnim);
        Assert.False(called, "callback not called on a failure");
    }
}
