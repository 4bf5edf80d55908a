/*
 * Runs HTTP form posts and file downloads as coroutines on a singleton MonoBehaviour and reports
 * results through callbacks. A successful post's JSON reply is parsed and passed with its "code"
 * value, which stays 0 when that entry is null. A failed post shows a no-network cue instead of
 * calling back. Downloads report progress each frame and hand the WWW to the callback before it is
 * disposed.
 */
using UnityEngine;
using System.Collections;
using LitJson;
using System;

/// <summary>
/// HTTP管理类,访问session要用HTTP
/// </summary>
public class WWWUtils : UnitySingleton<WWWUtils>
{
	/// <summary>
	/// 发送www请求,一般程序发http用此函数
	/// </summary>
	public void SendHttpRequest(string url, WWWForm data, Action<int, JsonData> callback)
	{
		StartCoroutine(sendHttpRequest(data, url, callback));
	}

	private IEnumerator sendHttpRequest(WWWForm data, string url, Action<int, JsonData> callback)
	{
		WWW www = new WWW(url, data);

		yield return  www;
		if (www.error != null)
		{
			Debug.Log("www http request error:" + www.error);
			//很常见，没有连接网络时显示：Create session failed: Could not connect to the server.

            if (string.IsNullOrEmpty(Singleton<UserInfoManager>.Instance.UserToken))
            {
                // Reached only when no user token is set: show a text prompt and play the
                // no-network sound.
                UnitySingleton<GameManager>.Instance.MainPanel.ShowConnectText("没有网络了,请连接网络...");
                UnitySingleton<AudioManager>.Instance.PlaySound(Resources.Load<AudioClip>("Audio/noWifi"));
            }
            else
            {
                // With a token present, the no-network state is shown as a MainPanel animation
                // instead.
                MainPanel mainPanel = FindObjectOfType<MainPanel>();
                mainPanel.ChangeAnim(MainPanel.AnimType.NoWifi, false);
            }
		}
		else
		{
            Log.Debug(www.text);
            if (callback != null)
            {
                JsonData jsonData = JsonMapper.ToObject(www.text);
                int code = 0;

                if (jsonData["code"] != null)
                {
                    code = jsonData["code"].ValueAsInt();
                }
                callback(code, jsonData);
            }
		}
	}

	/// <summary>
	/// 下载资源
	/// </summary>
	/// <param name="path"></param>
	/// <param name="callback"></param>
	/// <param name="progress"></param>
	public void DownLoad(string path, Action<WWW> callback, Action<float> progress = null)
	{
		object[] objs = { path, callback, progress };

		// Started by name with one object array because the string overload takes a single
		// argument; the name also lets StopDownload find it.
		StartCoroutine("download", objs);
	}

	private IEnumerator download(object[] objs)
	{
		string path = objs[0].ToString();
		Action<WWW> callback = objs[1] as Action<WWW>;
		Action<float> progress = objs[2] as Action<float>;

		WWW www = new WWW(path);

		// Polls once per frame, reporting progress, until the request finishes.
		while (!www.isDone)
		{
			if (progress != null)
            {
                progress(www.progress);
            }
			yield return 1;
		}

		yield return www;

		if (www.error != null)
		{
			Debug.Log("www download error:" + www.error);
			// The callback reads www.error to learn that the download failed.
			callback(www);
		}
		else
		{
            if (progress != null)
            {
                // The loop exits once isDone, so the last reported value may be below 1; this
                // reports completion.
                progress(1f);
            }
			callback(www);
		}

		// Runs after the callback returns, so the callback must copy any bytes or text it needs.
		www.Dispose();
	}

	public void StopDownload()
	{
		// Stops every running download started by name.
		StopCoroutine("download");
	}
}
