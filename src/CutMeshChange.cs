/*
 * Component whose empty Start and Update add no behaviour.
 */
using GameItems;
using UnityEngine;
using GameEvents;

public class CutMeshChange : MonoBehaviour
{
	void Start ()
	{
		
	}
	
	
	void Update ()
	{
		
	}
}
