/*
 * Drives a scan-to-3D-model screen. A recognized card id either marks a rhyme page, which plays
 * the book's audio segment, or is looked up in model rows loaded from CSV text assets. For a model
 * row, its prefab is created, placed, given pinch and drag-rotate gestures, and labelled with
 * Chinese characters with per-character pinyin above them. Pinyin syllables such as hao3 are split
 * into initial and toned final using a spelling table, so that table must load before the model
 * rows are parsed. A model may link to a second model; the two are kept as a current/other pair
 * and swapped so their animations play in turn. Playback state lives in flags that PlayAnim,
 * Update, timers and the animation button all read and reset, and named timers are cancelled when
 * the model is cleared.
 */
using DG.Tweening;
using LitJson;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of the model table: Letter is the lowercase key of the prefab under models/ and of its
/// sound. Type 0 shows text at once, while Type 1 shows it after the animation. AnimType 1 makes
/// PlayAnim use the timed looping path. A zero Pos, Rotation or Scale means resetModel uses its
/// defaults.
/// </summary>
public class ModelInfo
{
    public string Letter;

    public string[] Chinese;

    /// <summary>
    /// One array per entry of Chinese, holding one toned pinyin string per character in the same
    /// order, since CreateText indexes them by character position.
    /// </summary>
    public List<string[]> Spell = new List<string[]>();

    public int Type;

    public int AnimType;

    public Vector3 Pos;

    public Vector3 Rotation;

    /// <summary>
    /// Stored already reduced by the integer arithmetic in initModelConfig.
    /// </summary>
    public int Scale;

    /// <summary>
    /// Lowercased Letter of a linked model that is created hidden and played after this one.
    /// </summary>
    public string Connect;

    /// <summary>
    /// Lowercased card ids that map to this row in GetModelInfoByIsbn.
    /// </summary>
    public string[] IsbnList;
}

public class ModelPanel : MonoBehaviour
{
    public GameObject GoModel;

    public GameObject GoScan;

    /// <summary>
    /// Template for one text line; it stays as the first child of text, and each shown line is a
    /// clone placed beside it.
    /// </summary>
    GameObject _goWord;

    Button _btAnim;

    /// <summary>
    /// The shown model; it and _otherGo, together with _curInfo and _otherInfo, are swapped as
    /// pairs when a linked model takes over.
    /// </summary>
    GameObject _curGo;

    GameObject _otherGo;

    GameObject _textParent;

    ModelInfo _curInfo;

    ModelInfo _otherInfo;

    /// <summary>
    /// Model rows keyed by lowercased Letter, filled once by initModelConfig.
    /// </summary>
    Dictionary<string, ModelInfo> _modelDc = new Dictionary<string, ModelInfo>();

    bool _initControl;

    int testIndex = 0;

    string _curWord;

    bool _isPlayingAnim = false;

    /// <summary>
    /// False while a book audio segment runs and set back by the readIntroduce2 timer; it keeps
    /// Type 0 replays from restarting the segment.
    /// </summary>
    bool _isCanPlayAuido = true;

    /// <summary>
    /// True until the current model's animation has finished once; while false and a linked model
    /// exists, PlayAnim switches to the linked model instead.
    /// </summary>
    bool _isFirstPlayAnim = true;

    Animator _anim;

    public List<ModelInfo> ModelTestInfoList = new List<ModelInfo>();

    /// <summary>
    /// Enables the completion polling in Update for the non-looping animation path.
    /// </summary>
    bool _bUpdate;

    /// <summary>
    /// Spelling entries keyed by their letter form, read by GetChineseSpell and GetSpellInfoById.
    /// </summary>
    Dictionary<string, SpellInfo> _spellDc = new Dictionary<string, SpellInfo>();

    /// <summary>
    /// Set when playOtherAnim switched to the current model, so a Type 1 model does not restart the
    /// book audio.
    /// </summary>
    bool _isPlayOtherAnim;

    /// <summary>
    /// 1 on a pad and 0.8 otherwise; multiplies every model scale.
    /// </summary>
    float _modelReSize = 1;

