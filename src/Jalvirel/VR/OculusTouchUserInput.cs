using UnityEngine;
using JetBrains.Annotations;
using System;

namespace Jalvirel.VR
{
	public class OculusTouchUserInput : UserInput, IVRController, IEquatable<OculusTouchUserInput>
	{
		/// <summary>
		/// Flag-style values, but Button is matched as a single value in every switch.
		/// </summary>
		public enum TouchButton
		{
			None = 0,
			XorA = 1 << 0,
			YorB = 1 << 1,
			FrontTrigger = 1 << 2,
			SideTrigger = 1 << 3,
			Start = 1 << 4,
			ThumbRest = 1 << 5,
			ThumbstickPress = 1 << 6
		}

		public TouchButton Button;

		/// <summary>
		/// Normally this would be in a Mode enum case, but because Mode is meant to be read as a 'bitmask', having a
		/// value of "0" for the "Button" mode will end up making ALL buttons buttons (because all buttons have value != 0).
		/// In order to make this intuitive to use, we write the button mode as the first bit (1) then Axis mode as
		/// the second (2), and so on
		/// </summary>
		public enum TouchMode
		{
			Button = 1 << 0,
			Axis = 1 << 1
		}

		public TouchMode Mode = TouchMode.Button;
		
		

		public Controller AppliesToController = Controller.Left;
		public float ThumbAxisDirectionDeg;

		/// <summary>
		/// Minimum range from center to trigger an axis direction
		/// </summary>
		const float minSqrMagForAxis = 0.6f * 0.6f;

		/// <summary>
		/// A direction within 30 degrees either side of ThumbAxisDirectionDeg counts as pressed, so
		/// each direction covers a 60 degree wedge.
		/// </summary>
		public float ThumbAxisDirectionToleranceDeg = 30;

		public OculusTouchUserInput()
		{
		}


		public OculusTouchUserInput(Controller appliesToController, TouchButton Button)
		{
			this.AppliesToController = appliesToController;
			this.Button = Button;

			Mode = TouchMode.Button;
		}

		public OculusTouchUserInput(Controller appliesToController, float ThumbstickDirection)
		{
			AppliesToController = appliesToController;
			this.ThumbAxisDirectionDeg = ThumbstickDirection;
			Mode = TouchMode.Axis;
		}

		#region IVRController implementation

		public Controller Controller => AppliesToController;

		public override VirtualButton.ButtonState? Update()
		{
			if (Mode == TouchMode.Button)
			{
				State = getButtonState(Button);
			}
			else
			{
				// The "State" of an axis button is related to
				// - whether or not the user is touching the panel
				// - and optionally if the user has pressed down the button
				//     on a headset with clickable thumbsticks
				State = get2DAxisState();
			}

			return State;
		}

		/// <summary>
		/// Gets the thumbstick's angle, given it has traveled far enough to 'count' as an axis,
		/// </summary>
		public float? GetThumbstickAngle(float minSqrDistFromCenter)
		{
			var thumbstickDirection = GetThumbstickDirection();
			var magnitude = thumbstickDirection.sqrMagnitude;
			// The minSqrDistFromCenter argument is not read; the fixed minSqrMagForAxis threshold
			// applies.
			if (magnitude > minSqrMagForAxis)
			{
				// Atan2 gives degrees in -180..180, with 0 pointing right and 90 pointing up.
				var angle = Mathf.Atan2(thumbstickDirection.y, thumbstickDirection.x) * Mathf.Rad2Deg;
				return angle;
			}

			return null;
		}

		public Vector2 GetThumbstickDirection()
		{
			Vector2 thumbstickDirection;
			if (AppliesToController == Controller.Left)
			{
				thumbstickDirection = OVRInput.Get(OVRInput.RawAxis2D.LThumbstick);
			}
			else
			{
				thumbstickDirection = OVRInput.Get(OVRInput.RawAxis2D.RThumbstick);
			}

			return thumbstickDirection;
		}

		/// <summary>
		/// Get trigger button pressdown (0 -> 1)
		/// </summary>
		public float GetTriggerPressValue(TouchButton trigger)
		{
			if (trigger == TouchButton.FrontTrigger || trigger == TouchButton.SideTrigger)
			{
				return OVRInput.Get(getButtonAsAxis(trigger), getController());
			}
			else
			{
				Debug.Log("Attempting to get trigger press value, but the button queried isn't a trigger: " + trigger);
				return 0;
			}
		}

		#endregion

		OVRInput.Button getButtonAsOVRButton(TouchButton Button)
		{
			switch (Button)
			{
				case TouchButton.None: return OVRInput.Button.None;
				case TouchButton.XorA: return OVRInput.Button.One;
				case TouchButton.YorB: return OVRInput.Button.Two;
				// This value only needs to be non-None so the trigger passes the None check in
				// getButtonState; the trigger itself is read as an axis.
				case TouchButton.FrontTrigger: return OVRInput.Button.PrimaryIndexTrigger; //-< Not a button, exists only as an axis
				case TouchButton.SideTrigger: return OVRInput.Button.PrimaryHandTrigger; //-< Not a button, exists only as an axis
				case TouchButton.Start: return OVRInput.Button.Start;
				// ThumbRest has no button; getButtonState still reads its touch state.
				case TouchButton.ThumbRest: return OVRInput.Button.None; // Only exists as a touch
				case TouchButton.ThumbstickPress: return OVRInput.Button.PrimaryThumbstick;
				default:
					JalvirelDebug.LogError("Unknown Oculus Touch button");
					return OVRInput.Button.None;
			}
		}

