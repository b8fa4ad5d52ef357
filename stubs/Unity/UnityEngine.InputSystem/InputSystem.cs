// Stand-in for Unity's Input System package: devices exist and report only the presses a caller plays on them; actions never fire by themselves.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase
    {
        Disabled,
        Waiting,
        Started,
        Performed,
        Canceled,
    }

    public class InputAction
    {
        public InputAction(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public bool enabled { get; private set; }

        public void Enable() => enabled = true;

        public void Disable() => enabled = false;

        public struct CallbackContext
        {
            public InputActionPhase phase { get; set; }

            public InputControl control { get; set; }

            public TValue ReadValue<TValue>() where TValue : struct => default;
        }

        /// <summary>
        /// Nothing here raises started, performed or canceled, so handlers added to them never run.
        /// </summary>
        public event Action<CallbackContext> started;

        public event Action<CallbackContext> performed;

        public event Action<CallbackContext> canceled;

        /// <summary>
        /// Always the default value, zero for numbers and vectors, as is CallbackContext.ReadValue;
        /// Unity reads the bound control's current value.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct => default;
    }

    public class InputActionMap
    {
        readonly List<InputAction> actions = new List<InputAction>();

        public InputActionMap(string name)
        {
            this.name = name;
        }

        public string name { get; }

        public InputAction AddAction(string name)
        {
            var action = new InputAction(name);
            actions.Add(action);
            return action;
        }

        public void Enable() => actions.ForEach(action => action.Enable());

        public void Disable() => actions.ForEach(action => action.Disable());
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> actionMaps = new List<InputActionMap>();
        readonly List<InputControlScheme> schemes = new List<InputControlScheme>();

        public IReadOnlyList<InputControlScheme> controlSchemes => schemes;

        public InputBinding? bindingMask { get; set; }

        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            actionMaps.Add(map);
            return map;
        }

        public void AddControlScheme(string name) => schemes.Add(new InputControlScheme { name = name, bindingGroup = name });

        public void Enable() => actionMaps.ForEach(map => map.Enable());

        public void Disable() => actionMaps.ForEach(map => map.Disable());
    }

    public struct InputBinding
    {
        public string groups { get; set; }

        public static InputBinding MaskByGroup(string group) => new InputBinding { groups = group };
    }

    public struct InputControlScheme
    {
        public string name { get; set; }

        public string bindingGroup { get; set; }
    }

    public class InputControl
    {
    }

    public class InputDevice : InputControl
    {
    }

    public class Pointer : InputDevice
    {
        /// <summary>
        /// Always the one mouse, which is never null; Unity gives the pointer used last, or null
        /// with none.
        /// </summary>
        public static Pointer current => Mouse.current;

        public Vector2Control position { get; } = new Vector2Control();

        public ButtonControl press { get; } = new ButtonControl();
    }

    public class Mouse : Pointer
    {
        public new static Mouse current { get; } = new Mouse();
    }

    public class Keyboard : InputDevice
    {
        public static Keyboard current { get; } = new Keyboard();

        public KeyControl shiftKey { get; } = new KeyControl();
        public KeyControl aKey { get; } = new KeyControl();
        public KeyControl cKey { get; } = new KeyControl();
        public KeyControl eKey { get; } = new KeyControl();
        public KeyControl qKey { get; } = new KeyControl();
        public KeyControl xKey { get; } = new KeyControl();
        public KeyControl digit1Key { get; } = new KeyControl();
        public KeyControl digit2Key { get; } = new KeyControl();
        public KeyControl digit3Key { get; } = new KeyControl();
        public KeyControl digit4Key { get; } = new KeyControl();
        public KeyControl digit5Key { get; } = new KeyControl();
        public KeyControl digit6Key { get; } = new KeyControl();
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl : InputControl
    {
        int pressedFrame = -1;

        /// <summary>Plays a press of the button: it is down during the next frame of the player loop and released in the one after.</summary>
        public void Press() => pressedFrame = Time.frameCount + 1;

        /// <summary>
        /// True only in the one frame of a played press; in Unity it stays true for as long as the
        /// button is held.
        /// </summary>
        public bool isPressed => Time.frameCount == pressedFrame;

        public bool wasPressedThisFrame => Time.frameCount == pressedFrame;

        public bool wasReleasedThisFrame => Time.frameCount == pressedFrame + 1;
    }

    public class KeyControl : ButtonControl
    {
    }

    public class Vector2Control : InputControl
    {
        Vector2 value;

        /// <summary>Plays a move of the control to a value, which it reports from then on.</summary>
        public void Move(Vector2 to) => value = to;

        public Vector2 ReadValue() => value;
    }
}
