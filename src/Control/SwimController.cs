/*
 * Each frame this compares the camera's height with a fixed water level and, when that disagrees
 * with the animator's Swim flag, switches the character into or out of swimming. A switch turns
 * gravity off or on, tells the user-control singleton, clears velocity, turns the capsule collider
 * and starts a coroutine that blends IK weight from the other full-body rigs onto the swim rig or
 * back. The current state is read from the animator and is not stored here.
 */
using System.Collections;
using System.Collections.Generic;
using RootMotion.FinalIK;
using UnityEngine;

namespace Control
{
    public class SwimController : MonoBehaviour
    {
        [SerializeField] private Transform _playerCamera;

        [SerializeField] private FullBodyBipedIK _swimBiped;
        [SerializeField] private List<FullBodyBipedIK> _otherBipeds;

        [SerializeField] private Animator _playerAnimator;

        [SerializeField] private ThirdPersonCharacter _personController;

        [SerializeField] private Rigidbody _rb;
        [SerializeField] private CapsuleCollider _playerCapsule;

        /// <summary>
        /// A world-space height: the camera counts as underwater when its y is below this value.
        /// </summary>
        [SerializeField] private float _swimLevelY = -1;
        [SerializeField] private float _activationSpeed = 10;

        private void Update()
        {
            // SetSwim runs only when camera depth and the animator's Swim flag disagree, not on
            // every frame.
            if (IsCameraUnderwater())
            {
                if (!IsSwim()) SetSwim(true);
            }
            else
            {
                if (IsSwim()) SetSwim(false);
            }
        }

        private void SetSwim(bool isSwim)
        {
            _rb.useGravity = !isSwim;
            ThirdPersonUserControl.instance.SetSwim(isSwim);

            // This cancels a blend still running from an earlier switch, so two coroutines never
            // pull the weights toward opposite targets.
            StopAllCoroutines();
            StartCoroutine(ChangeWeights(isSwim));

            _rb.velocity = Vector3.zero;

            if (isSwim)
            {
                // CapsuleCollider.direction 2 is the Z axis, which lays the capsule lengthwise for
                // swimming; 1 is the Y axis, upright.
                _playerCapsule.direction = 2;
            }
            else
            {
                _playerCapsule.direction = 1;
            }
        }

        private IEnumerator ChangeWeights(bool isSwim)
        {
            if (isSwim)
            {
                // The exit test reads only the swim rig's weight. The other rigs move by the same
                // fraction each frame, so they finish together.
                while (_swimBiped.solver.IKPositionWeight < 1)
                {
                    ChangeWeight(ref _swimBiped.solver.IKPositionWeight, 1f, _activationSpeed);

                    for (int i = 0; i < _otherBipeds.Count; i++)
                    {
                        ChangeWeight(ref _otherBipeds[i].solver.IKPositionWeight, 0f, _activationSpeed);
                    }

                    yield return null;
                }
            }
            else
            {
                while (_swimBiped.solver.IKPositionWeight > 0)
                {
                    ChangeWeight(ref _swimBiped.solver.IKPositionWeight, 0f, _activationSpeed);

                    for (int i = 0; i < _otherBipeds.Count; i++)
                    {
                        ChangeWeight(ref _otherBipeds[i].solver.IKPositionWeight, 1f, _activationSpeed);
                    }

                    yield return null;
                }
            }
        }

        /// <summary>
        /// Passing the weight by ref writes straight into the solver field. Each call closes
        /// deltaTime × speed of the remaining gap: at 0.02 s and speed 10 a weight of 0 goes to
        /// 0.2, then 0.36.
        /// </summary>
        private void ChangeWeight(ref float ikWeight, float target, float activationSpeed)
        {
            ikWeight = Mathf.Lerp(ikWeight, target, Time.deltaTime * activationSpeed);
        }

        private bool IsSwim()
        {
            return _playerAnimator.GetBool("Swim");
        }

        private bool IsCameraUnderwater()
        {
            return _playerCamera.transform.position.y < _swimLevelY;
        }

        [ContextMenu("Get others biped controller from this obj")]
        private void GetOthersBipeds()
        {
            // Passing true includes inactive children, so disabled rigs are collected too.
            FullBodyBipedIK[] fullBodyBipeds = GetComponentsInChildren<FullBodyBipedIK>(true);
            // The list is reset before the null check, so with no swim rig set it ends up empty.
            _otherBipeds = new List<FullBodyBipedIK>();

            if (_swimBiped == null)
            {
                Debug.LogError("Please add swim biped first");
                return;
            }

            foreach (FullBodyBipedIK fullBodyB in fullBodyBipeds)
            {
                if (fullBodyB == _swimBiped) continue;

                _otherBipeds.Add(fullBodyB);
            }
        }
    }
}
