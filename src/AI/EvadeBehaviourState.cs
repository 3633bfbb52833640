using UnityEngine;

namespace AI
{
    public class EvadeBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States idleState;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Evade; }
        }

        // Gives up the fight, healed, and takes no damage until back home (SmartAI.CheckEvadeState sends it here).
        // It stays hitable, so its nest keeps it in the herd.
        public override void Enter()
        {
            entity.FullHealAfterEvade(true);
            entity.SetTarget(null);
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Resume();
            }
            entity.SetAnimationState("State", 1f);
            entity.Animator.SetBool("Attack", false);
            entity.Animator.SetBool("isRot", false);
        }

        public override void Execute()
        {
            entity.ChangeNavAgentSpeed(entity.runSpeed, entity.speedChangeFactor);
            // home is the player for a pet, else the nest
            Vector3 home = entity.InLove ? entity.leader.position : entity.spawnSpot.transform.position;
            if (entity.navAgent.enabled)
            {
                entity.navAgent.SetDestination(home);
            }
            if (Vector3.Distance(entity.selfTransform.position, home) < entity.PatrolDistance * 0.5f)
            {
                entity.ChangeState(idleState);
            }
        }

        public override void Exit()
        {
            entity.DamageReduce.CurrentValue = entity.DamageReduce.MinValue;
        }
    }
}
