/*
 * A screenshot view with portrait and landscape button sets that shows the set matching the
 * current orientation and pauses AR tracking while it is open. Saving hides every button, captures
 * the rendered frame as a JPG under the resource folder and passes the file path to a native album
 * method. The buttons return one second later. Back cancels that timer and restarts tracking only
 * when the main panel reports no download. It then clears the window flag and destroys the panel.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

public class SearchPanel : MonoBehaviour {

    Transform _porBack;
    Transform _porSave;

    Transform _landBack;
    Transform _landSave;

    GameObject _por;
    GameObject _land;

    ScreenOrientation _curOrientation;

    void Awake()
    {
        _por = transform.Find("ScreenShot/por").gameObject;
        _land = transform.Find("ScreenShot/land").gameObject;

        _porBack = _por.transform.Find("back");
        _landBack = _land.transform.Find("back");

        _porSave = _por.transform.Find("save");
        _landSave = _land.transform.Find("save");

        // Both layouts share the same back and save handlers, so only the active set matters.
        MyUtils.AddButtonListener(_porBack, () =>
        {
            back();
        });

        MyUtils.AddButtonListener(_landBack, () =>
        {
            back();
        });

        MyUtils.AddButtonListener(_porSave, () =>
        {
            save();
        });

        MyUtils.AddButtonListener(_landSave, () =>
        {
            save();
        });

        fitterSize();

        transform.Find("ScreenShot").gameObject.SetActive(true);

        UnitySingleton<GameManager>.Instance.MainPanel.IsWidnows = true;

        Debug.Log("open search panel!");
    }

    void Start()
    {
        UnitySingleton<EasyARManager>.Instance.StopTrack();
        UnitySingleton<GameManager>.Instance.CloudTarget.PauseTrack();
    }

    void Update()
    {
        fitterSize();
    }

    void fitterSize()
    {
        // Work happens only when the orientation differs from the last one recorded. An
        // orientation outside both branches changes neither layout but is still recorded.
        if (_curOrientation != Screen.orientation)
        {
            if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
            {
                _por.gameObject.SetActive(true);
                _land.gameObject.SetActive(false);
            }

            if (Screen.orientation == ScreenOrientation.LandscapeRight || Screen.orientation == ScreenOrientation.LandscapeLeft)
            {
                _por.gameObject.SetActive(false);
                _land.gameObject.SetActive(true);
            }

            _curOrientation = Screen.orientation;
        }
    }

    void back()
    {
        // The panel is about to be destroyed, so the pending button restore must not run.
        Timing.Instance.RemoveTimingEvent("SavePhoto");
        // While the main panel is downloading, tracking stays stopped even after the panel closes.
        if (!UnitySingleton<GameManager>.Instance.MainPanel.IsDownload())
        {
            UnitySingleton<GameManager>.Instance.CloudTarget.StartTrack();
            UnitySingleton<EasyARManager>.Instance.StartTrack();
        }
        UnitySingleton<GameManager>.Instance.MainPanel.IsWidnows = false;
        Destroy(gameObject);
        Debug.Log("close search panel");
    }

    void save()
    {
        // The buttons are hidden before the capture coroutine waits for the end of the frame, so
        // the saved image shows the scene without them.
        _porSave.gameObject.SetActive(false);
        _landSave.gameObject.SetActive(false);
        _porBack.gameObject.SetActive(false);
        _landBack.gameObject.SetActive(false);

        StartCoroutine(savePhoto());

        // 播放声音
        UnitySingleton<AudioManager>.Instance.PlayAudioOneShot(Resources.Load<AudioClip>("Audio/xj"));

        Timing.Instance.AddTimingEvent("SavePhoto", 1, () =>
        {
            _porSave.gameObject.SetActive(true);
            _landSave.gameObject.SetActive(true);
            _porBack.gameObject.SetActive(true);
            _landBack.gameObject.SetActive(true);
        });
    }

    IEnumerator savePhoto()
    {
        string tempPath = Constant.RES_ADDRESS + "/ScreenShots/";
        if (!Directory.Exists(tempPath))
        {
            Directory.CreateDirectory(tempPath);
        }

        //图片名称
        string fileName = "AutoReading_" + Time.time.ToString().Replace(".", string.Empty) + ".jpg";

        string path = tempPath + fileName;

        // Capturing after the frame has rendered gets the finished image, including the
        // hidden-button state set earlier in this frame.
        yield return new WaitForEndOfFrame();
        Texture2D ScreenShot = ScreenCapture.CaptureScreenshotAsTexture();
        byte[] bytes = ScreenShot.EncodeToJPG();
        // The texture is needed only for encoding and is freed at once.
        Destroy(ScreenShot);
        if (bytes == null)
        {
            Debug.Log("截图失败");
            yield return null;
        }
        File.WriteAllBytes(path, bytes);

        AndroidJavaClass jc = new AndroidJavaClass("cn.selvirel.unityutils.Util");
        jc.CallStatic("saveAlbum", path);
    }
}