    /// <summary>
    /// Runs once per component. The spelling table loads before the model table because parsing
    /// model pinyin calls GetChineseSpell, which reads _spellDc.
    /// </summary>
    void initControl()
    {
        if (!_initControl)
        {
            initSpellConfig();
            initModelConfig();

            _goWord = GoModel.transform.Find("text/word").gameObject;           
            _textParent = GoModel.transform.Find("text").gameObject;
            _btAnim = transform.Find("anim_bt").GetComponent<Button>();
            // When nothing is playing, tapping swaps to the other model of a linked pair, so each
            // tap alternates models. Because _isFirstPlayAnim is reset, PlayAnim then plays the
            // newly shown model rather than switching back.
            _btAnim.onClick.AddListener(delegate ()
            {             
                if (_curInfo != null)
                {
                    if (_otherInfo != null)
                    {                        
                        if (!_isPlayingAnim)
                        {
                            GameObject go = _otherGo;
                            _otherGo = _curGo;
                            _curGo = go;

                            ModelInfo info = _otherInfo;
                            _otherInfo = _curInfo;
                            _curInfo = info;

                            _isFirstPlayAnim = true;
                            _isPlayOtherAnim = false;
                            _otherGo.SetActive(false);
                            _curGo.SetActive(true);
                            _anim = _curGo.transform.GetChild(0).GetComponent<Animator>();
                        }
                    }

                    PlayAnim(_curInfo.AnimType == 1);
                }
            });
            _modelReSize = MyUtils.IsPad() ? 1f : 0.8f;
            _initControl = true;
        }
    }

    /// <summary>
    /// Clearing _curWord lets the same card be recognized again after the panel reopens.
    /// </summary>
    void OnEnable()
    {
        GoScan.SetActive(true);
        GoModel.SetActive(false);
        initControl();
        _curWord = string.Empty;
    }

    void OnDisable()
    {
        Clear();
    }

    public void Clear()
    {
        clearModel();
        clearText();
    }

    /// <summary>
    /// Steps through ModelTestInfoList using each row's Letter, wrapping within indices 0 to
    /// Count-3; with 10 rows, index 7 steps to 0.
    /// </summary>
    public void TestUp()
    {
        testIndex++;
        if (testIndex >= ModelTestInfoList.Count - 2)
        {
            testIndex = 0;
        }
        Found(ModelTestInfoList[testIndex].Letter);
    }

    /// <summary>
    /// Mirror of TestUp: with 10 rows, stepping down from 0 goes to 7.
    /// </summary>
    public void TestDown()
    {
        testIndex--;
        if (testIndex < 0)
        {
            testIndex = ModelTestInfoList.Count - 3;
        }
        Found(ModelTestInfoList[testIndex].Letter);
    }

    /// <summary>
    /// A repeat of the word already shown is ignored. The id must contain an underscore, since its
    /// second part is read.
    /// </summary>
    public void Found(string word)
    {
        if (!string.IsNullOrEmpty(_curWord) && _curWord.Equals(word))
        {
            return;
        }

        // 识别到rhyme图片
        string[] strs = word.Split(new char[] { '_' });
        // These second parts mark a rhyme page: the model is removed, the scan view and idle
        // animation return, and the book's audio segment plays.
        if (strs[1].Equals("1") ||
            strs[1].Equals("12") ||
            strs[1].Equals("23") ||
            strs[1].Equals("34") ||
            strs[1].Equals("45"))
        {
            GoScan.SetActive(true);
            UnitySingleton<GameManager>.Instance.MainPanel.ChangeAnim(MainPanel.AnimType.IdleModel, true);
            GoModel.SetActive(false);
            clearModel();

            playAudio();
            _curWord = word;
            return;
        }

        // Unknown ids leave the current model, _curInfo and _curWord untouched.
        ModelInfo info = GetModelInfoByIsbn(word);
        if (info == null)
        {
            Debug.Log("找不到该卡片数据————————" + word);
            return;
        }

        // _curInfo must be set before addModelControl, which builds everything from it.
        _curInfo = info;
        _curWord = word;
        UnitySingleton<AudioManager>.Instance.StopAllSound();
        GoScan.SetActive(false);
        addModelControl();
        GoModel.SetActive(true);
    }

