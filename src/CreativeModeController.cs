using UnityEngine;

public class CreativeModeController : MonoBehaviour
{
    [SerializeField]
    GameObject[] creative;

    [SerializeField]
    GameObject[] notCreative;

    /// <summary>
    /// Always starts in the non-creative layout: creative objects hidden, the others shown.
    /// </summary>
    void Awake()
    {
        foreach (var item in creative)
        {
            item.SetActive(false);
        }

        foreach (var item in notCreative)
        {
            item.SetActive(true);
        }
    }
}
