/*
 * Adds log entries: each AddLog call spawns a pooled prefab, parents it under root (or under this
 * object if root is unset), resets its scale and fills it with the id and count.
 */
using VallaRo.Storage;
using UnityEngine;

public class ItemsLogManager : MonoBehaviour {

    public static ItemsLogManager instance;

    public GameObject prefab;

    public Transform root;

	
    public void AddLog(int id, int count)
    {
        var go = SmartPool.Instance.Spawn(prefab);
        go.transform.SetParent(!root ? transform : root);
        go.transform.localScale = Vector3.one;
        go.GetComponent<LoggingSlot>().InitializeSlot(id, count);
    }

    void Awake()
    {
        instance = this;
    }
}