    /// <summary>
    /// Does nothing without a current model. Otherwise it cancels the named timers, stops sound,
    /// resets playback flags, destroys both models of a pair and removes the text lines.
    /// </summary>
    void clearModel()
    {
        if (_curGo != null)
        {           
            removeTimeListener();
            UnitySingleton<AudioManager>.Instance.StopAllSound();
            
            _isPlayingAnim = false;
            _isCanPlayAuido = true;
            _isPlayOtherAnim = false;
            _isFirstPlayAnim = true;
            Destroy(_curGo);

            clearText();

            if (_otherGo != null)
            {
                Destroy(_otherGo);
                _otherGo = null;
                _otherInfo = null;
            }

            _curWord = string.Empty;
        }
    }

    /// <summary>
    /// Replaces any shown model with the one for _curInfo, plus its hidden linked model when
    /// Connect is set.
    /// </summary>
    void addModelControl()
    {
        clearModel();

        _curGo = createModel(_curInfo);

        // 链接模型
        if (!string.IsNullOrEmpty(_curInfo.Connect))
        {                     
            _otherInfo = GetModelInfoByLetter(_curInfo.Connect);
            _otherGo = createModel(_otherInfo);

            _otherGo.SetActive(false);
        }

        // Type 0 shows text now. Type 1 hides the text and the model for 0.1 s, then starts the
        // animation and shows the model; the text is added when the animation ends.
        if (_curInfo.Type == 0)
        {
            initText();
        }
        else
        {
            _goWord.SetActive(false);

            _curGo.SetActive(false);
            Timing.Instance.AddTimingEvent("playAnim", 0.1f, () =>
            {
                PlayAnim(_curInfo.AnimType == 1);
                _curGo.SetActive(true);
            }, "");
        }

        if (_curGo != null)
        {
            // 放大缩小
            GestureOperation.Instance.AddPinchListener(_curGo);
            // The callback reads _curGo when it runs, so after a swap it rotates the shown model;
            // a drag of 10 turns it 6 degrees about Y in the negative direction.
            GestureOperation.Instance.AddDragCallback((move) =>
            {
                if (_curGo != null)
                {
                    _curGo.transform.Rotate(new Vector3(0, 1, 0), -move * 0.6f);
                }
            });
        }
    }
    
    /// <summary>
    /// Instantiates models/ plus Letter under GoModel and applies the row's placement.
    /// </summary>
    GameObject createModel(ModelInfo info)
    {
        GameObject go = MyUtils.AddChild(Resources.Load<GameObject>("models/" + info.Letter), GoModel, false);

        resetModel(go, info);

        return go;
    }

    /// <summary>
    /// Zero values choose defaults: a zero Pos gives (0,30,0), otherwise 20 is added to y; a zero
    /// Rotation gives y -145; Scale 0 gives 150. Scale is then multiplied by _modelReSize, and
    /// LandscapeLeft enlarges by 1.2 and lowers by 30. Example: Scale 160 on a phone gives 128, or
    /// 153.6 in LandscapeLeft.
    /// </summary>
    void resetModel(GameObject go, ModelInfo info)
    {
        if (info.Pos == Vector3.zero)
        {
            go.transform.localPosition = new Vector3(0, 30, 0);
        }
        else
        {
            go.transform.localPosition = info.Pos + new Vector3(0, 20, 0);
        }

        if (info.Rotation == Vector3.zero)
        {
            go.transform.localEulerAngles = new Vector3(0, -145, 0);
        }
        else
        {
            go.transform.localEulerAngles = info.Rotation;
        }

        if (info.Scale == 0)
        {
            go.transform.localScale = Vector3.one * 150 * _modelReSize;
        }
        else
        {
            go.transform.localScale = Vector3.one * info.Scale * _modelReSize;
        }

        if (Screen.orientation == ScreenOrientation.LandscapeLeft)
        {
            go.transform.localScale = go.transform.localScale * 1.2f;
            go.transform.localPosition = go.transform.localPosition - new Vector3(0, 30, 0);
        }
    }

