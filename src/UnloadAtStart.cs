/*
 * Unloads the scene named loadingScene when this component starts.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UnloadAtStart : MonoBehaviour {

	void Start () {
        SceneManager.UnloadScene("loadingScene");
	}
}
