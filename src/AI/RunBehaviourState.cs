using UnityEngine;

namespace AI
{
    public class RunBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States idleState;

        private float bugCheckInterval = 2;
        private float bugCheckTimer;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Run; }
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
            bugCheckTimer = 0;
        }

        // Flees straight away from the target until FindEnemyes drops it.
        public override void Execute()
        {
            if (entity.TargetObject == null)
            {
                entity.ChangeState(idleState);
                return;
            }
            entity.ChangeNavAgentSpeed(entity.runSpeed, entity.speedChangeFactor);
            Vector3 away = entity.selfTransform.position - entity.TargetObject.transform.position;
            away.y = 0;
            if (entity.navAgent.enabled)
            {
                entity.navAgent.SetDestination(entity.selfTransform.position + away.normalized * entity.PatrolDistance);
            }
            entity.CheckEvadeState();
            if (!entity.CheckState(StateID))
            {
                return;
            }
            bugCheckTimer += Time.deltaTime;
            if (bugCheckTimer >= bugCheckInterval)
            {
                bugCheckTimer = 0;
                // stuck (under 1 m since the last check) -> idle
                entity.CheckBug(true);
            }
        }

        public override void Exit()
        {
            entity.CheckBug(false);
        }
    }
}
