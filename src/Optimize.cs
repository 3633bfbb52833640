/*
 * Ticking the serialized flag, even in edit mode, unloads unused assets on the next Update and
 * clears the flag.
 */
using UnityEngine;


[ExecuteInEditMode]
public class Optimize : MonoBehaviour {

	[SerializeField]
	private bool O;

    public Optimize()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (O)
        {
            O = false;
            Resources.UnloadUnusedAssets();

        }
    }
}
