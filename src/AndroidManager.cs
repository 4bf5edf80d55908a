/*
 * Wraps a native Android helper class behind a lazily created singleton and forwards device
 * queries and the app-update steps to its static methods. Updating takes two round trips.
 * RequestUpdate passes the native side this object's name and a method name, and the reply stored
 * by requestUpdateCallback becomes the download address. DownloadNewVersionApp then hands that
 * address over, and each string reply reaching downNewVersionAppCallback goes to the caller's
 * delegate.
 */
using System;
using UnityEngine;
public class AndroidManager : MonoBehaviour
{
    static AndroidManager _inst;

    AndroidJavaClass _ajc;

    public static AndroidManager Instance
    {
        get
        {
            if (_inst == null)
            {
                GameObject obj = new GameObject("AndroidManager");
                _inst = obj.AddComponent<AndroidManager>();
                // Native replies arrive as messages to a GameObject by name, so the object named
                // AndroidManager must survive scene loads to receive them.
                DontDestroyOnLoad(obj);
                _inst.InitAndroid();
            }
            return _inst;
        }
    }

    public void InitAndroid()
    {
        _ajc = new AndroidJavaClass("cn.selvirel.unityutils.Util");
    }

    string _updateUrl;

    Action<string> _downNewVersionAppCallback;

    /// <summary>
    /// 获取设备型号
    /// </summary>
    /// <returns></returns>
    public string GetDeviceModel()
    {
        string model = _ajc.CallStatic<string>("getDeviceModel");
        Debug.Log("DeviceModel:" + model);
        return model;
    }

    public string GetDeviceMacID()
    {
        string macId = _ajc.CallStatic<string>("getUniqueId");
        Debug.Log("DeviceMacID:" + macId);
        return macId;
    }

    public void RequestUpdate()
    {
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Debug.Log("request app update!!!");
            _ajc.CallStatic("checkUpdate", "https://api.selvirel.cc/m-server/api/software/getSoftwareByNameV2", "勇艺达安全出行", gameObject.name, "requestUpdateCallback");
        }
        else
        {
            Debug.Log("无网络 无法检测更新");
        }
    }

    public void requestUpdateCallback(string str)
    {
        _updateUrl = str;
    }

    public void DownloadNewVersionApp(Action<string> callback)
    {
        _downNewVersionAppCallback = callback;

        // _updateUrl holds only what the last requestUpdateCallback stored, so it is null until a
        // RequestUpdate reply has arrived.
        _ajc.CallStatic("downApkInstall", _updateUrl, gameObject.name, "downNewVersionAppCallback");
    }

    public void downNewVersionAppCallback(string num)
    {
        if (_downNewVersionAppCallback != null)
        {
            _downNewVersionAppCallback(num);
        }
    }
}
