/*
 * Checks the order in which StateMachine runs behaviour coroutines during a state change. Each
 * Step logs when it starts entering or exiting and again when done, with one frame yielded in
 * between. Interleaved log lines therefore show where coroutines ran in parallel. A behaviour type
 * present in both states, Kept, must neither exit nor enter when the state changes.
 */
using System.Collections;
using System.Collections.Generic;
using JalmeTro.Example;
using JalmeTro.Util.Components;
using JalmeTro.Util.Fsm;
using UnityEngine;
using Xunit;

namespace JalmeTro.Tests
{
    public enum Phase { None, A, B }

    public class Step : StateBehaviour<Phase>
    {
        public static readonly List<string> Log = new List<string>();
        /// <summary>
        /// Using the runtime type lets each empty subclass log under its own name.
        /// </summary>
        private string Name => GetType().Name;

        internal override IEnumerator OnEnter()
        {
            Log.Add("+" + Name);
            yield return null;
            Log.Add("+" + Name + " done");
        }

        internal override IEnumerator OnExit()
        {
            Log.Add("-" + Name);
            yield return null;
            Log.Add("-" + Name + " done");
        }

        /// <summary>
        /// GetData reads the value stored on the machine with SetData, so the log also shows that
        /// the data is shared.
        /// </summary>
        internal override void Update() => Log.Add(Name + " " + GetData<string>());
    }

    public class A1 : Step { }
    public class A2 : Step { }
    public class B1 : Step { }
    public class Kept : Step { }

    public class FsmTests
    {
        private static StateMachine<Phase> Machine(TransitionType transition)
        {
            Step.Log.Clear();
            var machine = new StateMachine<Phase>();
            machine.Add(Phase.A).AddBehaviour<A1>().AddBehaviour<A2>().AddBehaviour<Kept>();
            machine.Add(Phase.B).AddBehaviour<B1>().AddBehaviour<Kept>();
            machine.Initialize(new GameObject("Runner").AddComponent<CoroutineRunner>(), Phase.A, transition);
            // Waiting lets the entry coroutines for state A finish, and clearing the log
            // afterwards keeps them out of the assertions.
            Host.Hold(0.1f);
            Step.Log.Clear();
            return machine;
        }

        [Fact]
        public void AChangeExitsTheOldBehavioursEntersTheNewKeepsTheSharedAndUpdatesTheCurrent()
        {
            var machine = Machine(TransitionType.EnterThenExit);
            var changed = 0;
            machine.OnStateChanged += () => changed++;
            machine.SetData<string>("data");

            machine.ChangeState(Phase.B);
            Host.Hold(0.1f);
            machine.Update();

            Assert.Equal(Phase.B, machine.CurrentState);
            Assert.Equal(Phase.A, machine.PreviousState);
            Assert.Equal(1, changed);
            // Kept appears only in the update lines, because it is carried over from A to B.
            // Updates run after the change has completed.
            Assert.Equal(new[] { "-A1", "-A1 done", "-A2", "-A2 done", "+B1", "+B1 done", "Kept data", "B1 data" }, Step.Log);
        }

        [Fact]
        public void TransitionTypesOrderExitsAndEntersAndAChangeDuringOneIsDropped()
        {
            var machine = Machine(TransitionType.EnterThenExitParallel);

            machine.ChangeState(Phase.B, TransitionType.EnterParallelThenExitParallel);
            // The change to A arrives while the transition to B is still running, so it is refused
            // and printed rather than queued.
            var printed = Play.Printed(() => machine.ChangeState(Phase.A));
            Host.Hold(0.1f);
            var parallelThenParallel = Step.Log.ToArray();
            Step.Log.Clear();
            machine.ChangeState(Phase.A);
            Host.Hold(0.1f);

            Assert.Contains("Cannot change state to A", printed);
            Assert.Equal(new[] { "-A1", "-A2", "-A1 done", "-A2 done", "+B1", "+B1 done" }, parallelThenParallel);
            // With no type given, the type passed to Initialize applies. B1 exits while A1 and A2
            // enter in parallel.
            Assert.Equal(new[] { "-B1", "+A1", "+A2", "-B1 done", "+A1 done", "+A2 done" }, Step.Log);
            Assert.Equal(Phase.A, machine.CurrentState);
        }
    }
}
