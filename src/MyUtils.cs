using System;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class MyUtils
{
    /// <summary>
    /// 实例化预制体并挂到parent下
    /// </summary>
    public static GameObject AddChild(GameObject prefab, GameObject parent, bool worldPositionStays = true)
    {
        if (prefab == null)
        {
            return null;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab);
        if (parent != null)
        {
            go.transform.SetParent(parent.transform, worldPositionStays);
        }
        return go;
    }

    public static void AddButtonListener(Transform tr, UnityAction action)
    {
        tr.GetComponent<Button>().onClick.AddListener(action);
    }

    /// <summary>
    /// 长宽比小于1.5视为平板
    /// </summary>
    public static bool IsPad()
    {
        float w = Screen.width;
        float h = Screen.height;
        return Math.Max(w, h) / Math.Min(w, h) < 1.5f;
    }

    public static bool IsNumber(string str)
    {
        return !string.IsNullOrEmpty(str) && Regex.IsMatch(str, "^[0-9]+$");
    }

    /// <summary>
    /// true: 秒, false: 毫秒
    /// </summary>
    public static long GetTimeStamp(bool bflag)
    {
        TimeSpan ts = DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        return bflag ? (long)ts.TotalSeconds : (long)ts.TotalMilliseconds;
    }

    //AES-128 ECB PKCS7, Base64
    public static string AESEncrypt(string text, string key)
    {
        byte[] data = Encoding.UTF8.GetBytes(text);
        return Convert.ToBase64String(aesTransform(data, key, true));
    }

    public static string AESDecrypt(string text, string key)
    {
        byte[] data = Convert.FromBase64String(text);
        return Encoding.UTF8.GetString(aesTransform(data, key, false));
    }

    static byte[] aesTransform(byte[] data, string key, bool encrypt)
    {
        using (Aes aes = Aes.Create())
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.PKCS7;
            using (ICryptoTransform transform = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
            {
                return transform.TransformFinalBlock(data, 0, data.Length);
            }
        }
    }

    public static string GetDeviceModel()
    {
#if UNITY_IOS
        return string.Empty;
#else
        return AndroidManager.Instance.GetDeviceModel();
#endif
    }

    public static string GetDeviceId()
    {
#if UNITY_IOS
        return SvUDID.getUUID();
#else
        return AndroidManager.Instance.GetDeviceMacID();
#endif
    }
}
