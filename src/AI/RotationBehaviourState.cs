using UnityEngine;

namespace AI
{
    public class RotationBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States patrolState = SmartAI.States.Patrol;
        private Vector3 oldRot;

        private float doneAngle = 5;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Rotation; }
        }

        public override void Enter()
        {
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Stop();
            }
            entity.SetAnimationState("State", 0f);
            entity.Animator.SetBool("Attack", false);
            entity.Animator.SetBool("isRot", true);
        }

        // Turns on the spot towards the point FindPoint chose, then walks.
        public override void Execute()
        {
            entity.ChangeNavAgentSpeed(entity.MINIMAL_SPEED, entity.speedChangeFactor);
            oldRot = entity.selfTransform.eulerAngles;
            entity.selfTransform.LookAt(entity.destPoint);
            float targetAngle = entity.selfTransform.eulerAngles.y;
            oldRot.y = Mathf.LerpAngle(oldRot.y, targetAngle, entity.ternSpeed * Time.deltaTime);
            entity.selfTransform.eulerAngles = oldRot;
            if (Mathf.Abs(Mathf.DeltaAngle(oldRot.y, targetAngle)) < doneAngle)
            {
                entity.ChangeState(patrolState);
            }
        }

        public override void Exit()
        {
            entity.Animator.SetBool("isRot", false);
        }
    }
}
