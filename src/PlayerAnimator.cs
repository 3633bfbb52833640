/*
 * Drives the player each frame from input flags and animator state. UserControl events set the
 * run, crouch and swim flags and camera sensitivity, and fishing events lock or unlock looking.
 * LateUpdate passes axes and a movement state to charMain, starts jumps, and starts a single swim
 * coroutine once the body drops below the water line. OnAnimatorIK then sets the animation speed,
 * turns the cameras, moves the character, and steers hand and limb IK toward an aim point built
 * from the crosshair ray.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Models;
using Core.Utils;
using GameEvents;
using GALMEZA.Patterns;
using UnityEngine;

public class PlayerAnimator : Singleton<PlayerAnimator> {
    #region Fields

    /// <summary>
    /// Length of the downward ray from charMain.bodyTrans, used with the controller's own grounded
    /// flag before a jump.
    /// </summary>
    private const float GROUND_RAY_DISTANCE = 0.2f;

    /// Player
    public TPCam camTP;
    public FPCam camFP;
    public CharacterMain charMain;

    [SerializeField] private float _runSpeed = 3f;
    [SerializeField] private float _walkSpeed = 1.5f;
    [SerializeField] private float _crouchSpeed = 0.75f;

    private bool isSwim;
    private bool isRun;
    private bool isCrouch;

    private bool _canMove = true;
    private float Sensetivity = 1;

    private bool _canLook = true;

    /// Aim
    public float weightIKGain = .5f;
    public float correctorX = -5;
    public float correctorY = -9;
    public Vector3 aimOffset;
    public Vector3 aimOffsetSpear;
    /// Aim

    /// Stuff
    public float SwimOffset = 0.2f;
    private GameObject newArrow;
    private bool isArrow;
    private bool isAttack;
    /// Stuff
    
    /// Limbs
    public Limb[] limbs;
    private float weightFloat;
    private bool _unbend;

    public bool CanMove => _canMove;

    /// Limbs

    private IEnumerator _swimEnum;

    #endregion

    #region Event's handlers

    private void OnEnable() {
        UserControl.onSetSwim += SetSwim;
        UserControl.onSetRun += SetRun;
        UserControl.onSetCrouch += SetCrouch;
        EventManager.Instance.onStartFishing += OnStartFishingHandler;
        EventManager.Instance.onFinishFishing += OnFinishFishing;
        Physics.gravity = -Vector3.up * 9.81f;
        UserControl.onChangeSensetivity += camTP.SetSensetivity;
    }

    private void OnDisable()
    {
        UserControl.onChangeSensetivity -= camTP.SetSensetivity;
        UserControl.onSetSwim -= SetSwim;
        UserControl.onSetRun -= SetRun;
        UserControl.onSetCrouch -= SetCrouch;
        EventManager.Instance.onStartFishing -= OnStartFishingHandler;
        EventManager.Instance.onFinishFishing -= OnFinishFishing;
        // Clearing the handle lets LateUpdate start a new swim coroutine after the component is
        // enabled again.
        _swimEnum = null;
    }

    public bool CanLook => _canLook;

    private void OnStartFishingHandler()
    {
        SetCanLook(false);
    }

    private void OnFinishFishing(bool completeState)
    {
        SetCanLook(true);
    }

    #endregion

    #region Methods

    public void SetCanLook(bool isActive)
    {
        _canLook = isActive;
    }

    public void SetCanMove(bool isActive)
    {
        _canMove = isActive;
    }

    private void SetSwim(bool value)
    {
        isSwim = value;
    }

    private void SetRun(bool value)
    {
        isRun = value;
    }

    private void SetCrouch(bool value)
    {
        isCrouch = value;
    }

    private bool IsGrounded => Physics.Raycast(charMain.bodyTrans.position, Vector3.down, GROUND_RAY_DISTANCE, -1, QueryTriggerInteraction.Ignore);

    private void LateUpdate() {
        // A jump needs both the character controller's grounded flag and the short raycast to hit.
        if (CnControls.CnInputManager.GetButton("Jump") && charMain.charContr.isGrounded && IsGrounded) {
            StartCoroutine(charMain.JumpEnum());
        }

        // The _swimEnum check keeps only one swim coroutine running; SwimEnum sets it back to null
        // when it ends.
        if (transform.position.y < waterLevel && _swimEnum == null) {
            _swimEnum = SwimEnum();
            StartCoroutine(_swimEnum);
        }

        charMain.deltaTime = Time.deltaTime;
        charMain.vertInput = CnControls.CnInputManager.GetAxis("Vertical");
        charMain.horInput = CnControls.CnInputManager.GetAxis("Horizontal");

        // Run takes priority over crouch: state is 1 for run, -1 for crouch, 0 otherwise.
        if (isRun) {
            charMain.StateInput = 1;
        } else if (isCrouch) {
            charMain.StateInput = -1;
        } else {
            charMain.StateInput = 0;
        }
    }

    public bool Unbend {
        get {
            return _unbend;
        }
        set {
            _unbend = value;
        }
    }

    [SerializeField] void OnAnimatorIK() {
        if (isRun) {
            charMain.anim.SetFloat("MoveSpeed", _runSpeed + PlayerStats.runSpeedAdditive);
        } else if (isCrouch) {
            charMain.anim.SetFloat("MoveSpeed", _crouchSpeed);
        } else {
            charMain.anim.SetFloat("MoveSpeed", _walkSpeed);
        }

        camFP.rotCam();
        camTP.deltaTime = Time.deltaTime;
        if (CanLook) {
            camTP.rotCam(Unbend);
        }

        charMain.LookAtIK();
        // The aim point lies 5 units along the crosshair attack ray.
        var camPos = CrossHairIndicator.Instance.attackRay.origin + CrossHairIndicator.Instance.attackRay.direction * 5f;

        // The aim point's position in the first-person camera's local space; its x and y, scaled
        // by correctorX and correctorY, shift the offset chosen just below.
        var toView = camFP.camTrans.InverseTransformPoint(camPos);
        var offsetVal = charMain.anim.GetInteger("AttackGlobalType") == (int)TypeBestiary.Spear ? aimOffsetSpear : aimOffset;
        offsetVal.x += toView.x * correctorX;
        offsetVal.y += toView.y * correctorY;
        camPos += camFP.targetTrans.TransformVector(offsetVal);

        if (CanMove) {
            charMain.Move();
        }
        charMain.RotFunc();
        // The hand IK target eases toward the aim point, at a rate of deltaTime times 5, only
        // while a hand weight is above zero.
        if (charMain.anim.GetFloat("RHWeight") > 0 || charMain.anim.GetFloat("LHWeight") > 0) {
            charMain.targetIKTrans.position = Vector3.Lerp(charMain.targetIKTrans.position, camPos, Time.deltaTime * 5);
        }

        // Limb weight equals weightIKGain times (1 - hand weight): with a gain of 0.5, hand weight
        // 0 gives 0.5 and hand weight 1 gives 0. While swimming it is 0. limbs must hold at least
        // two entries.
        weightFloat = !charMain.anim.GetBool("Swim")
            ? (charMain.anim.GetFloat("RHWeight") * -weightIKGain + weightIKGain)
            : 0f;
        charMain.MoveLimbTo(limbs[0], weightFloat);

        weightFloat = !charMain.anim.GetBool("Swim")
            ? (charMain.anim.GetFloat("LHWeight") * -weightIKGain + weightIKGain)
            : 0f;
        charMain.MoveLimbTo(limbs[1], weightFloat);
    }

    /// <summary>
    /// The swim threshold sits 0.7 units below GameWater.WaterLevel.
    /// </summary>
    new public static float waterLevel => GameWater.WaterLevel - 0.7f;

    private IEnumerator SwimEnum() {
        charMain.IKBodyWeight = 0;
        charMain.anim.SetBool("Swim", true);
        // The loop ends when the player rises above the threshold or the controller is disabled,
        // and both paths reach the reset after it.
        while (transform.position.y < waterLevel) {
            if (!charMain.charContr.enabled) {
                break;
            }
            // A steady sink of 1/50 units per second, since the vector is multiplied by deltaTime.
            var moveVector = -Vector3.up / 50f;
            var pos = transform.position;
            // Forward and up input apply only deeper than SwimOffset below the threshold, so near
            // the surface the player just sinks slowly.
            if (pos.y < waterLevel - SwimOffset) {
                if (CnControls.CnInputManager.GetAxis("Vertical") > 0) {
                    moveVector += camFP.camTrans.forward;
                }
                if (CnControls.CnInputManager.GetButton("Jump")) {
                    moveVector += Vector3.up;
                }
            }
            charMain.charContr.Move(moveVector * Time.deltaTime);
            charMain.IKBodyWeight = charMain.anim.GetFloat("RHWeight") * 0.9f;
            yield return null;
        }

        // Restores the non-swim animator state and body IK weight, then frees the handle so a
        // later dive can start a new coroutine.
        charMain.anim.SetBool("Swim", false);
        charMain.IKBodyWeight = 0.9f;
        _swimEnum = null;
    }

    #endregion
}
