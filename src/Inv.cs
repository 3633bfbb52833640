/*
 * Empty component whose Start and Update do nothing.
 */
using UnityEngine;

public class Inv : MonoBehaviour {


	void Start () {
	
	}
	

	void Update () {
	
	}
}
