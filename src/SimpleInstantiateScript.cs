/*
 * On Awake, spawns one copy of the prefab at this object's position. If the copy carries DB_Core,
 * it is made pickup-able and physically dynamic.
 */
using UnityEngine;

public class SimpleInstantiateScript : MonoBehaviour
{
	public static SimpleInstantiateScript instance;
	
	public GameObject prefab;

	private GameObject spawned;
	
	// Use this for initialization
	public void Awake()
	{
		if (spawned == null)
		{
			spawned = Instantiate(prefab, transform.position, Quaternion.identity);
			GameItems.DB_Core item = spawned.GetComponent<GameItems.DB_Core>();
			if (item)
			{
				// Assumes the copy has a Rigidbody and a BoxCollider; GetComponentInChildren also
				// searches the root, so it may find the same collider again.
				item.isPickupAble = true;
				spawned.GetComponent<Rigidbody>().useGravity = true;
				spawned.GetComponent<Rigidbody>().isKinematic = false;
				spawned.GetComponent<BoxCollider>().isTrigger = false;
				spawned.GetComponentInChildren<BoxCollider>().isTrigger = false;
			}
		}     
    }
}
