using System;
using System.Threading;
using UnityEngine;
using ZXing;
using UnityEngine.UI;
using LitJson;
using DG.Tweening;

/// <summary>
/// Reads camera frames in Update and decodes them on a worker thread once a second; an all-digit
/// result is treated as an ISBN and sent to the server for a support check.
/// </summary>
public class QRCodeScanning : MonoBehaviour {

    /// <summary>
    /// 默认设备的摄像头
    /// </summary>
    WebCamTexture _webCamTexture;
    /// <summary>
    /// 二维码解码
    /// </summary>
    BarcodeReader _barcodeReader;
    /// <summary>
    /// 扫描区域
    /// </summary>
    Color32[] _data;
    /// <summary>
    /// 屏幕
    /// </summary>
    RawImage _rawImg;
    /// <summary>
    /// 书域界面
    /// </summary>
    public BookCityPanel BookCityPanel;

    /// <summary>
    /// Written by the decode thread and read by Update, which sends one check for it; it is cleared
    /// two seconds after a server reply.
    /// </summary>
    string _isbn = string.Empty;

    /// <summary>
    /// 已发送查询，等待回复或关闭
    /// </summary>
    bool _checking;

    /// <summary>
    /// Placeholder frame size, replaced by checkSize with the camera's width and height on the first
    /// Update.
    /// </summary>
    int _texW = 1280;
    int _texH = 720;

    /// <summary>
    /// 屏幕宽高
    /// </summary>
    int _scW, _scH;

    /// <summary>
    /// 解码间隔
    /// </summary>
    float _interval = 0.1f;

    /// <summary>
    /// 初始化标识
    /// </summary>
    bool _inited;

    /// <summary>
    /// 解码后的数据
    /// </summary>
    Result _result;

    /// <summary>
    /// 解码线程
    /// </summary>
    Thread _thread;

    /// <summary>
    /// 相机颜色数组
    /// </summary>
    Color32[] _rawColor;

    /// <summary>
    /// 检查摄像头次数
    /// </summary>
    int _checked;

    float _timer;

    /// <summary>
    /// The camera, reader and back button are set up only once, but a new decode thread is started
    /// on every enable.
    /// </summary>
    void deviceInit()
    {
        if (!_inited)
        {
            MyUtils.AddButtonListener(transform.Find("back"), () =>
            {
                OnDestroy();
                BookCityPanel.ReturnCityPanel();
            });

            WebCamDevice[] devices = WebCamTexture.devices;
            int devID = -1;
            // Prefers the first rear camera and falls back to index 0 when every camera faces
            // front.
            for (int i = 0; i < WebCamTexture.devices.Length; i++)
            {
                if (!WebCamTexture.devices[i].isFrontFacing)//使用后置摄像头
                {
                    devID = i;
                    break;
                }
            }
            if (devID == -1 && WebCamTexture.devices.Length > 0)
            {
                devID = 0;
            }
            string devName = devID == -1 ? null : devices[devID].name;
            _webCamTexture = new WebCamTexture(devName, 750, 1334);

            _barcodeReader = new BarcodeReader
            {
                AutoRotate = true,
                TryHarder = true
            };

            _rawImg = transform.Find("RawImage").GetComponent<RawImage>();
            _rawImg.texture = _webCamTexture;

            _inited = true;
        }

        // OnDestroy aborts this thread and stops the camera; enabling again starts both afresh,
        // without the code or the frame of the last scan.
        _isbn = string.Empty;
        _rawColor = null;
        _webCamTexture.Play();
        _thread = new Thread(scanQRCode);
        _thread.Start();
    }

    void scanQRCode()
    {
        while (true)
        {
            try
            {
                // Decodes the last frame copied by Update; _texW and _texH must describe that
                // array's layout.
                _result = _barcodeReader.Decode(_rawColor, _texW, _texH);

                if (_result != null)
                {
                    Debug.Log("ISBN====" + _result.Text);
                    // Only all-digit text is taken as an ISBN; other codes are logged and ignored.
                    if (MyUtils.IsNumber(_result.Text))
                    {
                        if (!_result.Text.Equals(_isbn))
                        {
                            _isbn = _result.Text;
                        }
                    }
                    else
                    {
                        Debug.Log("不是条形码，扫描到二维码！");
                    }
                }
            }
            catch
            {
            }

            // One decode per second, independent of the 0.1 s copy interval in Update.
            Thread.Sleep(1000);
        }
    }

