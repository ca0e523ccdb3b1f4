/*
 * Checks that Messenger delivers each message only to handlers of that message's type and stops
 * delivering after removal. Also checks the order in which SimpleStateMachine runs its enter,
 * update and exit callbacks.
 */
using System.Collections.Generic;
using JalmeTro.Util;
using JalmeTro.Util.StateMachine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalmeTro.Tests
{
    public class MessengerTests
    {
        /// <summary>
        /// Gives both handlers a shared target object so that RemoveMessageHandlers(owner) can be
        /// tested.
        /// </summary>
        private class Owner
        {
            public readonly List<string> Got = new List<string>();
            public void OnText(string text) => Got.Add(text);
            public void OnNumber(int number) => Got.Add("#" + number);
        }

        [Fact]
        public void HandlersGetWhatIsSentForTheirTypeAndAreRemovedByHandlerAndByOwner()
        {
            var messenger = new Messenger();
            var owner = new Owner();
            var other = new List<string>();
            messenger.AddMessageHandler<string>(owner.OnText);
            messenger.AddMessageHandler<int>(owner.OnNumber);
            messenger.AddMessageHandler<string>(other.Add);

            messenger.SendMessage("one");
            // A double matches neither the string handlers nor the int handler, so nothing is
            // recorded for it.
            messenger.SendMessage(2.5);
            messenger.RemoveMessageHandler<string>(other.Add);
            messenger.SendMessage(3);
            messenger.SendMessage("two");
            // This removes both of owner's handlers, whatever their message type.
            messenger.RemoveMessageHandlers(owner);
            messenger.SendMessage("three");
            messenger.SendMessage(4);

            Assert.Equal(new[] { "one", "#3", "two" }, owner.Got);
            // other only got "one" because its handler was removed before "two" was sent.
            Assert.Equal(new[] { "one" }, other);
        }
    }

    public class SimpleStateMachineTests
    {
        [Fact]
        public void EntersOnFirstUpdateUpdatesEachTimeAndSwitchesExitThenEnter()
        {
            var log = new List<string>();
            var machine = new SimpleStateMachine<int>();
            machine.AddState(1, () => log.Add("enter 1"), () => log.Add("update 1"), () => log.Add("exit 1"));
            // This overload configures the state through a callback; only Enter is set, so no
            // update is logged for state 2.
            machine.AddState(2, st => st.Enter = () => log.Add("enter 2"));
            // Initialize alone logs nothing; "enter 1" appears only with the first Update.
            machine.Initialize(1);

            machine.Update();
            machine.Update();
            machine.SetState(2);
            machine.Update();
            machine.Update();

            // Switching states ran state 1's exit before state 2's enter, and state 2's enter ran
            // only once over two updates.
            Assert.Equal(new[] { "enter 1", "update 1", "update 1", "exit 1", "enter 2" }, log);
        }
    }
}
