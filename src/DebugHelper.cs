/// <summary>
/// 场景中的调试开关
/// </summary>
public class DebugHelper : MonoSingletonManager<DebugHelper>
{
    public bool IsDebug = true;

    public void Init()
    {
        // This takes effect only when Init runs, so a later change to IsDebug needs another Init.
        Log.Enabled = IsDebug;
    }
}
