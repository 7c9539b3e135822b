using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine;
using JsonFx.Json;
using JetBrains.Annotations;


/*
 * Virtual buttons are intended to abstract away all of the specifics of a given controller. 
 * 
 * # How to user virtual buttons
 * 
 * You first construct these virtual buttons, add UserInput's to them (specifying which controller(s) would be
 * needed to toggle this button), and then set callbacks to actually perform actions with this button.
 * 
 * 
 * ## Construct your button
 * 
 * First, create a new virtual button (optionally naming it):
	VirtualButton myButton = new VirtualButton("Jump Button")

 * Then add user inputs (in this example, one to a vive controller and one to an oculus touch)
	myButton.AddUserInput(new ViveControllerUserInput(XButton.Button.Trigger))
	myButton.AddUserInput(new OculusTouchUserInput(UserInput.Controller.Left, OculusTouchUserInput.TouchButton.SideTrigger))

 * Now, finally, set one or more callbacks to perform using this button
	myButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).AddListener((button)=>
    {
        char.Jump()
    });
 */
namespace Jalvirel.VR
{
	[Serializable]
	public class VirtualButton : ISerializationCallbackReceiver
	{
		public enum ButtonState
		{
			None = 0,

			/// <summary>
			/// Means that in this frame, one of its user inputs went from none -> touched
			/// </summary>
			OnTouch = 1 << 0,


			/// <summary>
			/// Means that in this frame, the user (at some point) touched this virtual button
			/// </summary>
			Touched = 1 << 1,

			/// <summary>
			/// Means that in this frame, one of its user inputs went from none -> pressed
			/// </summary>
			OnPress = 1 << 2,

			/// <summary>
			/// Means that in this frame, the user (at some point) pressed this virtual button
			/// </summary>
			Pressed = 1 << 3,

			/// <summary>
			/// Same as OnClick - means that in this frame, one of its user inputs went from pressed -> none
			/// </summary>
			OnRelease = 1 << 4,
			/// <summary>
			/// Shares its value with OnRelease, so a listener registered under either name fires on
			/// the same transition.
			/// </summary>
			OnClick = 1 << 4,

			/// <summary>
			///  Means that in this frame, one of its user inputs went from touched -> none
			/// </summary>
			OnUntouch = 1 << 5
		}

		public string Name;
		public string guID;

		// When this virtual button was last updated  - see the comment in Update
		protected int lastUpdatedOnFrame = 0;

		protected ButtonState _state;

		[SerializeField] private String serializedJson;

		private List<UserInput> userInputMappings = new List<UserInput>();

		private bool _isActive = true;

		protected Dictionary<ButtonState, ButtonEvent> Listeners = new Dictionary<ButtonState, ButtonEvent>();
		public class ButtonEvent : ImprovedEvent<VirtualButton>
		{
		}

		public VirtualButton()
		{
			guID = Guid.NewGuid()
				.ToString();
		}

		public VirtualButton(string name) : this()
		{
			this.Name = name;
		}

		/// <summary>
		/// Add an input you can use to control this virtual button
		/// </summary>
		/// <param name="data">Example: ViveControllerUserInput(Button.Trigger)</param>
		public void AddUserInput<T>(T data) where T : UserInput
		{
			// Only one mapping per type
			if (userInputMappings.Any(b => b.GetType() == typeof(T)))
			{
				JalvirelDebug.LogError("Can't add controller data to this virtual button - it already has data for this controller type (" + typeof(T).Name + ")");
				return;
			}

			userInputMappings.Add(data);
			data.Setup(this);
		}

		/// <summary>
		/// Searches the list of user inputs to this virtual button for one of a specific type
		/// For example: button.GetUserInputByType&lt;OculusTouchUserInput&gt;() 
		/// </summary>
		/// <returns></returns>
		[CanBeNull] // May return null if there are no input registered of that type
		public T GetUserInputByType<T>() where T : UserInput
		{
			return userInputMappings.FirstOrDefault(d => d is T) as T;
		}

		/// <summary>
		/// Gets all user inputs in a particular state, example: allUsersInputsInState(.Pressed)
		/// </summary>
		/// <param name="state"></param>
		/// <returns></returns>
		public IEnumerable<UserInput> GetUserInputsByState(ButtonState state)
		{
			return userInputMappings.Where(input => input.State == state);
		}

		/// <summary>
		/// Returns the total amount of bindings currently registered of this button
		/// </summary>
		public float UserInputMappingsCount
		{
			get { return userInputMappings.Count; }
		}

		public ButtonState State
		{
			get { return _state; }
			protected set { _state = value; }
		}

		/// <summary>
		/// You can deactivate a virtual button from getting updated or firing events. However, user input mappings
		/// will still update.
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (_isActive == value)
				{
					return;
				}

				// If we're deactivating this button then clear its state
				if (value == false)
				{
					updateVirtualButtonState(ButtonState.None);
				}

