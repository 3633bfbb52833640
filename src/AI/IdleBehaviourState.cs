using UnityEngine;

namespace AI
{
    public class IdleBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States findPointState = SmartAI.States.FindPoint;
        public SmartAI.States attackState = SmartAI.States.Attack;
        public SmartAI.States runState = SmartAI.States.Run;

        private float minIdleTime = 3;
        private float maxIdleTime = 8;
        private float idleTimer;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Idle; }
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
            idleTimer = Random.Range(minIdleTime, maxIdleTime);
        }

        public override void Execute()
        {
            entity.ChangeNavAgentSpeed(entity.MINIMAL_SPEED, entity.speedChangeFactor);
            // an animal being tamed does not fight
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
            idleTimer -= Time.deltaTime;
            if (idleTimer <= 0)
            {
                entity.ChangeState(findPointState);
            }
        }
    }
}
