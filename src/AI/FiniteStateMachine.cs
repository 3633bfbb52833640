using System.Collections.Generic;

namespace AI
{
    public class FiniteStateMachine<TEntity, TState>
    {
        private readonly TEntity _entity;
        private readonly Dictionary<TState, FSMState<TEntity, TState>> _states = new Dictionary<TState, FSMState<TEntity, TState>>();
        private FSMState<TEntity, TState> _currentState;

        public FiniteStateMachine(TEntity entity)
        {
            _entity = entity;
        }

        public void RegisterState(FSMState<TEntity, TState> state)
        {
            state.entity = _entity;
            _states[state.StateID] = state;
        }

        public void ChangeState(TState stateID)
        {
            ChangeState(_states[stateID]);
        }

        // Changing to the current state does nothing. The new state is current before its Enter
        // runs, so Enter may change the state again.
        public void ChangeState(FSMState<TEntity, TState> newState)
        {
            if (newState == _currentState)
            {
                return;
            }
            if (_currentState != null)
            {
                _currentState.Exit();
            }
            _currentState = newState;
            _currentState.Enter();
        }

        public void Update()
        {
            _currentState.Execute();
        }

        public TState GetCurrentState()
        {
            return _currentState.StateID;
        }
    }
}
