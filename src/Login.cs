using System.IO;
using UnityEngine;
using UnityEngine.UI;
using LitJson;


public class Login : MonoBehaviour {

	Transform Splash;
    public int TimeoutWaitSec = 10;
    readonly string AES_KEY = "YOUR_AES_KEY_16B";

    private string _appId = "YOUR_APPSTORE_APP_ID";
    private string _updateUrl = string.Empty;
    private string _lastVer = string.Empty;
    void Awake()
    {
#if UNITY_ANDROID
        BuglyAgent.ConfigDebugMode(false);
        BuglyAgent.EnableExceptionHandler();
        BuglyAgent.InitWithAppId("YOUR_BUGLY_APP_ID");
#endif

        if (string.IsNullOrEmpty(AndroidManager.Instance.GetDeviceMacID()))
        {
            requirePermission();
        }
        else
        {
            splash();
        }
    }

    void splash()
    {
        UnitySingleton<AudioManager>.Instance.PlayBgSound(Resources.Load<AudioClip>("Audio/bg"));
        startLogin();
    }

    private void startLogin()
    {
        MonoSingletonManager<DebugHelper>.GetInstance().Init();
        UnitySingleton<GameManager>.Instance.MainPanel.ShowConnectText("正在努力连接服务器...");
        requestLogin();
        //超时任务
        Timing.Instance.AddTimingEvent("loginTimeout_" + UnityEngine.Time.time, TimeoutWaitSec, delegate ()
        {
            startLogin();
        }, "Login");
    }

    private void requestLogin()
    {
        WWWForm form = new WWWForm();
        form.AddField("account", MyUtils.AESEncrypt(Singleton<UserInfoManager>.Instance.UserAccount,AES_KEY));
        form.AddField("pwd", MyUtils.AESEncrypt(Singleton<UserInfoManager>.Instance.UserPsw, AES_KEY));
        form.AddField("devicemode", MyUtils.GetDeviceModel());
        form.AddField("deviceserial", MyUtils.GetDeviceId());
        Debug.Log("devicemode:" + MyUtils.GetDeviceModel());
        Debug.Log("deviceId:" + MyUtils.GetDeviceId());
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_GET_USER_TOKEN, form, delegate (int code, JsonData json)
        {
            if (code == (int)Constant.code.成功)
            {
                Singleton<UserInfoManager>.Instance.UserToken = MyUtils.AESDecrypt(json["data"]["token"].ToString(), AES_KEY);
                Timing.Instance.RemoveTimingEventsByBelong("Login");
                UnitySingleton<GameManager>.Instance.MainPanel.ChangeTypePanel(BookInfo.Type.Book, false);
                UnitySingleton<GameManager>.Instance.MainPanel.ShowConnectText(string.Empty);
                UnitySingleton<GameManager>.Instance.MainPanel.Mask.SetActive(false);
                UnitySingleton<GameManager>.Instance.GetAllLocalFirstPicConfig();
                checkVersion();
                Log.Debug("token received");
            }
            else if (code == (int)Constant.code.数据格式错误)
            {
                Timing.Instance.RemoveTimingEventsByBelong("Login");
                startLogin();
                Log.Debug(json["desc"].ToString());
            }
            else
            {
                UnitySingleton<GameManager>.Instance.MainPanel.ShowConnectText(json["desc"].ToString());
                Log.Debug(json["desc"].ToString());
            }
        });
    }

    private void checkVersion()
    {
        WWWForm form = new WWWForm();

        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            form.AddField("id", _appId);
            UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_GET_APPSTORE_INFO, form, delegate (int code, JsonData json)
            {
                if (json["results"].Count > 0)
                {
                    _lastVer = json["results"][0]["version"].ToString();
                    int LastVersionCode = int.Parse(_lastVer.Replace(".", string.Empty));

                    _updateUrl = Constant.HTTP_JUMP_APP_STORE + _appId;

                    CompareVersion(LastVersionCode);
                }
            });
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            form.AddField("name", "美致智慧伴读");
			form.AddField("token", Singleton<UserInfoManager>.Instance.UserToken);
            UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_GET_SOFTWARE_INFO, form, delegate (int code, JsonData json)
            {
                if (code == (int)Constant.code.成功)
                {
                    _lastVer = json["data"]["version"].ToString();
                    int LastVersionCode = int.Parse(_lastVer.Replace(".", string.Empty)); 
                    _updateUrl = json["data"]["fileUrl"].ToString();
                    CompareVersion(LastVersionCode);
                }
            });
        }
    }

    private void CompareVersion(int versionCode)
    {
        int currentVersion = int.Parse(Application.version.Replace(".", string.Empty));
        if (Singleton<UserInfoManager>.Instance.GetCacheAppVersion() < currentVersion)
        {
            Singleton<UserInfoManager>.Instance.SetCacheAppVersion(currentVersion);
        }

        Debug.Log("LastVersionCode:" + versionCode);
        if (new System.Version(Application.version) < new System.Version(_lastVer))
        {
            UnitySingleton<GameManager>.Instance.CloudTarget.PauseTrack();
            showUpdateWindow();
        }
    }

    private void showUpdateWindow()
    {
        GameObject updateWindow = MyUtils.AddChild(Resources.Load<GameObject>("UpdatePanel"), GameObject.Find("HighPanel"), false);
        if (updateWindow != null)
        {
            MyUtils.AddButtonListener(updateWindow.transform.Find("window/close"), delegate
            {
                Destroy(updateWindow);
                UnitySingleton<GameManager>.Instance.CloudTarget.StartTrack();
            });

            MyUtils.AddButtonListener(updateWindow.transform.Find("window/sure"), delegate
            {
                Application.OpenURL(_updateUrl);
                Destroy(updateWindow);
                UnitySingleton<GameManager>.Instance.CloudTarget.StartTrack();
            });

			updateWindow.transform.Find("window/title").GetComponent<Text>().text = _lastVer+"版本更新";
        }
    }

    private void clearCache()
    {
        if (Directory.Exists(Constant.RES_ADDRESS))
        {
            Directory.Delete(Constant.RES_ADDRESS, true);
            PlayerPrefs.SetString(Constant.DOWNLOADED_BOOK, string.Empty);
        }
    }


    private void requirePermission()
    {
        Debug.Log("require per....");
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call("getPermiss", new object[] { gameObject.name, "onRequire" });
    }

    public void onRequire(string strSucceed)
    {
        Debug.Log(strSucceed);
        string[] arys = strSucceed.Split('|');
        Debug.Log(arys[0] + "-------" + arys[1]);
        if (arys[0].Equals("android.permission.READ_PHONE_STATE") && arys[1].Equals("true"))
        {
            splash();
        }
        if (arys[0].Equals("android.permission.CAMERA") && arys[1].Equals("false"))
        {
        }
        if (arys[0].Equals("android.permission.WRITE_EXTERNAL_STORAGE") && arys[1].Equals("false"))
        {

        }
    }
}
