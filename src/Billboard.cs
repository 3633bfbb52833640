/*
 * Builds a child object with a width-by-height quad mesh whose bottom-left corner sits at the
 * local origin, facing -Z, with UVs covering the whole texture.
 */
using UnityEngine;

[ExecuteInEditMode]
public class Billboard : MonoBehaviour {

	[SerializeField] private float width = 1f;
	[SerializeField] private float height = 1f;

	void CreateBillBoardInChindren()
	{
		var t = new GameObject (this.gameObject.name);

		t.transform.SetParent (transform);
		var filter = t.AddComponent <MeshFilter>();

		Mesh mesh = new Mesh();
		filter.mesh = mesh;
		mesh.vertices = new Vector3[] { 
			new Vector3(0f, 0f, 0f), // 0
			new Vector3(width, 0f, 0f), // 1
			new Vector3(0f, height, 0f), // 2
			new Vector3(width, height, 0f), // 3
		};
		// Triangles 0-2-1 and 2-3-1 wind clockwise when seen from -Z, so the visible face matches
		// the -Z normals.
		mesh.triangles = new int[] { 
			0, 2, 1, 
			2, 3, 1
		};
		mesh.normals = new Vector3[] { 
			-Vector3.forward, 
			-Vector3.forward, 
			-Vector3.forward, 
			-Vector3.forward
		};
		mesh.uv = new Vector2[] { 
			new Vector2(0f, 0f), 
			new Vector2(1f, 0f), 
			new Vector2(0f, 1f), 
			new Vector2(1f, 1f) 
		};
		var renderer = t.AddComponent<MeshRenderer>();
	}
}
