/*
 * Gives each MonoBehaviour subclass T its own static reference, looked up in the loaded scene on
 * first request and cleared when that object is destroyed. No object is ever created here, so
 * GetInstance returns null when no T exists.
 */
using UnityEngine;

/// <summary>
/// 需要继承MonoBehaviour的单例不需要的抽象类
/// </summary>
/// <typeparam name="T">传入依赖的子类</typeparam>
public abstract class MonoSingletonManager<T> : MonoBehaviour where T : MonoSingletonManager<T> //要求有泛型T约束，如果T没有继承与MonoSingletonManager<T> 会报错
{
    protected static T instance;    // 静态的本类实例 （传入T约束）

    protected MonoSingletonManager()
    {
    }

    /// <summary>
    /// 返回当前的实例对象
    /// </summary>
    /// <returns></returns>
    public static T GetInstance()
    {
        if (instance == null)
        {
            //去场景中找这个实例
            instance = FindObjectOfType<T>();
        }
        return instance;
    }

    /// <summary>
    /// 虚方法 子类中可以重写
    /// </summary>
    protected virtual void OnDestroy()
    {
        // Clearing the reference lets the next GetInstance search the scene again.
        instance = null; //把对象的引用置空，方便GC回收
    }
}