    /// <summary>
    /// 图像自动适配手机屏幕
    /// </summary>
    void checkSize()
    {
        // The counter starts at 0, so the layout is recomputed on 16 calls and then left fixed.
        if (_checked > 15)//尝试矫正15次
            return;

        // The decoder reads the frame as it is; the screen shows it turned a quarter turn, so its
        // height is laid across the screen's width.
        _texW = _webCamTexture.width;
        _texH = _webCamTexture.height;

        float scaleX = _scW / (float)_texH;
        float scaleY = _scH / (float)_texW;

        _rawImg.transform.rotation = Quaternion.AngleAxis(_webCamTexture.videoRotationAngle, -Vector3.forward);
        bool vMirrored = _webCamTexture.videoVerticallyMirrored;

        _rawImg.SetNativeSize();

        // The larger factor fills the screen and crops the other axis; a 1280x720 frame on
        // 1080x2340 gives 1.5 and about 1.83, so 1.83 is used.
        if (scaleX > scaleY)
        {
            _rawImg.transform.localScale = Vector3.one * scaleX;
        }
        else
        {
            _rawImg.transform.localScale = Vector3.one * scaleY;
        }

        // A negative Y scale flips the image when the camera reports vertical mirroring.
        _rawImg.transform.localScale = new Vector2(_rawImg.transform.localScale.x, vMirrored ? -_rawImg.transform.localScale.y : _rawImg.transform.localScale.y);

        _checked++;
    }

    /// <summary>
    /// 查看该ISBN的书是否存于库
    /// </summary>
    /// <param name="isbn"></param>
    void existBook(string isbn)
    {
        WWWForm form = new WWWForm();
        form.AddField("isbn", isbn);
        form.AddField("openId", MyUtils.GetDeviceId());
        form.AddField("wxUserName", MyUtils.GetDeviceModel());
        form.AddField("source", "2"); //1:Unity        2:Android

        WWWUtils.Instance.SendHttpRequest(Constant.HTTP_CHECK_BOOK_EXIST, form, (code, json) =>
        {
            // The panel returns and the thread stops whatever the reply code; only 1000 shows a
            // tip.
            BookCityPanel.ReturnCityPanel();
            OnDestroy();
            if (code == (int)Constant.code.成功)
            {
                // Compares against the string form of the JSON boolean.
                if (json["data"].ToString().Equals("True"))
                {
                    BookCityPanel.ShowTip("找到这本书了，放心阅读吧！");
                }
                else
                {
                    BookCityPanel.ShowTip("还不能识别这本书，已经将此数据发送给官方，并会尽快支持。");
                }
            }

            Timing.Instance.AddTimingEvent("QRCodeScanning", 2, () =>
            {
                _isbn = string.Empty;
            });
        });
    }

    void OnEnable()
    {
        deviceInit();
    }

    void Start()
    {
        transform.Find("line").DOLocalMoveY(-255, 2).SetEase(Ease.Linear).SetLoops(-1);

        _scW = Screen.width;
        _scH = Screen.height;

        _checked = 0;

        Debug.Log("screen==" + _scW + ":" + _scH);
    }

    void Update()
    {
        _timer += Time.deltaTime;

        if (_timer >= _interval)
        {
            _rawColor = _webCamTexture.GetPixels32();
            checkSize();

            if (!string.IsNullOrEmpty(_isbn) && !_checking)
            {
                _checking = true;
                existBook(_isbn);
            }

            _timer = 0;
        }
    }

    void checkWebCamRotate()
    {

    }

    /// <summary>
    /// Also called directly by the back button and by the server reply, to stop the thread and the
    /// camera, allow the next check and cancel the pending timer.
    /// </summary>
    void OnDestroy()
    {
        if (_thread != null)
        {
            _thread.Abort();
        }

        if (_webCamTexture != null)
        {
            _webCamTexture.Stop();
        }
        _checking = false;

        Timing.Instance.RemoveTimingEvent("QRCodeScanning");
    }
}
