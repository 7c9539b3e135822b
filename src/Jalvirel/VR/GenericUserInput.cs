/*
 * Turns one configured source into a virtual button state: a key, a named input button, a named
 * input axis within an active range, or a mouse button. Mode chooses which public field is read,
 * and each constructor sets one field and the matching Mode. Update polls that source and stores
 * the result in State. The Equals overloads and operators compare two inputs by mode and by the
 * one field that mode uses.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
    public class GenericUserInput : UserInput
    {
        public GenericMode Mode;

        #region Individual modes data
        //Key
        public KeyCode Key;

        //InputButton
        public string InputButton;

        //InputAxis
        public string InputAxis;
        /// <summary>
        /// Axis values that this range Contains count as pressed. With the default of 0.3 to 1, an
        /// axis reading of 0.5 is Pressed and 0.1 is not.
        /// </summary>
        public Range InputAxisActiveRange = new Range(0.3f, 1f);

        //Mouse Button
        public int MouseButton;
        #endregion

        /// <summary>
        /// A Mode that is not exactly one of these values, such as a combined 3, falls to the
        /// default branches and logs an error.
        /// </summary>
        public enum GenericMode
        {
            None = 0,
            Key = 1,
            InputButton = 2,
            InputAxis = 1 << 2,
            MouseButton = 1 << 3
        }

        public GenericUserInput() { }

        public GenericUserInput(KeyCode key)
        {
            Key = key;
            Mode = GenericMode.Key;
        }

        public GenericUserInput(string inputButton)
        {
            InputButton = inputButton;
            Mode = GenericMode.InputButton;
        }

        public GenericUserInput(string inputAxis, Range activeRange)
        {
            InputAxis = inputAxis;
            Mode = GenericMode.InputAxis;
            InputAxisActiveRange = activeRange;
        }

        public GenericUserInput(int mouseButton)
        {
            MouseButton = mouseButton;
            Mode = GenericMode.MouseButton;
        }

        /// <summary>
        /// State is overwritten on every call, so it only reflects the source as of the last
        /// Update.
        /// </summary>
        public override VirtualButton.ButtonState? Update()
        {
            State = processUpdate();
            return State;
        }

        /// <summary>
        /// Polls held state rather than down or up edges. It returns Pressed on every frame the
        /// source is held, and None otherwise, including in None mode.
        /// </summary>
        VirtualButton.ButtonState processUpdate()
        {
            switch (Mode)
            {
                case GenericMode.None:
                    break;
                case GenericMode.Key:
                    if (Input.GetKey(Key))
                    {
                        return VirtualButton.ButtonState.Pressed;
                    }
                    break;
                case GenericMode.InputButton:
                    if (Input.GetButton(InputButton))
                    {
                        return VirtualButton.ButtonState.Pressed;
                    }
                    break;
                case GenericMode.InputAxis:
                    var axisValue = Input.GetAxis(InputAxis);
                    if (InputAxisActiveRange.Contains(axisValue))
                    {
                        return VirtualButton.ButtonState.Pressed;
                    }
                    break;
                case GenericMode.MouseButton:
                    if (Input.GetMouseButton(MouseButton))
                    {
                        return VirtualButton.ButtonState.Pressed;
                    }
                    break;
                default:
                    JalvirelDebug.LogError("Unknown " + typeof(GenericUserInput).Name + " mode.");
                    break;
            }

            return VirtualButton.ButtonState.None;
        }

        /// <summary>
        /// Both overrides route to the typed Equals. Anything that is not a GenericUserInput
        /// becomes null there and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return Equals(obj as GenericUserInput);
        }

        public override bool Equals(UserInput other)
        {
            return Equals(other as GenericUserInput);
        }

        public bool Equals(GenericUserInput other)
        {
            if (other == null || Mode != other.Mode)
                return false;

            // Both inputs share the same Mode here, so only the field used by that mode is compared.
            switch (Mode)
            {
                case GenericMode.None:
                    // Two None-mode inputs never compare equal, even when they are the same
                    // instance.
                    return false;
                case GenericMode.Key:
                    return Key == other.Key;
                case GenericMode.InputButton:
                    return InputButton == other.InputButton;
                case GenericMode.InputAxis:
                    // A matching axis name is not enough: the active ranges must also overlap. One
                    // axis split into two disjoint ranges therefore gives two distinct inputs.
                    return InputAxis == other.InputAxis && InputAxisActiveRange.Overlaps(other.InputAxisActiveRange);
                case GenericMode.MouseButton:
                    return MouseButton == other.MouseButton;
                default:
                    JalvirelDebug.LogError("Unknown " + typeof(GenericUserInput).Name + " mode for comparison.");
                    return false;
            }
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(GenericUserInput A, GenericUserInput B)
        {
            // ReferenceEquals is used so this operator is not re-entered. Two nulls are equal, and
            // a null against a non-null is not.
            if (ReferenceEquals(A, null))
                return ReferenceEquals(B, null);
            return A.Equals(B);
        }

        public static bool operator !=(GenericUserInput A, GenericUserInput B)
        {
            if (ReferenceEquals(A, null))
                return !ReferenceEquals(B, null);
            return !A.Equals(B);
        }
    }
}
