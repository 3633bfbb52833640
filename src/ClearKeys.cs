/*
 * Deletes all saved PlayerPrefs whenever this component starts.
 */
using UnityEngine;

public class ClearKeys : MonoBehaviour
{
	void Start()
	{
		PlayerPrefs.DeleteAll();
	}
}
