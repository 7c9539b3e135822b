/*
 * Wraps one button of the Oculus remote as a UserInput. Each Update maps the RemoteButton value to
 * an OVRInput button and reads it on the Remote controller. The result is stored in State as
 * Pressed or None and never as Touched. Equality compares only the Button field.
 */
using System;
using UnityEngine;
using Jalvirel;

namespace Jalvirel.VR
{
	public class OculusRemoteUserInput : UserInput
	{
		public RemoteButton Button;

		/// <summary>
		/// The values are single bits, but only the single values and None have a mapping. A
		/// combination such as MainButton | BackButton (1 | 32 = 33) matches no case and falls to
		/// the default.
		/// </summary>
		public enum RemoteButton
		{
			None = 0,
			MainButton = 1 << 0,
			DPadUp = 1 << 1,
			DPadRight = 1 << 2,
			DPadDown = 1 << 3,
			DPadLeft = 1 << 4,
			BackButton = 1 << 5
		}

		/// <summary>
		/// A parameterless constructor is needed because deserialization creates inputs from their
		/// type name with Activator.CreateInstance.
		/// </summary>
		public OculusRemoteUserInput()
		{
		}

		public OculusRemoteUserInput(RemoteButton button)
		{
			Button = button;
		}

		#region helpers

		OVRInput.Button getButtonAsOVRButton()
		{
			switch (Button)
			{
				case RemoteButton.None: return OVRInput.Button.None;
				// The main button reads as OVRInput's Button.One and the back button as
				// Button.Two.
				case RemoteButton.MainButton: return OVRInput.Button.One;
				case RemoteButton.BackButton: return OVRInput.Button.Two;

				case RemoteButton.DPadUp: return OVRInput.Button.DpadUp;
				case RemoteButton.DPadRight: return OVRInput.Button.DpadRight;
				case RemoteButton.DPadDown: return OVRInput.Button.DpadDown;
				case RemoteButton.DPadLeft: return OVRInput.Button.DpadLeft;
				// For an unmapped value, this logs an error and returns Button.None, which
				// getButtonState then reports as ButtonState.None.
				default:
					JalvirelDebug.LogError("Unknown Oculus Touch button");
					return OVRInput.Button.None;
			}
		}

		#endregion

		public override VirtualButton.ButtonState? Update()
		{
			var button = getButtonAsOVRButton();
			// The assignment stores the new state on the input and also returns it, so callers can
			// read either State or the return value.
			return State = getButtonState(button);
		}

		private VirtualButton.ButtonState getButtonState(OVRInput.Button button)
		{
			// Button.None short-circuits here without querying the device.
			if (button == OVRInput.Button.None)
			{
				return VirtualButton.ButtonState.None;
			}

			// Queries only the Remote controller, so the same button pressed on another controller
			// type does not count.
			var isPressed = OVRInput.Get(button, OVRInput.Controller.Remote);

			if (isPressed)
			{
				return VirtualButton.ButtonState.Pressed;
			}

			return VirtualButton.ButtonState.None;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as OculusRemoteUserInput);
		}

		/// <summary>
		/// Casting to OculusRemoteUserInput turns any other UserInput subtype into null, and the
		/// null check then returns false.
		/// </summary>
		public override bool Equals(UserInput other)
		{
			return Equals(other as OculusRemoteUserInput);
		}

		public bool Equals(OculusRemoteUserInput other)
		{
			if (other == null)
			{
				return false;
			}

			return (other.Button == Button);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		/// <summary>
		/// ReferenceEquals avoids re-entering this operator during the null check; when A is not
		/// null, comparison is by Equals on Button.
		/// </summary>
		public static bool operator ==(OculusRemoteUserInput A, OculusRemoteUserInput B)
		{
			// If A is null, they're only equal if B is null too
			if (ReferenceEquals(A, null))
			{
				return ReferenceEquals(B, null);
			}

			return A.Equals(B);
		}

		public static bool operator !=(OculusRemoteUserInput A, OculusRemoteUserInput B)
		{
			// If A is null, they're only different if B isn't null
			if (ReferenceEquals(A, null))
			{
				return !ReferenceEquals(B, null);
			}

			return !A.Equals(B);
		}
	}

}