				_isActive = value;
			}
		}

		public ButtonState Update()
		{
			// Don't do anything if this button's inactive
			if (!IsActive || lastUpdatedOnFrame == Time.frameCount)
			{
				return State;
			}

			// If we have mapping's they all have to be updated on frame, improbable this goes negative
			lastUpdatedOnFrame = Time.frameCount;

			var submittedState = ButtonState.None;
			foreach (var binding in userInputMappings)
			{
				binding.Update();
				submittedState |= binding.State;
			}
			// One input pressed while another is only touched counts as pressed.
			if (submittedState.ContainsValue(ButtonState.Pressed)) submittedState = ButtonState.Pressed;

			updateVirtualButtonState(submittedState);

			return State;
		}

		protected void updateVirtualButtonState(ButtonState? newState)
		{
			if (!IsActive)
			{
				return;
			}

			// process the input
			State = State & ~(ButtonState.OnTouch | ButtonState.OnPress | ButtonState.OnRelease |
			                  ButtonState.OnUntouch);

			if (newState != null)
			{
				// Go from not-touched to touched
				if (State == ButtonState.None && newState == ButtonState.Touched)
				{
					State = ButtonState.OnTouch | ButtonState.Touched;
				}

				// Go from non-pressed to pressed
				if (!State.ContainsValue(ButtonState.Pressed) && newState == ButtonState.Pressed)
				{
					State |= ButtonState.Pressed | ButtonState.OnPress;
				}

				// Go from previously pressed to not-pressed
				if (State.ContainsValue(ButtonState.Pressed) && newState != ButtonState.Pressed)
				{
					// XOR removes Pressed safely here because the condition above guarantees the
					// bit is set.
					State ^= ButtonState.Pressed; // remove 'Pressed' from the state
					State |= ButtonState.OnRelease; // add 'OnRelease' to the state
				}


				// Go from touched to untouched
				if (State.ContainsValue(ButtonState.Touched) && newState == ButtonState.None)
				{
					State ^= ButtonState.Touched; // remove touched from state
					State |= ButtonState.OnUntouch;
				}
			}



			OnButtonStateUpdatedThisFrame();
		}

		/// <summary>
		/// Gets (and returns) the event to be fired for a given button state. Used like so:
		///     virtualButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).AddListener(() =&gt; {someFunction()});
		/// </summary>
		/// <param name="buttonStateToListenFor">The state to listen for</param>
		/// <returns></returns>
		public ButtonEvent GetCallbackEventForButtonState(ButtonState buttonStateToListenFor)
		{
			if (!Listeners.ContainsKey(buttonStateToListenFor))
			{
				var buttonEvent = new ButtonEvent();
				Listeners.Add(buttonStateToListenFor, buttonEvent);
			}

			return Listeners[buttonStateToListenFor];
		}

		/// <summary>
		/// Can be overriden to track some state after it's been changed this frame
		/// </summary>
		protected virtual void OnButtonStateUpdatedThisFrame()
		{
			if (!IsActive)
			{
				return;
			}

			foreach(var idStateListener in Listeners)
			{
				// A listener fires if every bit of its key is set, so a listener keyed on None
				// fires on every update.
				if(State.ContainsValue(idStateListener.Key))
				{
					// A throwing listener is logged and the rest still run.
					try
					{
						if(idStateListener.Value != null)
						{
							idStateListener.Value.Invoke(this);
						}
					}
					catch (Exception e)
					{
						JalvirelDebug.LogException(e, "Exception while sending button event: " + idStateListener.Key + " for " + Name);
					}
				}
			}
		}

		#region Overrides

		public override bool Equals(object obj)
		{
			return obj is VirtualButton && (obj as VirtualButton).guID == guID;
		}

		public override int GetHashCode()
		{
			return guID.GetHashCode();
		}

		public static bool operator ==(VirtualButton A, VirtualButton B)
		{
			// If A is null, they're only equal if B is null too
			if (ReferenceEquals(A, null))
			{
				return ReferenceEquals(B, null);
			}

			return A.Equals(B);
		}

		public static bool operator !=(VirtualButton A, VirtualButton B)
		{
			// If A is null, they're only different if B isn't null
			if (ReferenceEquals(A, null))
			{
				return !ReferenceEquals(B, null);
			}

			return !A.Equals(B);
		}
		public override string ToString()
		{
			return "VirtualButton(" + Name + ": " + State.ToString() + ")";
		}

		/// <summary>
		/// Unity can't serialize the list of user inputs directly (they're of different derived types), so each
		/// user input is stored as a pair of its full type name and its own serialized json. On deserialize, each
		/// user input is recreated from its type name and then populated from its json.
		/// </summary>
		public void OnBeforeSerialize()
		{
			// Store each user input's type name alongside its serialized data
			var data = new List<KeyValuePair<string, string>>();

			foreach (var button in userInputMappings)
			{
				if (button != null)
				{
					var serializedButtonData = button.Serialize();
					data.Add(new KeyValuePair<string, string>(button.GetType().FullName, serializedButtonData));
				}
				else
				{
					Debug.LogError("Bad serialize button data in " + Name);
				}
			}


			serializedJson = JsonWriter.Serialize(data);
		}

		public void OnAfterDeserialize()
		{
			// The stored json is a list of pairs of the type's full name and that input's own
			// json, as written by OnBeforeSerialize.
			var decodedData = JsonReader.Deserialize<List<KeyValuePair<string, string>>>(serializedJson);

			userInputMappings.Clear();

			// Recreate each user input from its type name, then load its serialized data into it
			foreach (var kvPair in decodedData)
			{
				var key = kvPair.Key;
				var value = kvPair.Value;

				UserInput inputData;
				try
				{
					// Type.GetType resolves only types it can find from the full name alone; an
					// unresolved name makes CreateInstance throw, and that entry is skipped.
					inputData = Activator.CreateInstance(Type.GetType(key)) as UserInput;
				}
				catch (Exception)
				{
					Debug.Log("Error deserializing button class '" + key + "': Most likely you're missing a default constructor for this class.");
					continue;
				}
				inputData.Deserialize(value);
				// New entries are appended to the cleared list, so it ends up holding only the
				// decoded ones.
				userInputMappings.Add(inputData);
			}
		}

		#endregion
	}
}
