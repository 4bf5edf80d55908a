/*
 * Gives each component type T one shared instance, found in the loaded scene or else created on a
 * new GameObject that is kept across scene loads.
 */
using UnityEngine;

/// <summary>
/// MonoBehaviour单例：先在场景中找，找不到就新建一个跨场景保留的物体
/// </summary>
public class UnitySingleton<T> : MonoBehaviour where T : Component
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // Unity's overloaded == makes a destroyed instance compare equal to null, so after
            // destruction the next access searches again or creates a new one.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                if (_instance == null)
                {
                    GameObject obj = new GameObject(typeof(T).Name);
                    _instance = obj.AddComponent<T>();
                    DontDestroyOnLoad(obj);
                }
            }
            return _instance;
        }
    }
}
