/*
 * Fades a constant camera shake in by how close Player is.
 */
using UnityEngine;

public class ShakeByDistance : MonoBehaviour
{
	private EZCameraShake.CameraShakeInstance _shakeInstance = null;

	public GameObject Player = null;
	public float Distance = 10.0f;

	private void Start()
	{
		// Create shake instance
		_shakeInstance = EZCameraShake.CameraShaker.Instance.StartShake(2, 14.0f, 0);
	}

	private void Update()
	{
		float dist = Vector3.Distance(Player.transform.position, transform.position);
		// Scale 1 at distance 0, 0.5 at half of Distance, 0 at Distance or beyond.
		_shakeInstance.ScaleMagnitude = (1f - Mathf.Clamp01(dist / Distance));
	}
}
