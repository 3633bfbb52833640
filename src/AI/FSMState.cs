using System;

namespace AI
{
    // entity is set by FiniteStateMachine.RegisterState.
    [Serializable]
    public abstract class FSMState<TEntity, TState>
    {
        public TEntity entity;

        public abstract TState StateID { get; }

        public virtual void Enter()
        {
        }

        public virtual void Execute()
        {
        }

        public virtual void Exit()
        {
        }
    }
}
