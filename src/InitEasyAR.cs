/*
 * Loads EasyAR image targets from JSON and binds each valid one to one image tracker found under
 * this object. Start calls BuildEasyAR once, which starts the engine and creates the parent for
 * cover-picture targets. Init later replaces the main target set: it calls Unload, rebuilds the
 * "Target" parent, then loads from a JSON string, one file or a folder. Main targets are recorded
 * in _imgTargets so Unload can detach them, while cover targets sit under their own parent and are
 * removed one at a time by name. The tracker reference is looked up lazily and then shared by both
 * kinds.
 */
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using EasyAR;

public class InitEasyAR : MonoBehaviour
{
    private ImageTrackerBehaviour _ARTracker = null;
    private GameObject _targetsParent = null;
    private GameObject _firstRePicParent = null;
    public bool IsBuild = false;
    private string key = "YOUR_EASYAR_LICENSE_KEY";
	
    private List<ImageTarget> _targetList = new List<ImageTarget>();
    private List<ImageTarget> _totalTargetList = new List<ImageTarget>();
    private List<EasyImageTargetBehaviour> _imgTargets = new List<EasyImageTargetBehaviour>();

    private List<ImageTarget> _firstPicTargetList = new List<ImageTarget>();

    void Start()
    {
        BuildEasyAR();
    }

	public void BuildEasyAR() {
        // Mobile devices use the main camera; other platforms let EasyAR pick the device.
        if (Application.isMobilePlatform)
        {
            transform.Find("CameraDevice").GetComponent<CameraDeviceBehaviour>().CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.CameraMain;
        }
        else
        {
            transform.Find("CameraDevice").GetComponent<CameraDeviceBehaviour>().CameraDeviceType = CameraDeviceBaseBehaviour.DeviceType.Auto;
        }


        ARBuilder.Instance.InitializeEasyAR(key);
        ARBuilder.Instance.EasyBuild();
        // Keeps the screen from dimming while the camera tracks.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        IsBuild = true;
        // This parent is created only here, and CreatFirstPicTarget and UnloadFirstTargets both
        // use it, so InitFirstPicTargets must not run before BuildEasyAR.
        _firstRePicParent = new GameObject("FirstPicTarget");
    }

    public void Init(string path, bool isJsonString)
    {
        // Unload runs first so the previous set is detached and its parent destroyed before the
        // new "Target" parent is made; CreatTarget needs this parent to exist.
        Unload();
        _targetsParent = new GameObject("Target");
        if (isJsonString)
        {
            LoadTargetByJsonString(path);
        }
        else
        {
            LoadTargetByJsonPath(path);
        }
    }

    public void Unload()
    {
        // Targets bound to the tracker are unloaded; the lists and the "Target" parent are
        // cleared even when no target was valid.
        if (_ARTracker != null && _imgTargets.Count > 0)
        {
            for (int i = 0; i < _imgTargets.Count; i++)
            {
                _ARTracker.UnloadImageTargetBehaviour(_imgTargets[i]);
            }
        }
        _imgTargets.Clear();
        _targetList.Clear();
        _totalTargetList.Clear();

        if (_targetsParent != null)
            DestroyImmediate(_targetsParent);
    }
    //加载目标(传json字符串)
    private void LoadTargetByJsonString(string json)
    {
        _targetList = ImageTargetBaseBehaviour.LoadListFromJsonString(json, StorageType.Absolute);
        // _targetList is replaced by this load, but _totalTargetList is appended to; Unload
        // empties both before each Init.
        _totalTargetList.AddRange(_targetList);
        initImageTargets();
    }

