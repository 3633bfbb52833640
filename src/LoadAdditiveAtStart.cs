/*
 * Loads the scene named in Name on top of the current scene when the object starts.
 */
using UnityEngine;

public class LoadAdditiveAtStart : MonoBehaviour 
{

    [SerializeField]
    string Name;

    void Start()
    {
        Application.LoadLevelAdditive(Name);
    }
}
