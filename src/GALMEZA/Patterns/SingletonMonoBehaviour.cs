using UnityEngine;

/// <summary>
/// One object of T per scene. Awake registers the object and calls OnAwake; Instance asked before
/// that finds it in the scene, and is null when the scene holds none.
/// </summary>
public class SingletonMonoBehaviour<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance == null)
                _instance = FindObjectOfType<T>();
            return _instance;
        }
    }

    public virtual void Awake()
    {
        _instance = this as T;
        OnAwake();
    }

    protected virtual void OnAwake()
    {
    }
}