    private void LoadTargetByJsonPath(string path)
    {
        Debug.Log("Target json path :"+ path);
        // A path ending in ".json" is read as one file; anything else is treated as a folder, and
        // every .json file below it, including subfolders, is loaded and appended.
        if (path.EndsWith(".json"))
        {
            List<ImageTarget> list = ImageTargetBaseBehaviour.LoadListFromJsonFile(path, StorageType.Absolute);
            _totalTargetList.AddRange(list);
        }
        else
        {
            string[] files = Directory.GetFiles(path, "*.json", SearchOption.AllDirectories);
            for (int i = 0; i < files.Length; i++)
            {
                List<ImageTarget> list = ImageTargetBaseBehaviour.LoadListFromJsonFile(files[i], StorageType.Absolute);
                _totalTargetList.AddRange(list);
            }
        }
        initImageTargets();
    }

    //初始连接tracker
    void initImageTargets()
    {
        EasyImageTargetBehaviour easyTarget;
		// The count includes invalid targets. For example, three loaded targets with one invalid
		// gives TotalNum 3, while only two target objects are created.
		int totalNum = _totalTargetList.Count;
		
		UnitySingleton<EasyARManager>.Instance.TotalNum = totalNum;
		UnitySingleton<EasyARManager>.Instance.CurNum = 0;
		
		Log.Debug("总共识别图:" + totalNum);
        if (_ARTracker == null)
        {
            _ARTracker = transform.Find("LocalImageTracker").GetComponent<ImageTrackerBehaviour>();
        }
        // Only valid targets get a GameObject; each is bound to the tracker before being set up
        // with its target data.
        foreach (ImageTarget imgTarget in _totalTargetList.Where(t => t.IsValid))
        {
            CreatTarget(imgTarget.Name, out easyTarget);
            easyTarget.Bind(_ARTracker);
            easyTarget.SetupWithTarget(imgTarget);
        }
    }

	

    private void CreatTarget(string targetName, out EasyImageTargetBehaviour targetBehaviour)
    {
        GameObject tempTarget = new GameObject(targetName);
        targetBehaviour = tempTarget.AddComponent<EasyImageTargetBehaviour>();
        tempTarget.transform.parent = _targetsParent.transform;
        tempTarget.transform.localPosition = Vector3.zero;
        // Recording the behaviour here lets Unload detach it from the tracker later.
        _imgTargets.Add(targetBehaviour);
    }

    private void CreatFirstPicTarget(string targetName, out EasyFirstImageTargetBehaviour targetBehaviour)
    {
        GameObject tempTarget = new GameObject(targetName);
        targetBehaviour = tempTarget.AddComponent<EasyFirstImageTargetBehaviour>();
        // Cover targets are not added to _imgTargets, so Unload leaves them bound; only
        // UnloadFirstTargets removes them.
        tempTarget.transform.parent = _firstRePicParent.transform;
        tempTarget.transform.localPosition = Vector3.zero;
    }


    public void InitFirstPicTargets(string json)
    {
        List<ImageTarget> list = ImageTargetBaseBehaviour.LoadListFromJsonString(json, StorageType.Absolute);
        int num = list.Count;
        Log.Debug("总共封面识别图:" + num);
        // The list grows with each call; nothing shown clears it.
        _firstPicTargetList.AddRange(list);
        if (_ARTracker == null)
        {
            _ARTracker = transform.Find("LocalImageTracker").GetComponent<ImageTrackerBehaviour>();
        }
        EasyFirstImageTargetBehaviour etarget;
        foreach (ImageTarget imgTarget in list.Where(t => t.IsValid))
        {
            CreatFirstPicTarget(imgTarget.Name, out etarget);
            etarget.Bind(_ARTracker);
            etarget.SetupWithTarget(imgTarget);
        }
    }

    public void UnloadFirstTargets(string name)
    {
        // Find looks only at direct children by name; when none matches, the call does nothing.
        Transform ta = _firstRePicParent.transform.Find(name);
        if (ta != null)
        {
            _ARTracker.UnloadImageTargetBehaviour(ta.GetComponent<EasyImageTargetBehaviour>());
            DestroyImmediate(ta.gameObject);
        }
    }

    /// <summary>
    /// Pauses the engine when the app goes to the background and resumes it on return.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {

            Engine.Pause();
        }
        else
        {
            Engine.Resume();
        }
    }
}
