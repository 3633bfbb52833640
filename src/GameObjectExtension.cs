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
}
