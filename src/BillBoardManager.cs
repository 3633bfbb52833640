/*
 * Parents the assigned billboard object under one shared scene object named Billboard, created
 * lazily on first access, and can mark its own object non-static.
 */
using UnityEngine;

public class BillBoardManager : MonoBehaviour {

	[SerializeField] GameObject billboard;

	private static GameObject _par;

	public static GameObject par{
		get{ 
			if (_par == null) {
				_par = new GameObject ("Billboard");
			}

			return _par;
		}
	}
	public void SetBillBoardParent()
	{
		billboard.transform.SetParent (par.transform);
	}

	public void SetUnstatic()
	{
		gameObject.isStatic = false;
	}
}
