// Stand-in for Unity's Input System: the keyboard reads the keys the host holds (Engine.keysHeld),
// there is no gamepad, and a callback context carries an action's phase and value.
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum Key
    {
        None, Space, Enter, Escape, LeftArrow, RightArrow, UpArrow, DownArrow,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0
    }

    public class ButtonControl
    {
        private readonly System.Func<bool> _read;
        internal ButtonControl(System.Func<bool> read) { _read = read; }
        public bool isPressed => _read();
    }

    public class Keyboard
    {
        public static Keyboard current { get; } = new Keyboard();
        public ButtonControl anyKey { get; } = new ButtonControl(() => Engine.keysHeld.Any());
        public ButtonControl this[Key key] => new ButtonControl(() => Engine.keysHeld.Contains(key));
    }

    public class Gamepad
    {
        public static Gamepad current => null;
        public ButtonControl buttonSouth { get; } = new ButtonControl(() => false);
    }

    public enum InputActionPhase
    {
        Disabled, Waiting, Started, Performed, Canceled
    }

    public class InputAction
    {
        public struct CallbackContext
        {
            private readonly object _value;

            /// <summary>Made by the host in the stand-in; in Unity the input system makes it.</summary>
            public CallbackContext(InputActionPhase phase, object value)
            {
                this.phase = phase;
                _value = value;
            }

            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;
            public T ReadValue<T>() where T : struct => _value is T value ? value : default;
            public bool ReadValueAsButton() => _value is float f && f >= 0.5f;
        }
    }
}
