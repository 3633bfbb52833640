using System.Collections;
using CnControls;
using RootMotion.FinalIK;
using UnityEngine;

/// <summary>
/// The player of the new-game cutscene: walks ahead as fast as its "Vert" value says, plays its triggers, puts its
/// right hand on the chest and opens it. Its camera follows the chosen camera point at the camera speed; with the
/// controls on the player turns it with the look axes.
/// </summary>
public class Player_Scr : MonoBehaviour
{
    public enum AnimatorStateType
    {
        Up
    }

    public enum CameraPointType
    {
        FPS,
        TwoLegs
    }

    public Animator anim;
    public Transform boxTrans;
    public Transform cameraTrans;

    [SerializeField, Tooltip("One per CameraPointType")]
    private Transform[] _cameraPoints;
    [SerializeField]
    private FullBodyBipedIK _rightHandIK;
    [SerializeField]
    private float _walkSpeed = 1.5f;
    [SerializeField]
    private float _lookSpeed = 90f;
    [SerializeField]
    private float _openChestTime = 2f;

    private CameraPointType _cameraPoint;
    private float _cameraSpeed = 5f;
    private bool _controls;

    public void Move(float value)
    {
        anim.SetFloat("Vert", value);
        transform.position += transform.forward * value * _walkSpeed * Time.deltaTime;
    }

    public void SetTrigger(AnimatorStateType state)
    {
        anim.SetTrigger(state.ToString());
    }

    public void SetCameraPoint(CameraPointType point)
    {
        _cameraPoint = point;
    }

    public void SetCameraSpeed(float speed)
    {
        _cameraSpeed = speed;
    }

    public float GetDistanceToChest()
    {
        return Vector3.Distance(transform.position, boxTrans.position);
    }

    public void SetControls(bool state)
    {
        _controls = state;
    }

    public void SetRHIKState(bool state)
    {
        _rightHandIK.solver.IKPositionWeight = state ? 1f : 0f;
    }

    public IEnumerator OpenChestFull()
    {
        boxTrans.GetComponent<Animator>().SetBool("Open", true);
        yield return new WaitForSeconds(_openChestTime);
        SetRHIKState(false);
    }

    private void LateUpdate()
    {
        Transform point = _cameraPoints[(int)_cameraPoint];
        float step = Mathf.Clamp01(_cameraSpeed * Time.deltaTime);
        cameraTrans.position = Vector3.Lerp(cameraTrans.position, point.position, step);

        if (_controls)
        {
            cameraTrans.Rotate(-CnInputManager.GetAxis("Mouse Y") * _lookSpeed * Time.deltaTime, 0f, 0f, Space.Self);
            cameraTrans.Rotate(0f, CnInputManager.GetAxis("Mouse X") * _lookSpeed * Time.deltaTime, 0f, Space.World);
        }
        else
        {
            cameraTrans.rotation = Quaternion.Slerp(cameraTrans.rotation, point.rotation, step);
        }
    }
}
