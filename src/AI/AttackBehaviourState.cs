using UnityEngine;

namespace AI
{
    public class AttackBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States idleState;
        private Vector3 oldRot;
        private float attackTimer;

        private float rotSpeed = 15;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Attack; }
        }

        public override void Enter()
        {
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Resume();
            }
            entity.SetAnimationState("State", 1f);
            entity.Animator.SetBool("Attack", false);
            entity.Animator.SetBool("isRot", false);
            attackTimer = 0;
        }

        // Runs to the target; within AttackDistance hits it once per attackRate seconds.
        public override void Execute()
        {
            EnvironmentObject target = entity.TargetObject;
            if (target == null || !target.IsHitable)
            {
                entity.ChangeState(idleState);
                return;
            }
            entity.ChangeNavAgentSpeed(entity.runSpeed, entity.speedChangeFactor);
            if (Vector3.Distance(entity.selfTransform.position, target.transform.position) > entity.AttackDistance)
            {
                entity.Animator.SetBool("Attack", false);
                attackTimer = 0;
                if (entity.navAgent.enabled)
                {
                    entity.navAgent.Resume();
                    entity.navAgent.SetDestination(target.transform.position);
                }
                // chased out of the nest area, or a pet too far from the player
                entity.CheckEvadeState();
                return;
            }
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Stop();
            }
            oldRot = entity.selfTransform.eulerAngles;
            entity.selfTransform.LookAt(target.transform.position);
            oldRot.y = Mathf.LerpAngle(oldRot.y, entity.selfTransform.eulerAngles.y, rotSpeed * Time.deltaTime);
            entity.selfTransform.eulerAngles = oldRot;

            entity.Animator.SetBool("Attack", true);
            attackTimer += Time.deltaTime;
            if (attackTimer >= entity.attackRate)
            {
                attackTimer = 0;
                target.GetDamage(entity.damageScores, GameItems.DamageType.Null, entity.selfTransform);
            }
        }

        public override void Exit()
        {
            entity.Animator.SetBool("Attack", false);
        }
    }
}
