/*
 * Sets a random rotation on each enable, in edit mode too: random angles up to maxAngles per axis,
 * combined with the fixed multiAngle rotation.
 */
using UnityEngine;

[ExecuteInEditMode]
public class RandomizeRotation : MonoBehaviour
{
    [SerializeField]
    private Vector3 maxAngles;

    [SerializeField]
    private Vector3 multiAngle;

    private void OnEnable()
    {
        transform.rotation = (Quaternion.Euler(Random.Range(0, maxAngles.x), Random.Range(0, maxAngles.y), Random.Range(0, maxAngles.z)) * Quaternion.Euler(multiAngle.x, multiAngle.y, multiAngle.z));
    }
}
