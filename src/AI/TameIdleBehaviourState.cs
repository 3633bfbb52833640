/*
 * Keeps a tamed animal waiting beside what it follows: entering stops the nav agent and resets the
 * animator, and each frame it picks the target or player leader, turns toward it, and hands over
 * to tameRunState once it is far off.
 */
using UnityEngine;

namespace AI
{
    public class TameIdleBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States idleState;
        public SmartAI.States tameRunState = SmartAI.States.TameRun;
        private Vector3 oldRot;

        private float rotSpeed = 15;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.TameIdle; }
        }

        public override void Enter()
        {
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Stop();
            }
            entity.SetAnimationState("State", 0f);
            entity.Animator.SetBool("Attack", false);
            entity.Animator.SetBool("isRot", false);
        }

        // Stays by its target, else by the player who leads it; TameRun follows when they move off.
        public override void Execute()
        {
            entity.ChangeNavAgentSpeed(entity.MINIMAL_SPEED, entity.speedChangeFactor);
            Transform follow;
            if (entity.TargetObject != null)
            {
                follow = entity.TargetObject.transform;
            }
            else if (entity.leader.CompareTag("Player"))
            {
                follow = entity.leader;
            }
            else
            {
                entity.ChangeState(idleState);
                return;
            }

            // LookAt also tilts the body, so only its yaw is kept: eased at rotSpeed × deltaTime,
            // e.g. 15 × 0.02 = 0.3, closing 30% of a 90° gap (27°) per frame.
            oldRot = entity.selfTransform.eulerAngles;
            entity.selfTransform.LookAt(follow.position);
            oldRot.y = Mathf.LerpAngle(oldRot.y, entity.selfTransform.eulerAngles.y, rotSpeed * Time.deltaTime);
            entity.selfTransform.eulerAngles = oldRot;

            // With AttackDistance 1.5, following starts beyond 3 units.
            if (Vector3.Distance(follow.position, entity.selfTransform.position) > entity.AttackDistance * 2f)
            {
                // The state switches to tameRunState even when the agent is disabled and no
                // destination is set.
                if (entity.navAgent.enabled)
                {
                    entity.navAgent.SetDestination(follow.position);
                }
                entity.ChangeState(tameRunState);
            }
        }
    }
}
