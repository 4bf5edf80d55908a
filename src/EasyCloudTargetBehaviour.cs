/*
 * Forwards cloud-recognition hits from the CloudRecognizerBehaviour on the same GameObject to
 * GameManager.CloudFound. A name equal to the last one reported is dropped until ResetName clears
 * it. Awake subscribes, so that component must be present.
 */
using EasyAR;
using UnityEngine;

/// <summary>
/// 云识别：识别到的名字交给GameManager，同一名字在ResetName前只报一次
/// </summary>
public class EasyCloudTargetBehaviour : MonoBehaviour
{
    CloudRecognizerBehaviour _cloudRecognizer;

    string _lastName = string.Empty;

    void Awake()
    {
        _cloudRecognizer = GetComponent<CloudRecognizerBehaviour>();
        _cloudRecognizer.TargetRecognized += onTargetRecognized;
    }

    void onTargetRecognized(string targetName)
    {
        // Only consecutive repeats are filtered, so the names A, B, A are all reported.
        if (targetName == _lastName)
        {
            return;
        }
        _lastName = targetName;
        UnitySingleton<GameManager>.Instance.CloudFound(targetName);
    }

    public void StartTrack()
    {
        _cloudRecognizer.StartRecognition();
    }

    public void PauseTrack()
    {
        _cloudRecognizer.StopRecognition();
    }

    public void ResetName()
    {
        _lastName = string.Empty;
    }
}
