/*
 * Turns a fire's light and optional flame object on or off, and keeps its transform in DayTime's
 * SimplGameFires list only while it is lit.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleGameFire : MonoBehaviour
{
    [SerializeField] private GameObject fireObject;
    [SerializeField] private GameObject light;
    private bool fire;

    public bool IsFire
    {
        // Reads false while the object is inactive in the hierarchy, even if the flag is set.
        get { return gameObject.activeInHierarchy && fire; }
        set
        {
            if (value)
            {
                // Checked so that a fire is listed only once.
                if (!DayTime.Instance.SimplGameFires.Contains(transform))
                    DayTime.Instance.SimplGameFires.Add(transform);
            }
            else
            {
                DayTime.Instance.SimplGameFires.Remove(transform);
            }

            fire = value;
            light.SetActive(value);
            if (fireObject)
            {
                fireObject.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Disabling removes the fire from the list and switches its visuals off.
    /// </summary>
    private void OnDisable()
    {
        IsFire = false;
    }
}
