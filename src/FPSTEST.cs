/*
 * Handlers that switch scene parts on and off, set the sky hour from a slider and step a material
 * through a shader list. Each Swap method flips its own bool and applies it. Those bools start
 * true, so the first call hides its part. Only SwapActive reads the object's current state
 * instead.
 */
using UnityEngine;
using UnityEngine.UI;

public class FPSTEST : MonoBehaviour {
	[SerializeField]
	private GameObject skyDome;
	[SerializeField]
	private MonoBehaviour sunControlelr;
	[SerializeField]
	private GameObject water;
	[SerializeField]
	private GameObject[] canvases;
	[SerializeField]
	private Renderer[] terrains;
	[SerializeField]
	private GameObject location;
	[SerializeField]
	private GameObject Admincanvas;

	[SerializeField]
	private Shader[] shaders;
	private int shaderIndex;

	[SerializeField]
	private Material mat;
	[SerializeField]
	private Text shadersText;

	public void SetNextShader(int step) {
		shaderIndex += step;
		// Keeps the index inside the array; at 0, a step of -1 stays at 0.
		shaderIndex = Mathf.Clamp (shaderIndex, 0, shaders.Length - 1);
		shadersText.text = shaderIndex.ToString () + shaders [shaderIndex].name;
		mat.shader = shaders [shaderIndex];

		string shaderNames = string.Empty;

		// Reading index 39 needs at least 40 shaders in the array.
		int[] shaderIndices = new int[] {2,10,11,14,18,27,34,35,37,39};
		foreach (int index in shaderIndices)
			shaderNames += shaders [index].name + "\n";
		Debug.Log (shaderNames);
	}

	private bool skyState = true;
	private bool waterState = true;
	private bool canvaseState = true;
	private bool terRendererState = true;
	private bool locationState = true;

	void Awake(){
		// Hides the admin canvas when the scene starts.
		Admincanvas.SetActive (false);
	}

	public void SetTimeOfDay(Slider slider) {
		// The slider value is used directly as the hour.
		TOD_Sky.Instance.Cycle.Hour = slider.value;
	}
	public void SwapActive(GameObject go){
		go.SetActive (!go.activeSelf);
	}
	public void SwapSkyEnable(){
		skyState = !skyState;
		skyDome.SetActive (skyState);
		sunControlelr.enabled = skyState;
	}
	bool attack_helper_state;

	public void SwapWaterEnable(){
		waterState = !waterState;
		water.SetActive (waterState);
	}
	public void SwapCanvases(){
		canvaseState = !canvaseState;
		foreach (GameObject go in canvases)
			go.SetActive (canvaseState);
	}
	public void SwapTerrains(){
		terRendererState = !terRendererState;
		foreach (Renderer r in terrains)
			r.enabled = terRendererState;
	}
	GameObject locatio2n;
	public void SwapLocation(){
		locationState = !locationState;
		// Falls back to a scene lookup by name once and keeps the result for later calls.
		if(location == null)
			location = GameObject.Find ("Location");

		location.SetActive (locationState);

	}
}
