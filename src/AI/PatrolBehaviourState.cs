using UnityEngine;

namespace AI
{
    public class PatrolBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States idleState;
        public SmartAI.States attackState = SmartAI.States.Attack;
        public SmartAI.States runState = SmartAI.States.Run;

        private float arriveDistance = 1;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Patrol; }
        }

        public override void Enter()
        {
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Resume();
            }
            entity.SetAnimationState("State", 0.5f);
            entity.Animator.SetBool("Attack", false);
            entity.Animator.SetBool("isRot", false);
        }

        // Walks to the point FindPoint set as the agent's destination.
        public override void Execute()
        {
            entity.ChangeNavAgentSpeed(entity.walkSpeed, entity.speedChangeFactor);
            if (entity.TargetObject != null && !entity.IsTaming)
            {
                entity.ChangeState(entity.isCanAttack ? attackState : runState);
                return;
            }
            entity.CheckEvadeState();
            if (!entity.CheckState(StateID))
            {
                return;
            }
            // something in the way: CheckBodyCollision puts destPoint behind the animal
            if (entity.PosCorrector != null && entity.CheckBodyCollision() && entity.navAgent.enabled)
            {
                entity.navAgent.SetDestination(entity.destPoint);
            }
            if (Vector3.Distance(entity.selfTransform.position, entity.navAgent.destination) <= arriveDistance)
            {
                entity.ChangeState(idleState);
            }
        }
    }
}
