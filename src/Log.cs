/// <summary>
/// 调试日志，Enabled关闭时不输出
/// </summary>
public static class Log
{
    /// <summary>
    /// It is public and static, so DebugHelper.Init overwrites it from its inspector flag.
    /// </summary>
    public static bool Enabled = true;

    public static void Debug(string msg)
    {
        if (Enabled)
        {
            UnityEngine.Debug.Log(msg);
        }
    }
}
