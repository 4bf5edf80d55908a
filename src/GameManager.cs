/*
 * Recognizes books through EasyAR, fetches each book's resource package or reuses a cached one,
 * registers its page images as local targets, and plays the audio segment for whichever page is in
 * view. CloudFound filters repeat and wrong-type detections and applies a free-book limit, then
 * getBookInfo chooses between the cached folder and downloadRes → convertZip → saveRes.
 * loadJsonAndData builds BookInfo and the target JSON, after which LocalFound drives PlayAudio and
 * soundPlay. The fields _curCloudIsbn, _curLocalIsbn, _curDataId and _curFoundType are shared by
 * all of these, and ChangeFoundBookType and OnApplicationPause reset them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;
using System.IO;

public class GameManager : UnitySingleton<GameManager> {

    private EasyCloudTargetBehaviour _cloudTarget;
    public EasyCloudTargetBehaviour CloudTarget
    {
        get
        {
            // FindObjectOfType runs only while the cache is null. Unity's == also reports a
            // destroyed component as null, so after ReconnectCloud replaces the recognizer, this
            // getter finds the new one.
            if (_cloudTarget == null)
            {
                _cloudTarget = FindObjectOfType<EasyCloudTargetBehaviour>();
            }
            return _cloudTarget;
        }
    }

    private MainPanel _mainPanel;
    public MainPanel MainPanel
    {
        get
        {
            if (_mainPanel == null)
            {
                _mainPanel = FindObjectOfType<MainPanel>();
            }
            return _mainPanel;
        }
    }

    private InitEasyAR _initEasyAr;
    public InitEasyAR InitEasyAR
    {
        get
        {
            if (_initEasyAr == null)
            {
                _initEasyAr = FindObjectOfType<InitEasyAR>();
            }
            return _initEasyAr;
        }
    }

    public BookInfo CurBookInfo
    {
        get { return _bookInfo; }
    }

    /// <summary>
    /// Book last accepted from cloud recognition. It is compared with _curLocalIsbn, the book whose
    /// page targets are currently loaded, to tell whether a new load is needed.
    /// </summary>
    private string _curCloudIsbn;
    private string _curLocalIsbn;
    /// <summary>
    /// Full cloud target name, e.g. isbn_3. loadJsonAndData matches it against page image names to
    /// find the page that was in view.
    /// </summary>
    private string _curCloundFoundRePic;
    /// <summary>
    /// Page dataId waiting to be replayed by laterStart once local tracking has started; it is
    /// cleared after a single use.
    /// </summary>
    private string _curCloudFoundDataId;
    private BookInfo.Type _curFoundType;
    /// <summary>
    /// True when resources come from the cache rather than a fresh download; loadJsonAndData checks
    /// it to decide whether to play the download2 clip, and then clears it.
    /// </summary>
    private bool _bIsPlayLoadAudio;

    private BookInfo _bookInfo;
    private string _curDataId = string.Empty;
    public string CurDataId
    {
        get { return _curDataId; }
    }

    #region cloud api

    // Use this for initialization
    void Start()
    {
        heartJump();
    }

    public void CloudFound(string name)
    {
        // Cloud target names are expected as isbn_suffix, so targets[0] is the book's ISBN; for
        // example, 2301_4 gives 2301.
        string[] targets = name.Split('_');
        if (string.IsNullOrEmpty(targets[0]))
        {
            return;
        }
        //当前已读过的书籍就不再读了
        if (_curCloudIsbn == targets[0])
        {
            Log.Debug("同一本书,过滤...");
            return;
        }
        // A book of another type is not loaded; the panel button for the detected type is lit
        // instead, e.g. a 23… card seen while in Book mode.
        if (_curFoundType != getBookType(targets[0]))
        {
            Log.Debug("不是当前标签种类的书，过滤...");
            MainPanel.ButtonLighting(getBookType(targets[0]));
            return;
        }
        Debug.Log("cloud found " + name);
        _curCloundFoundRePic = name;
        _curCloudIsbn = targets[0];
       
        UnitySingleton<AudioManager>.Instance.StopBgSound();
        // When this ISBN is already the loaded local book, only the background sound stops and
        // nothing is reloaded.
        if (!_curCloudIsbn.Equals(_curLocalIsbn))
        {

            Log.Debug("已识别到：" + _curCloudIsbn);
            // The free-book limit applies only on mobile and only while the activation flag is not
            // 1. Up to three distinct ISBNs are recorded as free reads, and a book already in that
            // list can always be reopened.
            if (PlayerPrefs.GetInt(Constant.BOOK_ACTIVE_KEY) != 1 && Application.isMobilePlatform)
            {
                if (Singleton<UserInfoManager>.Instance.GetReadFreeBookIsbn() != null)
                {
                    bool bHad = false;
                    for (int i = 0; i < Singleton<UserInfoManager>.Instance.GetReadFreeBookIsbn().Length; i++)
                    {
                        if (_curCloudIsbn.Equals(Singleton<UserInfoManager>.Instance.GetReadFreeBookIsbn()[i]))
                        {
                            bHad = true;
                            break;
                        }
                    }
                    if (!bHad)
                    {
                        if (Singleton<UserInfoManager>.Instance.GetReadFreeBookIsbn().Length >= 3)
                        {
                            // A fourth new book opens the QR scan instead. Resetting the target
                            // name lets the same cover be recognized again after activation.
                            MainPanel.OpenQRScan();
                            _cloudTarget.ResetName();
                            return;
                        }
                        else
                        {
                            Singleton<UserInfoManager>.Instance.SetReadFreeBookIsbn(_curCloudIsbn);
                        }
                    }
                }
                else
                {
                    Singleton<UserInfoManager>.Instance.SetReadFreeBookIsbn(_curCloudIsbn);
                }
            }
            
            if (_curFoundType == BookInfo.Type.Card)
            {
                UnitySingleton<AudioManager>.Instance.StopAllSound();
                _mainPanel.StopCardAnim();
             
            }
            getBookInfo(_curCloudIsbn);
        }
    }

    public void LocalFound(string dataId)
    {
        // The same page is ignored while it stays in view. The id is stored before the _bookInfo
        // check, so a page seen during loading is not replayed later by this path.
        if (_curDataId.Equals(dataId))
        {
            return;
        }
        _curDataId = dataId; 

        if (_bookInfo == null)
        {
            return;
        }
        PlayAudio();
        MainPanel.Found(dataId);
    }

    public void LocalFoundFirstPic(String isbn)
    {
        if (!isbn.Equals(_curLocalIsbn))
        {
            Log.Debug("本地识别到换书了！======>" + isbn);
            // CloudFound splits on '_' and applies its own repeat and type checks, so a
            // cover-target name such as isbn_0 resolves to its ISBN there.
            CloudFound(isbn);
        }
     
    }
    

    public void PlayAudio()
    {
        // Model books never play audio. The book's mp3 at <dir>/music/<isbn>.mp3 is loaded once
        // and cached on _bookInfo; if loading fails, Audio stays null and the next call tries
        // again.
        if (_bookInfo.Audio == null && _curFoundType != BookInfo.Type.Model)
        {
            UnitySingleton<WWWUtils>.Instance.DownLoad("file://" + GetDir(_curLocalIsbn) + "/music/" + _curLocalIsbn + ".mp3",
                delegate(WWW www)
                {
                    try
                    {
                        _bookInfo.Audio = www.GetAudioClip(false, true);
                    }
                    catch (Exception e)
                    {
                        BuglyAgent.ReportException(e, "========>isbn:" + _curLocalIsbn + "该书本的音频资源错误！");
                        return;
                    }                  
                    // The load is asynchronous and the page may have changed meanwhile, so
                    // playback starts only if the current dataId has a music entry.
                    if (_bookInfo.MusicInfo.ContainsKey(_curDataId))
                    {
                        soundPlay();
                    }
                });
        }
        else if (_curFoundType != BookInfo.Type.Model)
        {
            soundPlay();
        }
    }

    /// <summary>
    /// Needs _curDataId to be a MusicInfo key: indexes 0 and 1 of the entry are parsed as the
    /// segment's start and end for PlaySound. Cards restart the card animation when playback ends;
    /// books return to IdleBook.
    /// </summary>
    private void soundPlay()
    {
        if (_curFoundType == BookInfo.Type.Card)
        {
			_mainPanel.CardAnim(1, 1);
            UnitySingleton<AudioManager>.Instance.PlaySound(
                _bookInfo.Audio,
                int.Parse(_bookInfo.MusicInfo[_curDataId][0]),
                int.Parse(_bookInfo.MusicInfo[_curDataId][1]),
                false,
                3,
                delegate { _mainPanel.CardAnim(1, 1); });
        }
        else
        {
            UnitySingleton<AudioManager>.Instance.PlaySound(
                  _bookInfo.Audio,
                  int.Parse(_bookInfo.MusicInfo[_curDataId][0]),
                  int.Parse(_bookInfo.MusicInfo[_curDataId][1]),
                  delegate { _mainPanel.ChangeAnim(MainPanel.AnimType.IdleBook, false); });
        }
    }

    //初始化EasyAr完成
    public void InitEasyARFinished()
    {
        UnitySingleton<AudioManager>.Instance.PlayAudioOneShot(Resources.Load<AudioClip>("Audio/downloadSucceed"));
        // On non-Windows builds, local tracking starts now and cloud tracking half a second later
        // through laterStart; Windows stops local tracking.
        if (!MainPanel.IsWidnows)
        {
            UnitySingleton<EasyARManager>.Instance.StartTrack();
            StartCoroutine(laterStart());
        }
        else
        {
            UnitySingleton<EasyARManager>.Instance.StopTrack();
        }      
    }

    IEnumerator laterStart()
    {
        yield return new WaitForSeconds(0.5f);
        CloudTarget.StartTrack();
        // Replays the page matched by cloud recognition, so audio starts without waiting for a
        // separate local detection.
        if (!string.IsNullOrEmpty(_curCloudFoundDataId))
        {
            LocalFound(_curCloudFoundDataId);
            _curCloudFoundDataId = string.Empty;
        }
       
    }
    #endregion

    private bool isExistBook(string isbn)
    {
        return Directory.Exists(Constant.RES_ADDRESS + isbn);
    }

    //切换识别类型
    public void ChangeFoundBookType(BookInfo.Type type)
    {
        // Clearing every current id makes the next detection of any book, even the same one, count
        // as new under the chosen type.
        _curFoundType = type;
        _curDataId = string.Empty;
        _curCloudIsbn = string.Empty;
        _curLocalIsbn = string.Empty;
        CloudTarget.ResetName();

        if (MainPanel.IsDownload())
        {
            UnitySingleton<WWWUtils>.Instance.StopDownload();
            Log.Debug("暂停下载!");
        }
        CloudTarget.StartTrack();
        // Local targets of the previous book are unloaded and any running download is stopped, so
        // only cloud recognition stays active until a book of the new type is found.
        InitEasyAR.Unload();
       
    }

    public BookInfo.Type GetCurrentBookType()
    {
        return _curFoundType;
    }

    private void getBookInfo(string isbn)
    {
        // Does nothing without a login token or an ISBN.
        if (string.IsNullOrEmpty(Singleton<UserInfoManager>.Instance.UserToken) || string.IsNullOrEmpty(isbn))
        {
            return;
        }
        //没有网络  加载本地识别
        if (Application.internetReachability == NetworkReachability.NotReachable && isExistBook(_curCloudIsbn))
        {
            Log.Debug("当前没有网络，加载本地识别图");
            CloudTarget.PauseTrack();
            _bIsPlayLoadAudio = true;
            loadJsonAndData(_curCloudIsbn);         
            return; 
        }

        WWWForm form = new WWWForm();
        form.AddField("isbn", isbn);
        form.AddField("token", Singleton<UserInfoManager>.Instance.UserToken);
        form.AddField("getWidth", "base");
        if (Application.isMobilePlatform)
        {
            // Mobile builds request _256 and other builds 256; the server decides what each value
            // returns.
            form.AddField("imgType", "_256");
        }
        else
        {
            form.AddField("imgType", "256");
        }
        
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_GET_BOOK_ALL_RES, form,
        delegate(int code, JsonData json)
        {
            if (code == (int)Constant.code.成功)
            {
                //本地有该书
                if (isExistBook(_curCloudIsbn))
                {
                    string version = json["data"]["baseInfo"]["version"].ToString();
                    Log.Debug("当前最新绘本版本："+version);
                    // The version string has its V prefix removed before parsing, so V12 compares
                    // as 12 with the stored version for this ISBN. A newer server version triggers
                    // a download; otherwise the cached copy is used.
                    version = version.Replace("V", string.Empty);
                    long size;
                    if (long.TryParse(version, out size))
                    {                       
                        if (Singleton<UserInfoManager>.Instance.GetBookVersion(isbn) < size)
                        {
                            Log.Debug("当前绘本有新版本：" + version+"  重新下载资源");
                            downloadRes(json["data"]["downloadUrl"].ToString());
                        }
                        else
                        {
                            Log.Debug("当前绘本没有新版本，加载本地识别图");
                            CloudTarget.PauseTrack();
                            _bIsPlayLoadAudio = true;
                            loadJsonAndData(_curCloudIsbn);
                        }
                    }
                    else
                    {
                        // A version that cannot be parsed falls back to the cached copy instead of
                        // downloading again.
                        Log.Debug("服务器资源版本错误，加载本地识别图");
                        CloudTarget.PauseTrack();
                        _bIsPlayLoadAudio = true;
                        loadJsonAndData(_curCloudIsbn);
                    }
                    
                }
                else
                {
                    Log.Debug("没有该绘本，下载绘本");
                    downloadRes(json["data"]["downloadUrl"].ToString());
                }
            }
            else
            {
                // On any failure code, cloud tracking resumes so that another book can be
                // recognized.
                CloudTarget.StartTrack();
            }
        });
    }

    private void downloadRes(string url)
    {
        // Cloud tracking stays paused during the download. It resumes on error, or from later
        // loading steps on success.
        CloudTarget.PauseTrack();
        _bIsPlayLoadAudio = false;
        UnitySingleton<AudioManager>.Instance.PlaySound(Resources.Load<AudioClip>("Audio/download"));
        UnitySingleton<WWWUtils>.Instance.DownLoad(url, delegate(WWW www)
        {
            if (www.error == null)
            {
                convertZip(www.bytes);
            }
            else
            {
                CloudTarget.StartTrack();
            }
        }, delegate(float progress)
        {
            MainPanel.GoDownloadProgress(progress);
        }
        );
    }

    /// <summary>
    /// Every byte is XORed with key 10 before the result is unzipped; for example, 0x41 becomes
    /// 0x4B. The same XOR applied again restores the input.
    /// </summary>
    private void convertZip(byte[] bytes)
    {
        byte key = 10;
        byte[] zipCodeBytes = new byte[bytes.Length];
        for (int i = 0; i < bytes.Length; i++)
        {
            zipCodeBytes[i] = (byte) (bytes[i]^key);
        }
        saveRes(zipCodeBytes);
    }

    private void saveRes(byte[] bytes)
    {
        // An existing folder for this ISBN is deleted as a whole, so files from an older version
        // cannot mix with the new package.
        if (!Directory.Exists(Constant.RES_ADDRESS + _curCloudIsbn))
        {
            Directory.CreateDirectory(Constant.RES_ADDRESS + _curCloudIsbn);
        }
        else
        {
            Directory.Delete(Constant.RES_ADDRESS + _curCloudIsbn, true);
        }
        // The order after unzipping matters: the config must be loaded first, then the cover
        // <isbn>_0.jpg is copied into FirstPic and registered as a cover target under the name
        // <isbn>_0.
        ZipUtility.UnZip(bytes, Constant.RES_ADDRESS + _curCloudIsbn, null, delegate { loadJsonAndData(_curCloudIsbn); copyFirstPicToDic(GetDir(_curCloudIsbn) + "/img/" + _curCloudIsbn + "_0.jpg", _curCloudIsbn + "_0"); getSingleLocalFirstPicConfig(_curCloudIsbn + "_0.jpg"); });
    }

    private void loadJsonAndData(string isbn)
    {
        string path = GetDir(isbn);
       
        _bookInfo = new BookInfo();
        // With no config.json, the folder is deleted, so isExistBook fails and getBookInfo
        // downloads the package again.
        if (!File.Exists(path + "/config.json"))
        {
            Debug.Log("该书籍jsonp配置表存在错误！");
            Directory.Delete(Constant.RES_ADDRESS + isbn, true);
            getBookInfo(isbn);
            CloudTarget.StartTrack();
            return;
        }
        JsonData resJson = JsonMapper.ToObject(File.ReadAllText(path + "/config.json"));
        JsonData musicInfo = resJson["musicInfo"];

        // Builds the target list as JSON text with one entry per page image; image is the absolute
        // path and name is the page's dataId, so a local detection reports that dataId.
        string imgs = "{\n\t\"images\":\n\t[\n\t\t";
        _bookInfo.BookId = resJson["baseInfo"]["bookId"].ToString();
        Singleton<UserInfoManager>.Instance.SetBookVersion(isbn, resJson["baseInfo"]["version"].ToString());
        bool bIsLast = false;

        _bookInfo.BookName = resJson["baseInfo"]["bookName"].ToString();
        _bookInfo.BookId = resJson["baseInfo"]["bookId"].ToString();
        _bookInfo.Isbn = resJson["baseInfo"]["isbn"].ToString();
        _bookInfo.BookType = getBookType(_bookInfo.Isbn);
        _bookInfo.DataIdList = new string[musicInfo.Count];
        int dataIndex = 0;
        for (int i = 0; i < musicInfo.Count; i++)
        {
            var dataId = musicInfo[i]["dataId"].ToString();
            _bookInfo.DataIdList[i] = dataId;

            // Each page's music entry holds startTime, endTime and dataPath in that order, as
            // soundPlay's indexes expect.
            string[] duringTime = new string[3]{musicInfo[i]["startTime"].ToString(), musicInfo[i]["endTime"].ToString(), musicInfo[i]["dataPath"].ToString()};

            _bookInfo.MusicInfo.Add(dataId, duringTime);

            JsonData readImgPath = musicInfo[i]["readImgPath"];
            string[] images = new string[readImgPath.Count];
            bIsLast = i == musicInfo.Count - 1;
            for (int j = 0; j < readImgPath.Count; j++)
            {
                var imgPath = readImgPath[j].ToString();
                // Removes the /<bookId>/img/ prefix and keeps the image's file name relative to
                // the book's img folder.
                imgPath = imgPath.Replace("/" + _bookInfo.BookId + "/img/", string.Empty);
                // Only the last image of the last page omits the trailing comma, which keeps the
                // array valid JSON.
                if (bIsLast && j == readImgPath.Count - 1)
                {
                    imgs += "{\n" + "\t\t\t\"image\":" + "\"" + path + "/img/" + imgPath + "\"" + ",\n" + "\t\t\t" +
                            "\"name\":" + "\"" + dataId + "\"" + "\n" + "\t}\n\t";
                }
                else
                {
                    imgs += "{\n" + "\t\t\t\"image\":" + "\"" + path + "/img/" + imgPath + "\"" + ",\n" + "\t\t\t" + "\"name\":" + "\"" + dataId + "\"" + "\n" + "\t},\n\t";
                }
                images[j] = imgPath.Split('.')[0];

                //判断最后一个识别图
                if (!string.IsNullOrEmpty(images[j]))
                {
                    int bookIndex;
                    // Image names are expected as prefix_number; the page with the highest number
                    // becomes LastDataId. For example, x_3 then x_7 leaves the dataId of x_7.
                    if (int.TryParse(images[j].Split('_')[1], out bookIndex))
                    {
                        if (dataIndex < bookIndex)
                        {
                            dataIndex = bookIndex;
                            _bookInfo.LastDataId = dataId;
                        }
                    }
                    else
                    {
                        BuglyAgent.ReportException(null, "========>isbn:" + isbn + "该书本的识别图名字存在错误！-----" + images[j]);
                    }
                }
                // Records the page whose image the cloud recognized, so laterStart can play it
                // right away.
                if (imgPath.Equals(_curCloundFoundRePic + ".jpg"))
                {
                    _curCloudFoundDataId = dataId;
                }
            }
            _bookInfo.DataIdToIsbn.Add(dataId, images);
        }
        imgs += "\n\t]\n}";
        InitEasyAR.Init(imgs, true);
        if (UnitySingleton<EasyARManager>.Instance.TotalNum >= 25 && _bIsPlayLoadAudio)
        {           
            UnitySingleton<AudioManager>.Instance.PlaySound(Resources.Load<AudioClip>("Audio/download2"));
            _bIsPlayLoadAudio = false;
        }

        // Marks this book as loaded; CloudFound then stops reloading it while it remains the
        // detected ISBN.
        _curLocalIsbn = _curCloudIsbn;

        if (Application.isMobilePlatform)
        {
            refreshBookIndex();
        }     
    }

    //维护手机图书管理
    private void refreshBookIndex()
    {
        string[] list = Singleton<UserInfoManager>.Instance.GetDownloadedBookList();
        if (list == null)
        {
            Singleton<UserInfoManager>.Instance.SetDownloadedBookList(_curLocalIsbn);
        }
        else
        {
            string data = _curLocalIsbn;
            for (int i = 0; i < list.Length; i++)
            {
                if (!list[i].Equals(_curLocalIsbn))
                {
                    // The current book is moved to the front. With list A|B|C and current B, the
                    // result is B|A|C.
                    data += "|" + list[i];
                }
            }

            string[] newList = data.Split('|');                         
            // With list A|B|C, current D and limit 3, the result D|A|B|C is too long. C's cover
            // target and folder are removed, and D|A|B is saved.
            if (newList.Length > Singleton<UserInfoManager>.Instance.MaxNum_BookDownloadedLimit)
            {
                string path = Constant.RES_ADDRESS + newList[newList.Length - 1];
                Debug.Log("need delete:" + path);
                if (Directory.Exists(path))
                {
                    _initEasyAr.UnloadFirstTargets(newList[newList.Length - 1] + "_0");
                    Directory.Delete(path, true);
                }
                data = _curLocalIsbn;
                for (int j = 0; j < newList.Length - 1; j++)
                {
                    if (!newList[j].Equals(_curLocalIsbn))
                    {
                        data += "|" + newList[j];
                    }
                }
            }
            Singleton<UserInfoManager>.Instance.SetDownloadedBookList(data);
        }
    }

    //根据isbn号判断类型
    private BookInfo.Type getBookType(string isbn)
    {
        // Decides the type from the ISBN prefix: 23 is Card, 221 is Model, anything else is Book.
        // Substring throws for an ISBN shorter than the prefix being tested.
        if (isbn.Substring(0, 2).Equals("23"))
        {
            return BookInfo.Type.Card;
        }
        else if (isbn.Substring(0, 3).Equals("221"))
        {
            return BookInfo.Type.Model;
        }
        else
        {
            return BookInfo.Type.Book;
        }
    }

    private void createFile(string path, string name, string info)
    {
        StreamWriter sw;
        // Appends a line when the file exists and creates it otherwise.
        FileInfo t = new FileInfo(path + "//" + name);
        if (!t.Exists)
        {
            sw = t.CreateText();
        }
        else
        {
            sw = t.AppendText();
        }
        sw.WriteLine(info);
        sw.Close();
        sw.Dispose();
    }

    //初始化封面图片建
    private void downloadBookPic(string isbn)
    {
        WWWForm form = new WWWForm();
        form.AddField("isbn", isbn);
        form.AddField("token", Singleton<UserInfoManager>.Instance.UserToken);
        // Requests the cover URL from the server, then downloads the image relative to DATA_URL
        // and shows it; a failed request resumes cloud tracking.
        form.AddField("verifyStatus", 4);
        UnitySingleton<WWWUtils>.Instance.SendHttpRequest(Constant.HTTP_GET_BOOK_FIRST_PIC, form,
            delegate(int code, JsonData json)
            {
                if (code == (int)Constant.code.成功)
                {
                    UnitySingleton<WWWUtils>.Instance.DownLoad(Constant.DATA_URL + json["data"]["faceImg"].ToString(), delegate(WWW www)
                    {
                        MainPanel.SetBookFirstImg(www.texture);
                    });
                }
                else
                {
                    CloudTarget.StartTrack();
                }
            });
    }

    private void loadLocalBookPic(string isbn)
    {
        // Shows the cached cover <isbn>_0.jpg from the book's folder.
        UnitySingleton<WWWUtils>.Instance.DownLoad("file://" + GetDir(isbn) + "/img/" + isbn + "_0.jpg", delegate(WWW www)             
        {
            MainPanel.SetBookFirstImg(www.texture);
        });
    }

    /// <summary>
    /// The second argument becomes the file name in FirstPic, and an existing copy is overwritten.
    /// saveRes passes isbn_0, which matches the cover target's name.
    /// </summary>
    private void copyFirstPicToDic(string path, string isbn)
    {
        if (!Directory.Exists(Constant.RES_ADDRESS + "FirstPic"))
        {        
            Directory.CreateDirectory(Constant.RES_ADDRESS + "FirstPic");
        }

        if (File.Exists(path))
        {
             File.Copy(path, Constant.RES_ADDRESS + "FirstPic/" + isbn + ".jpg", true);
        }
        else
        {
            Log.Debug("该封面不存在");
        }
    }

    //获取本地所有的封面图信息
    public void GetAllLocalFirstPicConfig()
    {
        if (!Directory.Exists(Constant.RES_ADDRESS + "FirstPic"))
        {
            return;
        }

        string[] files = Directory.GetFiles(Constant.RES_ADDRESS + "FirstPic");
        if (files.Length == 0)
        {
            Log.Debug("没有需要加载的封面内存图");
            return;
        }     
        string imgs = "{\n\t\"images\":\n\t[\n\t\t";
        
        for (int i = 0; i < files.Length; i++)
        {
            if (files[i].EndsWith(".jpg"))
            {
                // The file name is taken from the last '/' segment of the path and then rebuilt
                // under RES_ADDRESS/FirstPic.
                string[] path = files[i].Split('/');
                if (i == files.Length - 1)
                {
                    imgs += "{\n" + "\t\t\t\"image\":" + "\"" + Constant.RES_ADDRESS + "FirstPic/" + path[path.Length-1] + "\"" + ",\n" + "\t\t\t" +
                        "\"name\":" + "\"" + path[path.Length - 1].Replace(".jpg", string.Empty) + "\"" + "\n" + "\t}\n\t";
                }
                else
                {
                    imgs += "{\n" + "\t\t\t\"image\":" + "\"" + Constant.RES_ADDRESS + "FirstPic/" + path[path.Length - 1] + "\"" + ",\n" + "\t\t\t" + "\"name\":" + "\"" + path[path.Length - 1].Replace(".jpg", string.Empty) + "\"" + "\n" + "\t},\n\t";
                }  
            }             
        }
        imgs += "\n\t]\n}";
        InitEasyAR.InitFirstPicTargets(imgs);
    }

    /// <summary>
    /// Registers a single new cover target, using the same JSON layout and naming as
    /// GetAllLocalFirstPicConfig.
    /// </summary>
    private void getSingleLocalFirstPicConfig(string name)
    {
        string imgs = "{\n\t\"images\":\n\t[\n\t\t";
        imgs += "{\n" + "\t\t\t\"image\":" + "\"" + Constant.RES_ADDRESS + "FirstPic/" + name + "\"" + ",\n" + "\t\t\t" +
            "\"name\":" + "\"" + name.Replace(".jpg", string.Empty) + "\"" + "\n" + "\t}\n\t";
        imgs += "\n\t]\n}";
        InitEasyAR.InitFirstPicTargets(imgs);
    }

    public string GetDir(string isbn)
    {
       // Returns the first subdirectory of the book's folder, the root of the unzipped package.
       // With no subdirectory, the [0] index throws.
       return Directory.GetDirectories(Constant.RES_ADDRESS + isbn)[0];
    }


    private void heartJump()
    {
        // Schedules a check every 5 seconds; each run schedules the next one. Time.time keeps the
        // keys distinct, and the class-name group lets OnApplicationPause remove the pending
        // event.
        Timing.Instance.AddTimingEvent("heartJump_" + Time.time, 5, delegate
        {
            if (!string.IsNullOrEmpty(Singleton<UserInfoManager>.Instance.UserToken))
            {
                if (Application.internetReachability == NetworkReachability.NotReachable)
                {
                    Log.Debug("检测网络心跳不正常...已断开");
                    MainPanel.ChangeAnim(MainPanel.AnimType.NoWifi, false);
                }
                else
                {
                    Log.Debug("检测网络心跳正常...");
                    // Once the network comes back, the NoWifi animation is replaced by the panel
                    // for the current type.
                    if (MainPanel.CurAnim == MainPanel.AnimType.NoWifi)
                    {
                        MainPanel.ChangeTypePanel(_curFoundType, true);
                    }
                }
            }
            heartJump();
        }, GetType().Name);
    }

    //重新建立云识别
    public IEnumerator ReconnectCloud()
    {
        // Coroutine that destroys the cloud recognizer, waits one second, and then adds a new one
        // from the CloudRecognizer prefab under the EasyAR object.
        DestroyImmediate(FindObjectOfType<EasyCloudTargetBehaviour>().gameObject);
        yield return new WaitForSeconds(1);
        MyUtils.AddChild(Resources.Load<GameObject>("CloudRecognizer"), GameObject.Find("EasyAR"), false);
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            Log.Debug("进程暂停!");
            // Stops the heartbeat chain while paused; resuming starts it again.
            Timing.Instance.RemoveTimingEventsByBelong(GetType().Name);
        }
        else
        {
            Log.Debug("进程重启!");            
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                MainPanel.ChangeAnim(MainPanel.AnimType.NoWifi, false);
            }
            else
            {
                MainPanel.ChangeTypePanel(_curFoundType, true);
            }
          
            CloudTarget.StartTrack();
            heartJump();
            // Clearing the page id lets the page in view replay after resume.
            _curDataId = string.Empty;
        }
    }
}
