/*
 * Hooks the target's load and found events. Each successful load bumps the shared EasyARManager
 * counter and reports the percentage, and the last load signals that EasyAR setup has finished. A
 * found target reports its GameObject name to GameManager.LocalFound.
 */
using EasyAR;

/// <summary>
/// 书页识别图：加载完成时更新进度，识别到时播放该页
/// </summary>
public class EasyImageTargetBehaviour : ImageTargetBehaviour
{
    protected void Awake()
    {
        TargetLoad += OnTargetLoad;
        TargetFound += OnTargetFound;
    }

    protected virtual void OnTargetLoad(ImageTargetBehaviour behaviour, bool status)
    {
        if (!status)
        {
            return;
        }
        EasyARManager manager = UnitySingleton<EasyARManager>.Instance;
        manager.CurNum++;
        // This is an integer percent: 3 of 8 loaded gives 300 / 8 = 37. TotalNum must be set above
        // zero before any target loads.
        UnitySingleton<GameManager>.Instance.MainPanel.GoLoadImgProgress(manager.CurNum * 100 / manager.TotalNum);
        if (manager.CurNum == manager.TotalNum)
        {
            UnitySingleton<GameManager>.Instance.InitEasyARFinished();
        }
    }

    protected virtual void OnTargetFound(ImageTargetBehaviour behaviour)
    {
        UnitySingleton<GameManager>.Instance.LocalFound(gameObject.name);
    }
}
