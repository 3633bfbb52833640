using UnityEngine;

public class ShakeOnTrigger : MonoBehaviour
{
	private EZCameraShake.CameraShakeInstance _shakeInstance = null;

	private void Start()
	{
		// Create a shake instance
		_shakeInstance = EZCameraShake.CameraShaker.Instance.StartShake(2, 15.0f, 2);
		_shakeInstance.StartFadeOut(0); // Start not shaking, so fade out
		_shakeInstance.DeleteOnInactive = false;
	}

	private void OnTriggerEnter(Collider c)
	{
		// Fades in over 1 second. Leaving fades out more slowly, over 3 seconds.
		if (c.CompareTag("Player"))
		{
			// Fade in when our player enters trigger
			_shakeInstance.StartFadeIn(1);
		}
	}

	private void OnTriggerExit(Collider c)
	{
		if (c.CompareTag("Player"))
		{
			_shakeInstance.StartFadeOut(3);
		}
	}
}
