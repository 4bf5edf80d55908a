/*
 * Wraps the scene's EasyAR tracker and camera: each call finds the component with FindObjectOfType
 * and does nothing when none exists. TotalNum and CurNum form a shared load counter that the
 * image-target behaviours increment and compare against to report progress.
 */
using EasyAR;

/// <summary>
/// 本地识别的开关与摄像头切换
/// </summary>
public class EasyARManager : UnitySingleton<EasyARManager>
{
    /// <summary>
    /// 需要加载的识别图总数
    /// </summary>
    public int TotalNum;

    /// <summary>
    /// 已加载的识别图数
    /// </summary>
    public int CurNum;

    public void StartTrack()
    {
        ImageTrackerBehaviour tracker = FindObjectOfType<ImageTrackerBehaviour>();
        if (tracker != null)
        {
            tracker.StartTrack();
        }
    }

    public void StopTrack()
    {
        ImageTrackerBehaviour tracker = FindObjectOfType<ImageTrackerBehaviour>();
        if (tracker != null)
        {
            tracker.StopTrack();
        }
    }

    /// <summary>
    /// true: 后置摄像头, false: 前置摄像头
    /// </summary>
    public void SwichCamera(bool isMain)
    {
        CameraDeviceBehaviour camera = FindObjectOfType<CameraDeviceBehaviour>();
        if (camera == null)
        {
            return;
        }
        // The camera is closed before its device type changes and reopened afterwards, so the
        // switch applies to the newly chosen device.
        camera.StopAndClose();
        camera.CameraDeviceType = isMain ? CameraDeviceBaseBehaviour.DeviceType.CameraMain : CameraDeviceBaseBehaviour.DeviceType.CameraFront;
        camera.OpenAndStart();
    }
}
