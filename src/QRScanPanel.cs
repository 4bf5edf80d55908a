/*
 * A panel that reads codes from the AR camera's text messages, registers each accepted code with
 * the server, and hands the AR scene back when it closes. Awake subscribes to every AR camera's
 * TextMessage, hides the AR camera outside the editor and marks a window as open. close undoes
 * these steps, cancels both timers, destroys the panel and restarts cloud tracking. A reply code
 * of "1000" stores the activation flag and closes the panel two seconds later; any other reply
 * shows its desc or the network error in the toast.
 */
using System.Collections;
using DG.Tweening;
using EasyAR;
using LitJson;
using UnityEngine;
using UnityEngine.UI;

public class QRScanPanel : MonoBehaviour {

    Text _tipTxt;

    bool isRecMsg = false;

    void Awake()
    {
        if (!Application.isEditor)
        {
            UnitySingleton<EasyARManager>.Instance.SwichCamera(false);
        }
        

        foreach (ARCameraBaseBehaviour arcameraBehaviour in ARBuilder.Instance.ARCameraBehaviours)
        {
            arcameraBehaviour.TextMessage += OnTextMessage;
        }

        _tipTxt = transform.Find("toast/Text").GetComponent<Text>();

        MyUtils.AddButtonListener(transform.Find("back"), () =>
        {
           close();
        });

        transform.Find("line").DOLocalMoveY(-255, 2).SetEase(Ease.Linear).SetLoops(-1);

        UnitySingleton<GameManager>.Instance.MainPanel.IsWidnows = true;
    }

    public void close()
    {
        foreach (ARCameraBaseBehaviour arcameraBehaviour in ARBuilder.Instance.ARCameraBehaviours)
        {
            arcameraBehaviour.TextMessage -= OnTextMessage;
        }

        UnitySingleton<GameManager>.Instance.MainPanel.LowPanel.gameObject.SetActive(true);

        // Cancelling both timers keeps the flag reset and the delayed close from firing after the
        // panel is gone.
        Timing.Instance.RemoveTimingEvent("QRScan");
        Timing.Instance.RemoveTimingEvent("activeSucceed");
        // Destroy is deferred to the end of the frame, so the steps below still run on this
        // object.
        Destroy(gameObject);

        UnitySingleton<EasyARManager>.Instance.SwichCamera(true);
        UnitySingleton<GameManager>.Instance.ChangeFoundBookType(UnitySingleton<GameManager>.Instance.GetCurrentBookType());
        UnitySingleton<GameManager>.Instance.CloudTarget.StartTrack();

        UnitySingleton<GameManager>.Instance.MainPanel.IsWidnows = false;
    }

    void Update()
    {
        if (Screen.orientation == ScreenOrientation.LandscapeLeft)//如果横屏
        {
            // The toast's position is recomputed every frame, so it follows rotations while the
            // panel is open.
            transform.Find("toast").localPosition = new Vector3(0, -310);
        }
        else
        {
            transform.Find("toast").localPosition = new Vector3(0, -468);
        }
    }

    void OnTextMessage(ARCameraBaseBehaviour arcameraBehaviour, string text)
    {
        // Messages are dropped while isRecMsg is set. The "QRScan" timer clears it three seconds
        // later whether or not the server replied, so a failed code can be rescanned then.
        if (isRecMsg)
            return;

        Log.Debug("got text: " + text);
        UnitySingleton<AudioManager>.Instance.PlayAudioOneShot(Resources.Load<AudioClip>("Audio/scanSucceed"));
        isRecMsg = true;
        StartCoroutine(sendData(text));

        Timing.Instance.AddTimingEvent("QRScan", 3, () =>
        {
            isRecMsg = false;
        });
    }

    IEnumerator sendData(string code)
    {
        WWWForm form = new WWWForm();
        form.AddField("cdKey", code);
        string deviceId = MyUtils.GetDeviceId();
        form.AddField("deviceId", deviceId);
        form.AddField("bookName", "思博科绘本阅读");
        Debug.Log("deviceId:" + deviceId);
        string url = Constant.HTTP_CDKEY_REGISET_DEVICE;

        WWW www = new WWW(url, form);
        yield return www;

        if (www.error != null)
        {
            Debug.Log(www.error);
            showTip(www.error);
        }
        else
        {
            Debug.Log(www.text);
            JsonData data = JsonMapper.ToObject(www.text);
            string code2 = data["code"].ToString();
            // LitJson's ToString gives "1000" whether the server sent the code as a number or as a
            // string.
            if (code2.Equals("1000"))
            {
                PlayerPrefs.SetInt(Constant.BOOK_ACTIVE_KEY, 1);
                showTip("激活成功！");
                Timing.Instance.AddTimingEvent("activeSucceed", 2, () =>
                {
                    close();
                });
            }
            else
            {
                showTip(data["desc"].ToString());
            }
        }
    }

    void showTip(string msg)
    {
        _tipTxt.text = msg;
    }
}
