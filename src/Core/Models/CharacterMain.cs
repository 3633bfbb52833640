using System;
using System.Collections;
using UnityEngine;

namespace Core.Models
{
    /// <summary>
    /// The player's motor. PlayerAnimator feeds it the input each frame; Move walks the
    /// CharacterController relative to the look direction at the animator's "MoveSpeed", with
    /// gravity; RotFunc turns the body to the look direction; the IK calls keep the look and
    /// hand goals of the animator's IK pass.
    /// </summary>
    [Serializable]
    public class CharacterMain
    {
        // The ground ray starts this far above the feet, so small steps and slopes are climbed.
        private const float STEP_HEIGHT = 0.4f;

        public Animator anim;
        public Transform bodyTrans;
        public CharacterController charContr;
        /// Look pivot (the third-person camera) that the input and the body turn follow.
        public Transform camTrans;
        /// Aim point the head looks at; PlayerAnimator moves it to the crosshair.
        public Transform targetIKTrans;

        public float rotSpeed = 10f;
        public float jumpSpeed = 4f;

        private Vector3 _moveDirection;
        private float _verticalSpeed;
        private bool _isJumping;

        public float deltaTime { get; set; }
        public float vertInput { get; set; }
        public float horInput { get; set; }
        /// 1 run, -1 crouch, 0 walk.
        public int StateInput { get; set; }
        /// How much the look-at bends the body: 0 while swimming, 0.9 on land.
        public float IKBodyWeight { get; set; } = 0.9f;

        public Vector3 LookAtPosition { get; private set; }
        public float LookAtBodyWeight { get; private set; }

        private Quaternion LookYaw
        {
            get { return Quaternion.Euler(0f, (camTrans != null ? camTrans : bodyTrans).eulerAngles.y, 0f); }
        }

        public void Move()
        {
            Vector3 input = new Vector3(horInput, 0f, vertInput);
            if (input.sqrMagnitude > 1f)
            {
                input = input.normalized;
            }
            _moveDirection = LookYaw * input;

            anim.SetFloat("Vert", vertInput);
            anim.SetFloat("Hor", horInput);
            anim.SetInteger("State", StateInput);

            // Swimming moves the body on its own (PlayerAnimator.SwimEnum): no gravity in water.
            bool swim = anim.GetBool("Swim");
            _verticalSpeed = swim ? 0f : _verticalSpeed + Physics.gravity.y * deltaTime;

            Vector3 motion = _moveDirection * anim.GetFloat("MoveSpeed") * deltaTime + Vector3.up * _verticalSpeed * deltaTime;

            // Falling stops on the ground under the feet.
            RaycastHit hit;
            if (!swim && _verticalSpeed <= 0f
                && Physics.Raycast(bodyTrans.position + Vector3.up * STEP_HEIGHT, Vector3.down, out hit, STEP_HEIGHT - motion.y, -1, QueryTriggerInteraction.Ignore))
            {
                motion.y = hit.point.y - bodyTrans.position.y;
                _verticalSpeed = 0f;
            }
            charContr.Move(motion);
        }

        /// <summary>
        /// The look pivot may ride on the body: it keeps its own direction while the body turns.
        /// </summary>
        public void RotFunc()
        {
            Quaternion look = camTrans != null ? camTrans.rotation : Quaternion.identity;
            bodyTrans.rotation = Quaternion.Slerp(bodyTrans.rotation, LookYaw, rotSpeed * deltaTime);
            if (camTrans != null)
            {
                camTrans.rotation = look;
            }
        }

        /// <summary>
        /// Starts a jump from the ground; it ends when Move lands the body again.
        /// </summary>
        public IEnumerator JumpEnum()
        {
            if (_isJumping)
            {
                yield break;
            }
            _isJumping = true;
            _verticalSpeed = jumpSpeed;
            anim.SetBool("Jump", true);
            do
            {
                yield return null;
            } while (_verticalSpeed != 0f);
            anim.SetBool("Jump", false);
            _isJumping = false;
        }

        public void LookAtIK()
        {
            LookAtPosition = targetIKTrans.position;
            LookAtBodyWeight = IKBodyWeight;
        }

        public void MoveLimbTo(Limb limb, float weight)
        {
            limb.Weight = weight;
        }
    }

    /// <summary>
    /// An IK goal of one hand: the hand is pulled to target with Weight.
    /// </summary>
    [Serializable]
    public class Limb
    {
        public Transform target;

        public float Weight { get; set; }
    }
}
