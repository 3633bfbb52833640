/*
 * Empty component: its constructor, Start and Update all do nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SimpleInput : MonoBehaviour {

	public SimpleInput()
	{
	}

	void Start () {
	
	}
	
	void Update () {
	
	}
}