    /// <summary>
    /// Type 0 puts one line at y -330 and plays the book audio. Type 1 hides both models and places
    /// two lines at 0 and -250 when there are two Chinese entries, or one line at -160 otherwise;
    /// it then grows the text from zero scale over one second.
    /// </summary>
    void initText()
    {
        if (_curInfo.Type == 0)
        {
            CreateText(_curInfo.Chinese[0], _curInfo.Spell[0], -330);
        }
        else
        {
            _curGo.SetActive(false);

            if (_otherGo != null)
            {
                _otherGo.SetActive(false);
            }

            if (_curInfo.Chinese.Length > 1)
            {
                CreateText(_curInfo.Chinese[0], _curInfo.Spell[0], 0);

                CreateText(_curInfo.Chinese[1], _curInfo.Spell[1], -250);
            }
            else
            {
                CreateText(_curInfo.Chinese[0], _curInfo.Spell[0], -160);
            }
        }
        
        Vector2 scale = _textParent.transform.localScale;
        if (_curInfo.Type == 1)
        {
            _textParent.transform.localScale = Vector3.zero;

            _textParent.transform.DOScale(scale, 1).SetEase(Ease.Linear).OnComplete(delegate ()
            {
                if (_isPlayingAnim)
                {
                    return;
                }
            });
        }
        else
        {
            _textParent.transform.localScale = scale;
            playAudio();
        }
        _textParent.SetActive(true);
    }

    /// <summary>
    /// Plays the slice of the book's single audio file given by MusicInfo[CurDataId], whose two
    /// entries are start and end in milliseconds. Without an entry it logs and returns.
    /// </summary>
    void playAudio()
    {
        if (!UnitySingleton<GameManager>.Instance.CurBookInfo.MusicInfo.ContainsKey(UnitySingleton<GameManager>.Instance.CurDataId) ||
            !UnitySingleton<GameManager>.Instance.CurBookInfo.MusicInfo.ContainsKey(UnitySingleton<GameManager>.Instance.CurDataId))
        {
            Debug.Log("音频配置错误!");
            return;
        }

        int startTime = int.Parse(UnitySingleton<GameManager>.Instance.CurBookInfo.MusicInfo[UnitySingleton<GameManager>.Instance.CurDataId][0]);
        int endTime = int.Parse(UnitySingleton<GameManager>.Instance.CurBookInfo.MusicInfo[UnitySingleton<GameManager>.Instance.CurDataId][1]);
        // The file is loaded from the book directory once and cached on CurBookInfo.Audio, so
        // later calls play at once; a decode failure is reported and nothing plays.
        if (UnitySingleton<GameManager>.Instance.CurBookInfo.Audio == null)
        {
            UnitySingleton<WWWUtils>.Instance.DownLoad("file://" + UnitySingleton<GameManager>.Instance.GetDir(UnitySingleton<GameManager>.Instance.CurBookInfo.Isbn) + "/music/" + UnitySingleton<GameManager>.Instance.CurBookInfo.Isbn + ".mp3", (WWW www) =>
            {
                try
                {
                    UnitySingleton<GameManager>.Instance.CurBookInfo.Audio = www.GetAudioClip(false, true);
                }
                catch (Exception ex)
                {                   
                    BuglyAgent.ReportException(ex, "========>isbn:" + UnitySingleton<GameManager>.Instance.CurBookInfo.Isbn + "该书本的音频资源错误！");
                    return;
                }

                if (UnitySingleton<GameManager>.Instance.CurBookInfo.MusicInfo.ContainsKey(UnitySingleton<GameManager>.Instance.CurDataId))
                {
                    UnitySingleton<AudioManager>.Instance.PlaySound(UnitySingleton<GameManager>.Instance.CurBookInfo.Audio, startTime, endTime);
                }
            });
        }
        else
        {
            UnitySingleton<AudioManager>.Instance.PlaySound(UnitySingleton<GameManager>.Instance.CurBookInfo.Audio, startTime, endTime);
        }

        // Blocks Type 0 replays for the slice length: a slice from 2500 to 4000 gives 1.5 s.
        _isCanPlayAuido = false;
        float sec = (endTime - startTime) / 1000f;
        Timing.Instance.AddTimingEvent("readIntroduce2", sec, () =>
        {
            if (!_isCanPlayAuido)
            {
                _isCanPlayAuido = true;
            }
        }, "");
    }

