/*
 * FSM state for a tamed animal that runs after a target object, or after the player when it has no
 * target. Each frame it sets run speed, turns toward the goal, paths there with the NavMeshAgent
 * when that is enabled, and switches to TameIdle once close enough. A tameable animal whose target
 * lies beyond its spawn spot's patrolDistance drops to idleState instead.
 */
using AI;
using UnityEngine;

public class TameRunBehaviourState : FSMState<SmartAI, SmartAI.States>
{
    public SmartAI.States idleState;
    public SmartAI.States dieState = SmartAI.States.Die;
    public SmartAI.States tameIdleState = SmartAI.States.TameIdle;
    private Vector3 newDestPos;
    private Vector3 oldRot;

    private float rotSpeed = 15;

    public override SmartAI.States StateID
    {
        get { return SmartAI.States.TameRun; }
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
    }

    public override void Execute()
    {
        entity.ChangeNavAgentSpeed(entity.runSpeed, entity.speedChangeFactor);
        if (entity.TargetObject != null)
        {
            if (Vector3.Distance(entity.selfTransform.position, entity.TargetObject.transform.position) < entity.AttackDistance)
            {
                entity.ChangeState(tameIdleState);
            }
            else
            {
                // LookAt snaps to the target, then only the yaw is blended from the previous
                // heading while pitch and roll are restored; at rotSpeed 15 and 0.02 s frames it
                // turns 30% of the remaining angle each frame.
                oldRot = entity.selfTransform.eulerAngles;
                entity.selfTransform.LookAt(entity.TargetObject.transform.position);
                oldRot.y = Mathf.LerpAngle(oldRot.y, entity.selfTransform.eulerAngles.y, rotSpeed * Time.deltaTime);
                entity.selfTransform.eulerAngles = oldRot;

                if (entity.navAgent.enabled)
                {
                    entity.navAgent.SetDestination(entity.TargetObject.transform.position);
                }
            }
            if (entity.IsTameAble)
            {
                if (Vector3.Distance(entity.TargetObject.transform.position, entity.spawnSpot.transform.position) >
                    entity.spawnSpot.patrolDistance)
                {
                    entity.ChangeState(idleState);
                }
            }
        }
        else
        {
            // Without a target the animal follows its leader only when that leader is tagged
            // Player, stopping within 1.5 times AttackDistance, e.g. 3 units for an AttackDistance
            // of 2.
            if (entity.leader.CompareTag("Player"))
            {
                oldRot = entity.selfTransform.eulerAngles;
                entity.selfTransform.LookAt(entity.leader.transform.position);
                oldRot.y = Mathf.LerpAngle(oldRot.y, entity.selfTransform.eulerAngles.y, rotSpeed * Time.deltaTime);
                entity.selfTransform.eulerAngles = oldRot;
                if (entity.navAgent.enabled)
                {
                    entity.navAgent.SetDestination(entity.leader.transform.position);
                }
                if (Vector3.Distance(entity.leader.transform.position, entity.selfTransform.position) < (entity.AttackDistance * 1.5f))
                {
                    entity.ChangeState(tameIdleState);
                }
            }
        }
    }

    public override void Exit()
    {
        if (!entity.isCanAttack)
            entity.CheckBug(false);
    }
}
