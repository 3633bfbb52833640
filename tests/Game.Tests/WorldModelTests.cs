/*
 * Checks three world rules in isolation: damage scaling on an environment object, the call order
 * of the generic state machine, and a new pickup progress replacing a running one. Objects are
 * built directly, and time is advanced with Engine.Wait where it matters.
 */
using System.Collections.Generic;
using AI;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    /// <summary>The rules of the game's world and animal classes that the jobs rest on.</summary>
    public class WorldModelTests : GameTest
    {
        [Fact]
        public void DamageIsReducedAndABrokenObjectTakesNoMoreHits()
        {
            Start();
            var rock = new GameObject("Rock").AddComponent<EnvironmentObject>();
            rock.Health.SetValues(0, 100, 100);
            rock.DamageReduce.CurrentValue = 0.5f;
            // A reduction of 0.5 halves the hit, so 100 − 40 × 0.5 = 80.
            rock.GetDamage(40);
            Assert.Equal(80f, rock.Health.CurrentValue);
            // The effective 250 is more than the 80 left, but health stops at 0 and the object
            // becomes unhitable, so later hits change nothing.
            rock.GetDamage(500);
            Assert.Equal(0f, rock.Health.CurrentValue);
            Assert.False(rock.IsHitable);
            rock.GetDamage(10);
            Assert.Equal(0f, rock.Health.CurrentValue);
        }

        /// <summary>
        /// Each callback appends to entity, the trace list passed to the machine, so the assert can
        /// read the order of calls.
        /// </summary>
        class Step : FSMState<List<string>, int>
        {
            readonly int _id;
            public Step(int id) { _id = id; }
            public override int StateID { get { return _id; } }
            public override void Enter() { entity.Add("enter " + _id); }
            public override void Execute() { entity.Add("run " + _id); }
            public override void Exit() { entity.Add("exit " + _id); }
        }

        [Fact]
        public void StateMachineLeavesTheOldStateBeforeEnteringTheNew()
        {
            var trace = new List<string>();
            var fsm = new FiniteStateMachine<List<string>, int>(trace);
            fsm.RegisterState(new Step(1));
            fsm.RegisterState(new Step(2));
            fsm.ChangeState(1);
            fsm.Update();
            fsm.ChangeState(2);
            // Changing to the state that is already current adds neither an exit nor an enter.
            fsm.ChangeState(2);
            Assert.Equal(new[] { "enter 1", "run 1", "exit 1", "enter 2" }, trace);
            Assert.Equal(2, fsm.GetCurrentState());
        }

        [Fact]
        public void PickupProgressCallsBackAfterItsTimeAndANewOneCancelsTheOld()
        {
            Start();
            new GameObject("Effects").AddComponent<EffectController>();
            Engine.Frame();
            var done = new List<string>();
            EffectController.instance.CreateEffect(Effect2DType.PickupProgress, new PuckupProgressArgs { Time = 1f, Callback = () => done.Add("stick") });
            Engine.Wait(0.5f);
            EffectController.instance.CreateEffect(Effect2DType.PickupProgress, new PuckupProgressArgs { Time = 1f, Callback = () => done.Add("stone") });
            // At 1.1 s the first progress would have finished at 1.0 s, yet nothing has run
            // because it was cancelled at 0.5 s. The second is due at 1.5 s.
            Engine.Wait(0.6f);
            Assert.Empty(done);
            Engine.Wait(0.5f);
            Assert.Equal(new[] { "stone" }, done);
        }
    }
}