		OVRInput.Touch getButtonAsOVRTouch(TouchButton Button)
		{
			switch (Button)
			{
				case TouchButton.None: return OVRInput.Touch.None;
				case TouchButton.XorA: return OVRInput.Touch.One;
				case TouchButton.YorB: return OVRInput.Touch.Two;
				case TouchButton.FrontTrigger: return OVRInput.Touch.PrimaryIndexTrigger;
				case TouchButton.SideTrigger:
				case TouchButton.Start:
					return OVRInput.Touch.None; //-< Not touchable
				case TouchButton.ThumbRest: return OVRInput.Touch.PrimaryThumbRest;

				case TouchButton.ThumbstickPress: return OVRInput.Touch.PrimaryThumbstick;
				default:
					JalvirelDebug.LogError("Unknown Oculus Touch touch state");
					return OVRInput.Touch.None;
			}
		}

		OVRInput.Axis1D getButtonAsAxis(TouchButton Button)
		{
			switch (Button)
			{
				case TouchButton.FrontTrigger: return OVRInput.Axis1D.PrimaryIndexTrigger;
				case TouchButton.SideTrigger: return OVRInput.Axis1D.PrimaryHandTrigger;
				default:
					JalvirelDebug.LogError("Unknown Oculus Touch axis");
					return OVRInput.Axis1D.None;
			}
		}

		OVRInput.Controller getController()
		{
			if (AppliesToController == Controller.Left)
			{
				return OVRInput.Controller.LTouch;
			}

			return OVRInput.Controller.RTouch;
		}

		private VirtualButton.ButtonState get2DAxisState()
		{
			var thumbstickDirection = GetThumbstickDirection();

			if (thumbstickDirection.sqrMagnitude > minSqrMagForAxis)
			{
				var angle = Mathf.Atan2(thumbstickDirection.y, thumbstickDirection.x) * Mathf.Rad2Deg;

				// DeltaAngle wraps the difference, so 170 and -170 are 20 degrees apart rather
				// than 340.
				if (Mathf.Abs(Mathf.DeltaAngle(angle, ThumbAxisDirectionDeg)) < ThumbAxisDirectionToleranceDeg)
				{
					return VirtualButton.ButtonState.Pressed;
				}
				else
				{
					return VirtualButton.ButtonState.Touched;
				}
			}
			else
			{
				// When the stick is near center, a touch or click on it still counts as Touched,
				// so the axis button goes through touch states without being deflected.
				var touchButtonState = getButtonState(TouchButton.ThumbstickPress);
				if (touchButtonState == VirtualButton.ButtonState.Touched || touchButtonState == VirtualButton.ButtonState.Pressed)
				{
					return VirtualButton.ButtonState.Touched;
				}
			}

			return VirtualButton.ButtonState.None;
		}

		private VirtualButton.ButtonState getButtonState(TouchButton Button)
		{
			var OVRButton = getButtonAsOVRButton(Button);
			if (OVRButton == OVRInput.Button.None && Button != TouchButton.ThumbRest)
			{
				return VirtualButton.ButtonState.None;
			}

			// Try to get the highest state first (pressed) then move on to lower states (touched, untouched)
			bool isPressed;
			if (Button == TouchButton.FrontTrigger || Button == TouchButton.SideTrigger)
			{
				var value = OVRInput.Get(getButtonAsAxis(Button), getController());
				// Above 0.9 counts as pressed; between 0.2 and 0.9 the trigger falls through and
				// counts only as touched.
				isPressed = value > fractionToBeConsideredPress;
			}
			else // this isn't  a trigger, just treat as a button
			{
				isPressed = OVRInput.Get(OVRButton, getController());
			}

			if (isPressed)
			{
				return VirtualButton.ButtonState.Pressed;
			}


			bool isTouched;
			if (Button == TouchButton.Start)
			{
				isTouched = false; // The start button isn't touchable, but we  want its logic to still be part of the virtual button's lifecycle
			}
			else if (Button == TouchButton.FrontTrigger || Button == TouchButton.SideTrigger)
			{
				var value = OVRInput.Get(getButtonAsAxis(Button), getController());
				isTouched = value > fractionToBeConsideredTouch;
			}
			else // this isn't  a trigger, so just use normal gett
			{
				isTouched = OVRInput.Get(getButtonAsOVRTouch(Button), getController());
			}

			if (isTouched)
			{
				return VirtualButton.ButtonState.Touched;
			}

			return VirtualButton.ButtonState.None;
		}
		public override bool Equals(object obj)
		{
			return Equals(obj as OculusTouchUserInput);
		}
		public override bool Equals(UserInput other)
		{
			return Equals(other as OculusTouchUserInput);
		}

		public bool Equals(OculusTouchUserInput other)
		{
			if (other == null)
			{
				return false;
			}

			// If the axis is totally different, overall we're not equal
			if (other.AppliesToController != AppliesToController || other.Mode != Mode)
			{
				return false;
			}

			// Equlity is determined totally differently in button vs. axis mode
			if (Mode == TouchMode.Button)
			{
				return other.Button == Button;
			}
			else
			{
				// We're in axis mode, check if these two axis are close enough to be considered equal
				var dist = Mathf.Abs(Mathf.DeltaAngle(other.ThumbAxisDirectionDeg, ThumbAxisDirectionDeg));

				// Tolerance-based equality is not transitive: 0, 25 and 50 degrees give 0 equal to
				// 25 and 25 equal to 50, but not 0 equal to 50.
				return dist < ThumbAxisDirectionToleranceDeg || dist < other.ThumbAxisDirectionToleranceDeg;
			}
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		public static bool operator ==(OculusTouchUserInput A, OculusTouchUserInput B)
		{
			// If A is null, they're only equal if B is null too
			if (ReferenceEquals(A, null))
			{
				return ReferenceEquals(B, null);
			}

			return A.Equals(B);
		}

		public static bool operator !=(OculusTouchUserInput A, OculusTouchUserInput B)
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
