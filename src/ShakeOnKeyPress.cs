using UnityEngine;

public class ShakeOnKeyPress : MonoBehaviour
{
	public float Magnitude = 2.0f;
	public float Roughness = 10.0f;
	public float FadeOutTime = 5.0f;

	private void Update()
	{
		// Fires only on the frame the key goes down. Each press starts a separate shake.
		if (Input.GetKeyDown(KeyCode.LeftShift))
		{
			// This will shake the camera only once and fade out in 5 seconds
			EZCameraShake.CameraShaker.Instance.ShakeOnce(Magnitude, Roughness, 0.0f, FadeOutTime);
		}
	}
}
