// Stand-in for Bugly (the crash reporting SDK): reports are written to the log instead of sent.
using System;
using UnityEngine;

public static class BuglyAgent
{
    public static void ConfigDebugMode(bool enable) { }
    public static void EnableExceptionHandler() { }
    public static void InitWithAppId(string appId) { }

    public static void ReportException(Exception e, string message)
    {
        Debug.Log("[bugly] " + message + (e == null ? "" : " | " + e.GetType().Name + ": " + e.Message));
    }
}
