using GALMEZA.Patterns;
using UnityEngine;

/// <summary>
/// The singleton whose subclasses set up in OnAwake: Awake registers the object, then calls OnAwake.
/// </summary>
public class SingletonMonoBehaviour<T> : Singleton<T> where T : MonoBehaviour
{
    public override void Awake()
    {
        base.Awake();
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }
}
