using UnityEngine;
using System.Runtime.InteropServices;

public class SvUDID : MonoBehaviour 
{
#if UNITY_IOS
    [DllImport ("__Internal")]
    private static extern string _getUUID(); 
    
    [DllImport ("__Internal")]
    private static extern void _SavePhoto(string readAddr); 
#endif


    private string _cptrAddr;

    public static string getUUID()
    {
        if(Application.platform != RuntimePlatform.OSXEditor)
        {
#if UNITY_IOS
            return _getUUID();
#endif
        }
        return string.Empty;
    }
    //保存照片
    public static void savePhote(string readAddr)
    {
        if(Application.platform != RuntimePlatform.OSXEditor)
        {
#if UNITY_IOS
            _SavePhoto(readAddr);
#endif
        }
    }
}
