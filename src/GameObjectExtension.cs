using UnityEngine;
public static class GameObjectExtension
{
    /// <summary>
    /// Sets the active all.
    /// </summary>
    /// <param name="objects">Objects.</param>
    /// <param name="state">If set to <c>true</c> state.</param>
    public static void SetActiveAll(this GameObject[] objects, bool state)
    {
        if (objects != null)
        {
            foreach (GameObject go in objects)
            {
                if (go != null)
                    go.SetActive(state);
            }
        }

    }

    /// <summary>
    /// The component of type T on the object, added when it has none. Unity's null check is used,
    /// so a destroyed component counts as none.
    /// </summary>
    public static T GetOrAddComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        return component ? component : go.AddComponent<T>();
    }
}