    /// <summary>
    /// Clones the line template and, for each character, the template's cn child, writing the
    /// character and spell[i] above it; spell needs at least cn.Length entries.
    /// </summary>
    void CreateText(string cn, string[] spell, float posY)
    {
        float posX = 0;
        GameObject parent = MyUtils.AddChild(_goWord, _textParent, false);
        GameObject child = _goWord.transform.Find("cn").gameObject;
        for (int i = 0; i < cn.Length; i++)
        {
            GameObject go = MyUtils.AddChild(child, parent, false);           
            go.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(posX, 0);
            Text cnText = go.GetComponent<Text>();
            cnText.text = cn.Substring(i, 1);
            Text spellText = go.transform.Find("spell").GetComponent<Text>();
            spellText.text = spell[i];
            // posX sums character widths plus a 20 gap between characters. When the pinyin is
            // wider, half the excess is added after the character; for characters after the first,
            // the character also shifts right by that half and another half is added. Two 40-wide
            // characters with pinyin 40 and 60: the second sits at 70 and posX ends at 120.
            posX += cnText.preferredWidth;
            
            if (i < cn.Length - 1)
            {
                posX += 20;
            }          

            if (spellText.preferredWidth > cnText.preferredWidth)
            {
                float offset = (spellText.preferredWidth - cnText.preferredWidth) * 0.5f;
                posX += offset;
                if (i > 0)
                {
                    go.transform.GetComponent<RectTransform>().anchoredPosition = new Vector2(go.transform.GetComponent<RectTransform>().anchoredPosition.x + offset, 0);
                    posX += offset;
                }
            }

            go.SetActive(true);
        }
        
        // Centers the line by half its width, shifted 47 to the right; the example above gives x =
        // -13.
        parent.transform.localPosition = new Vector2(-posX * 0.5f + 47, posY);      
        parent.SetActive(true);
        _goWord.SetActive(true);
    }

    /// <summary>
    /// Keeps child 0, the template, and destroys every added line. Destroy is deferred to the end
    /// of the frame, so the child count stays fixed during the loop.
    /// </summary>
    void clearText()
    {
        Timing.Instance.RemoveTimingEvent("textAnim");
        if (_textParent == null)
        {
            return;
        }
        if (_textParent.transform.childCount > 1)
        {
            for (int i = 1; i < _textParent.transform.childCount; i++)
            {
                Destroy(_textParent.transform.GetChild(i).gameObject);
            }
        }
    }

    /// <summary>
    /// Ignored while an animation runs or when there is no model. When a linked model exists and
    /// the current one has already played once, control passes to playOtherAnim.
    /// </summary>
    public void PlayAnim(bool loop = false)
    {
        if (_isPlayingAnim || _curGo == null)
        {
            return;
        }

        if (_otherGo != null && !_isFirstPlayAnim)
        {
            playOtherAnim();
            return;
        }

        if (_anim == null)
        {
            _anim = _curGo.transform.GetChild(0).GetComponent<Animator>();
            if (_anim == null)
            {
                return;
            }
        }

        _isPlayingAnim = true;
        // Type 1 removes the text and restores the model's placement before playing, and starts
        // the book audio unless reached through playOtherAnim. Type 0 starts the audio only when
        // the last slice has finished.
        if (_curInfo.Type == 1)
        {
            clearText();
            resetModel(_curGo, _curInfo);

            _curGo.SetActive(true);
            Timing.Instance.RemoveTimingEvent("readIntroduce");
            if (!_isPlayOtherAnim)
            {
                playAudio();
            }
        }
        else
        {
            if (_isCanPlayAuido)
            {
                playAudio();
            }
        }

        // The looping path holds the anim bool for a fixed 5 s, then clears it and, for Type 1,
        // shows the text again; Update polling stays off here.
        if (loop)
        {
            _anim.SetBool("anim", true);
            _bUpdate = false;
            Timing.Instance.AddTimingEvent("AnimFinished", 5, () =>
            {
                _isPlayingAnim = false;
                if (_anim != null)
                {
                    _anim.SetBool("anim", false);
                    if (_curInfo.Type == 1)
                    {
                        initText();
                    }
                }
            }, "");
        }
        else
        {
            // If the anim state is already at its end, it is switched to Empty and restarted 0.1 s
            // later so it plays again from the start; Update then watches for its end.
            if (_anim.GetCurrentAnimatorStateInfo(0).IsName("anim") && _anim.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.95f)
            {
                _anim.Play("Empty");
                Timing.Instance.AddTimingEvent("shuiguoAnim", 0.1f, () =>
                {
                    _anim.Play("anim");
                }, "");
            }
            else
            {
                _anim.Play("anim");
            }

            _bUpdate = true;
        }

        // A model-specific sound named after Letter plays alongside the animation, when one
        // exists.
        AudioClip clip = Resources.Load<AudioClip>("audio/model/sounds/" + _curInfo.Letter);
        if (clip != null)
        {
            UnitySingleton<AudioManager>.Instance.PlayOtherSound(clip);
        }
    }

