using UnityEngine;

public class CreativeModeController : MonoBehaviour
{
    [SerializeField]
    GameObject[] creative;

    [SerializeField]
    GameObject[] notCreative;

    /// <summary>
    /// Shows the layout of the game's mode (MySingleton.isCreative): the creative objects in creative mode, the others otherwise.
    /// </summary>
    void Awake()
    {
        foreach (var item in creative)
        {
            item.SetActive(MySingleton.isCreative);
        }

        foreach (var item in notCreative)
        {
            item.SetActive(!MySingleton.isCreative);
        }
    }
}
