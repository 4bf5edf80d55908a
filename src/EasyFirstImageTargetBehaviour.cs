/*
 * Overrides both handlers: a loaded cover adds nothing to the EasyARManager count, and a found
 * cover reports its GameObject name to LocalFoundFirstPic.
 */
using EasyAR;

/// <summary>
/// 封面识别图：不计入加载进度，识别到时切换书籍
/// </summary>
public class EasyFirstImageTargetBehaviour : EasyImageTargetBehaviour
{
    protected override void OnTargetLoad(ImageTargetBehaviour behaviour, bool status)
    {
    }

    protected override void OnTargetFound(ImageTargetBehaviour behaviour)
    {
        UnitySingleton<GameManager>.Instance.LocalFoundFirstPic(gameObject.name);
    }
}
