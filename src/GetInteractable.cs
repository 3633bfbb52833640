/*
 * Editor helper that also runs in edit mode. Ticking getInteractable makes the next Update collect
 * this object's IInteractable components and log each one.
 */
using GameItems;
using UnityEngine;

[ExecuteInEditMode]
public class GetInteractable : MonoBehaviour {

    [SerializeField]private IInteractable[] inter;
    [SerializeField] private bool getInteractable;

    void Start () {
		
	}
	
	void Update () {

        if (getInteractable)
        {
            // The flag is cleared first, so each tick of the box gives one collection.
            getInteractable = false;
            GetInter();
        }
	}

    void GetInter()
    {
        inter = GetComponents<IInteractable>();
        foreach (IInteractable i in inter)
        {
            Debug.Log(i);
        }
    }
}
