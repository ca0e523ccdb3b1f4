using System.Collections.Generic;
using JalmeTro.Util;
using JalmeTro.Util.StateMachine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace JalmeTro.Tests
{
    public class MessengerTests
    {
        private class Owner
        {
            public readonly List<string> Got = new List<string>();
            public void OnText(string text) => Got.Add(text);
            public void OnNumber(int number) => Got.Add("#" + number);
        }

        [Fact]
        public void HandlersGetWhatIsSentForTheirTypeOnly()
        {
            var messenger = new Messenger();
            var owner = new Owner();
            messenger.AddMessageHandler<string>(owner.OnText);
            messenger.AddMessageHandler<int>(owner.OnNumber);

            messenger.SendMessage("hello");
            messenger.SendMessage(3);
            messenger.SendMessage(2.5);

            Assert.Equal(new[] { "hello", "#3" }, owner.Got);
        }

        [Fact]
        public void HandlersAreRemovedByHandlerAndByOwner()
        {
            var messenger = new Messenger();
            var owner = new Owner();
            var other = new List<string>();
            messenger.AddMessageHandler<string>(owner.OnText);
            messenger.AddMessageHandler<int>(owner.OnNumber);
            messenger.AddMessageHandler<string>(other.Add);

            messenger.RemoveMessageHandler<string>(other.Add);
            messenger.SendMessage("one");
            messenger.RemoveMessageHandlers(owner);
            messenger.SendMessage("two");
            messenger.SendMessage(2);

            Assert.Equal(new[] { "one" }, owner.Got);
            Assert.Empty(other);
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
            machine.AddState(2, st => st.Enter = () => log.Add("enter 2"));
            machine.Initialize(1);

            machine.Update();
            machine.Update();
            machine.SetState(2);
            machine.Update();
            machine.Update();

            Assert.Equal(new[] { "enter 1", "update 1", "update 1", "exit 1", "enter 2" }, log);
        }
    }
}
