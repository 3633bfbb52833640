using UnityEngine;

namespace AI
{
    public class DieBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        private float corpseTime = 60;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.Die; }
        }

        // SmartAI.Destroy only changes to this state, so the death itself happens here.
        public override void Enter()
        {
            entity.isDie = true;
            // no health left, so the corpse takes no hits; SmartAI.SetActiveCreep heals it when the pool brings it back
            entity.Health.CurrentValue = entity.Health.MinValue;
            if (entity.navAgent.enabled)
            {
                entity.navAgent.Stop();
            }
            entity.SetAnimationState("State", 0f);
            entity.Animator.SetBool("Attack", false);
            entity.Animator.SetBool("isRot", false);
            entity.Animator.SetBool("Dead", true);
            // SmartAIGroup.SpawnAi turns it on again
            entity.CapsuleCollider.enabled = false;
            if (entity.spawnSpot != null)
            {
                entity.spawnSpot.UpdateDelayRespawn(1, entity.spawnSpot.SpawnTime);
            }
            SmartPool.Instance.Despawn(entity.gameObject, corpseTime);
        }
    }
}
