using UnityEngine;

namespace AI
{
    public class FindPointBehaviourState : FSMState<SmartAI, SmartAI.States>
    {
        public SmartAI.States patrolState = SmartAI.States.Patrol;
        public SmartAI.States rotationState = SmartAI.States.Rotation;

        public override SmartAI.States StateID
        {
            get { return SmartAI.States.FindPoint; }
        }

        public override void Enter()
        {
            // a herd leader walks around the nest, the others around their leader (a pet around the player)
            Vector3 origin = entity.leader != entity.selfTransform
                ? entity.leader.position
                : entity.spawnSpot != null ? entity.spawnSpot.transform.position : entity.selfTransform.position;
            entity.destPoint = entity.NewDestPoint(origin, entity.PatrolDistance);
            // NewDestPoint turns to idle when the origin is under water
            if (!entity.CheckState(StateID))
            {
                return;
            }
            if (entity.navAgent.enabled)
            {
                entity.navAgent.SetDestination(entity.destPoint);
            }
            Vector3 direction = entity.destPoint - entity.selfTransform.position;
            direction.y = 0;
            Vector3 forward = entity.selfTransform.forward;
            forward.y = 0;
            entity.ChangeState(Vector3.Angle(forward, direction) > entity.rotationNeededAngle ? rotationState : patrolState);
        }
    }
}
