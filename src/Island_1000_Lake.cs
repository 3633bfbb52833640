/*
 * Changes the global water level while the main camera is inside this trigger, setting it to the
 * serialized height and restoring the previous level on exit.
 */
using UnityEngine;

public class Island_1000_Lake : MonoBehaviour {

    PlayerAnimator _playerAnim;

    [SerializeField]
    Vector3 _waterPosition;
    [SerializeField]
    float _waterPositionBackup;
    void OnTriggerEnter(Collider col)
    {
        if (_playerAnim == false)
        {
            _playerAnim = col.GetComponentInParent<PlayerAnimator>();
        }
        if (col.gameObject.CompareTag("MainCamera"))
        {
            // The current level is saved before the override so OnTriggerExit can restore it.
            _waterPositionBackup = GameWater.WaterLevel;
            GameWater.WaterLevel = _waterPosition.y;
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.gameObject.CompareTag("MainCamera"))
        {
            GameWater.WaterLevel = _waterPositionBackup;
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.DrawLine(transform.position,transform.position + Vector3.up);
    }
}