    /// <summary>
    /// For the non-looping path, normalizedTime 0.95 in the anim state counts as finished: the
    /// flags are cleared, then the linked model plays if Connect is set, or the text shows for Type
    /// 1.
    /// </summary>
    void Update()
    {
        if (_bUpdate)
        {
            if (_isPlayingAnim)
            {
                if (_anim != null)
                {
                    if (_anim.GetCurrentAnimatorStateInfo(0).IsName("anim"))
                    {
                        float time = _anim.GetCurrentAnimatorStateInfo(0).normalizedTime;
                        if (time >= 0.95f)
                        {
                            _bUpdate = false;

                            _isPlayingAnim = false;
                            
                            _isFirstPlayAnim = false;                            
                            if (!string.IsNullOrEmpty(_curInfo.Connect))
                            {
                                playOtherAnim();
                                return;
                            }

                            if (_curInfo.Type == 1)
                            {
                                initText();
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Swaps the pair and plays the newly shown model. _isFirstPlayAnim is set true so PlayAnim
    /// plays this model rather than switching back, and _isPlayOtherAnim keeps a Type 1 model from
    /// restarting the book audio.
    /// </summary>
    void playOtherAnim()
    {
        GameObject go = _otherGo;
        _otherGo = _curGo;
        _curGo = go;

        ModelInfo info = _otherInfo;
        _otherInfo = _curInfo;
        _curInfo = info;

        _isFirstPlayAnim = true;
        _isPlayOtherAnim = true;
        _otherGo.SetActive(false);
        _curGo.SetActive(true);
        _anim = _curGo.transform.GetChild(0).GetComponent<Animator>();
        PlayAnim(_curInfo.AnimType == 1);
    }

    public void PlayNameSound()
    {
        if (_curGo == null)
        {
            return;
        }
    }

    void showScan(bool show)
    {

    }

    /// <summary>
    /// Cancelling these timers by name keeps a pending callback from acting on a model after it is
    /// cleared; Back calls this too.
    /// </summary>
    void removeTimeListener()
    {
        Timing.Instance.RemoveTimingEvent("playAnim");
        Timing.Instance.RemoveTimingEvent("AnimFinished");
        Timing.Instance.RemoveTimingEvent("readIntroduce");
        Timing.Instance.RemoveTimingEvent("readIntroduce2");
    }

    public void Back()
    {
        removeTimeListener();
    }

    /// <summary>
    /// Lowercases the key to match the lowercased Letter keys; returns null when absent.
    /// </summary>
    public ModelInfo GetModelInfoByLetter(string letter)
    {
        letter = letter.ToLower();
        if (_modelDc.ContainsKey(letter))
        {
            return _modelDc[letter];
        }

        return null;
    }

    /// <summary>
    /// Linear scan returning the first row found whose IsbnList holds the exact id, or null.
    /// </summary>
    public ModelInfo GetModelInfoByIsbn(string isbn)
    {     
        foreach (ModelInfo info in _modelDc.Values)
        {
            if (info.IsbnList != null)
            {
                for (int i = 0; i < info.IsbnList.Length; i++)
                {
                    if (info.IsbnList[i].Equals(isbn))
                    {
                        return info;
                    }
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Parses the spelling CSV from its third line; the columns are ID, letter, level, picture,
    /// word, model name and model spelling. A letter with |-separated forms is a final (Type 0)
    /// whose forms are indexed by tone; a letter with a single form is an initial (Type 1).
    /// </summary>
    void initSpellConfig()
    {
        TextAsset configText = Resources.Load<TextAsset>("config/spellData");
        if (configText != null && !string.IsNullOrEmpty(configText.text))
        {
            string[] lines = configText.text.Split('\n');
            for (int i = 2; i < lines.Length; i++)
            {
                
                if (!string.IsNullOrEmpty(lines[i]))
                {
                    string[] strs = lines[i].Replace("\r", string.Empty).Split(new char[] { ',' });

                    SpellInfo info = new SpellInfo();
                    if (!string.IsNullOrEmpty(strs[0]))
                    {
                        info.ID = strs[0];
                    }
                    string[] tempStrs = strs[1].Split(new char[] { '|' });
                    // v stands for ü, in the key form only.
                    tempStrs[0] = tempStrs[0].Replace("v", "ü");
                    info.Letter = tempStrs[0];
                    if (tempStrs.Length > 1)
                    {
                        info.Type = 0;
                        info.Letters = tempStrs;
                    }
                    else
                    {
                        info.Type = 1;
                    }
                    info.Level = int.Parse(strs[2]);
                    info.Pic = strs[3];
                    info.Word = strs[4];
                    info.ModelName = strs[5];
                    info.ModelSpell = strs[6];

                    // Only IDs up to 47 enter the table; a repeated letter among them makes Add
                    // throw.
                    if (int.Parse(info.ID) <= 47)
                    {
                        _spellDc.Add(info.Letter, info);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reads model rows after the header and stops at the first row with an empty first column.
    /// Each pinyin column holds |-separated phrases of space-separated syllables; each syllable is
    /// rebuilt by GetChineseSpell and its parts are joined into one string.
    /// </summary>
    void initModelConfig()
    {
        TextAsset configText = Resources.Load<TextAsset>("config/modelData");
        if (configText == null || string.IsNullOrEmpty(configText.text))
        {
            Debug.Log("erro load config chineseData!!!");
            return;
        }
        string[] lines = configText.text.Split('\n');
        for (int i = 1; i < lines.Length; i++)
        {
            string[] strs = lines[i].Replace("\r", string.Empty).Split(new char[] { ',' });
            if (string.IsNullOrEmpty(strs[0]))
            {
                break;
            }
            ModelInfo info = new ModelInfo();
            info.Letter = strs[0].ToLower();
            info.Chinese = strs[1].Split(new char[] { '|' });
            string[] spellStrs = strs[2].Split(new char[] { '|' });
            for (int j = 0; j < spellStrs.Length; j++)
            {
                string[] tempStrs = spellStrs[j].Split(new char[] { ' ' });
                string[] allSpell = new string[tempStrs.Length];
                for (int k = 0; k < tempStrs.Length; k++)
                {
                    string[] subStrs = GetChineseSpell(tempStrs[k]);
                    string tempSpell = string.Empty;
                    for (int h = 0; h < subStrs.Length; h++)
                    {
                        tempSpell += subStrs[h];
                    }
                    allSpell[k] = tempSpell;
                }
                info.Spell.Add(allSpell);
            }
            // Only the text 1 selects type 1; anything else gives 0.
            info.Type = strs[3].Equals("1") ? 1 : 0;
            info.AnimType = strs[4].Equals("1") ? 1 : 0;
            if (!string.IsNullOrEmpty(strs[5]))
            {
                string[] infoStrs = strs[5].Split(new char[] { '|' });
                info.Pos = new Vector3(float.Parse(infoStrs[0]), float.Parse(infoStrs[1]), float.Parse(infoStrs[2]));
            }
            if (!string.IsNullOrEmpty(strs[6]))
            {
                string[] infoStrs = strs[6].Split(new char[] { '|' });
                info.Rotation = new Vector3(float.Parse(infoStrs[0]), float.Parse(infoStrs[1]), float.Parse(infoStrs[2]));
            }
            if (!string.IsNullOrEmpty(strs[7]))
            {
                // Integer division runs first: 200 gives 160 and 7 gives 4.
                info.Scale = int.Parse(strs[7]) / 5 * 4;
            }
            if (!string.IsNullOrEmpty(strs[8]))
            {
                info.Connect = strs[8].ToLower();
            }
            if (!string.IsNullOrEmpty(strs[9]))
            {
                info.IsbnList = strs[9].ToLower().Split(new char[] { '|' });
            }

            // A repeated Letter makes Add throw.
            _modelDc.Add(info.Letter, info);
            ModelTestInfoList.Add(info);
        }
    }

    /// <summary>
    /// Splits a syllable ending in a tone digit into its initial, optional medial and toned final,
    /// all looked up in _spellDc. The final is tried as the two letters before the tone, then one,
    /// then three; the initial is tried as the first two letters, then the first one.
    /// </summary>
    public string[] GetChineseSpell(string spell)
    {
        spell = spell.ToLower();
        int tone = int.Parse(spell.Substring(spell.Length - 1, 1));
        string yunmu = string.Empty;
        string subSpell = string.Empty;
        SpellInfo curInfo;

        // A syllable of one letter plus tone returns only the toned final; for example, a1 gives
        // the Letters[1] form of a.
        if (spell.Length < 3)
        {
            subSpell = spell.Substring(spell.Length - 2, 1);
            curInfo = GetSpellInfoById(subSpell);
            if (curInfo != null && curInfo.Type == 0)
            {
                yunmu = curInfo.Letters[tone];
                return new string[] { yunmu };
            }
        }

        subSpell = spell.Substring(spell.Length - 3, 2);
        curInfo = GetSpellInfoById(subSpell);
        if (curInfo != null && curInfo.Type == 0)
        {
            yunmu = curInfo.Letters[tone];
        }
        else
        {
            subSpell = spell.Substring(spell.Length - 2, 1);
            curInfo = GetSpellInfoById(subSpell);
            if (curInfo != null && curInfo.Type == 0)
            {
                yunmu = curInfo.Letters[tone];
            }
            else
            {
                subSpell = spell.Substring(spell.Length - 4, 3);
                curInfo = GetSpellInfoById(subSpell);
                if (curInfo != null && curInfo.Type == 0)
                {
                    yunmu = curInfo.Letters[tone];
                }
                else
                {
                    Debug.Log(spell + " 查不到该字母的韵母！！！");
                }
            }
        }

        // A final that covers the whole syllable needs no initial.
        if (spell.Length - 1 == subSpell.Length)
        {
            return new string[] { yunmu };
        }

        string shengmu = string.Empty;
        string tempSpell = spell.Substring(0, 2);
        if (_spellDc.ContainsKey(tempSpell) && _spellDc[tempSpell].Type == 1)
        {
            shengmu = _spellDc[tempSpell].Letter;
        }
        else
        {
            tempSpell = spell.Substring(0, 1);
            if (_spellDc.ContainsKey(tempSpell) && _spellDc[tempSpell].Type == 1)
            {
                shengmu = _spellDc[tempSpell].Letter;
            }
            else
            {
                Debug.Log(spell + " 查不到该字母的声母！！！");
            }
        }

        // When exactly one letter sits between initial and final, it is returned as the medial.
        // For xiao3, with final ao and initial x (xi not being an initial), the result is x, i and
        // the tone-3 form of ao.
        if (spell.Length - 1 == subSpell.Length + tempSpell.Length + 1)
        {
            string relationSpell = spell.Substring(tempSpell.Length, 1);
            return new string[] { shengmu, relationSpell, yunmu };
        }
        return new string[] { shengmu, yunmu };
    }

    /// <summary>
    /// Normalizes a lookup key: a trailing 1 is removed, any key ending in d becomes d, ue returns
    /// a fresh final with its five tone forms, v becomes ü, and digits 1 to 4 are dropped. Returns
    /// null when the key is absent.
    /// </summary>
    public SpellInfo GetSpellInfoById(string letter)
    {
        if (letter.EndsWith("1"))
        {
            letter = letter.Replace("1", string.Empty);
        }
        if (letter.EndsWith("d"))
        {
            letter = "d";
        }
        if (letter.Equals("ue"))
        {
            return new SpellInfo()
            {
                Letter = "ue",
                Type = 0,
                Letters = new string[] { "ue", "uē", "ué", "uě", "uè" }
            };
        }
        letter = letter.Replace("v", "ü");
        letter = letter.Replace("1", string.Empty);
        letter = letter.Replace("2", string.Empty);
        letter = letter.Replace("3", string.Empty);
        letter = letter.Replace("4", string.Empty);
        if (_spellDc.ContainsKey(letter))
        {
            return _spellDc[letter];
        }

        return null;
    }
}
