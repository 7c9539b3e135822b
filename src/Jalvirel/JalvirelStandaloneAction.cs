/*
 * Runs a collection of actions once the chosen activation source fires: a key or input button
 * polled each frame, an Escape press, Gear VR swipes and taps delivered through the input manager,
 * or a virtual button's state. Every trigger funnels into PerformAction, which runs the actions at
 * once or after a delay through a coroutine. Input-manager callbacks are registered on enable and
 * removed on disable, and the actions also run on every enable when runAutomatically is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalvirel.VR;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using VirtualButton = Jalvirel.VR.VirtualButton;

namespace Jalvirel
{
	/// <summary>
	/// This JalvirelComponent reacts to input events (defined by the ActivationType enum) to automatically run an assigned
	/// set of Jalvirel Actions.
	/// </summary>
	public class JalvirelStandaloneAction : JalvirelComponent, IActionOriginator
	{
		/// <summary>
		/// None is -1, so the other members keep 0 to 3; Update has no case for it and both
		/// callbacks act only for GearVR, so None leaves only runAutomatically and direct
		/// PerformAction calls.
		/// </summary>
		public enum ActivationType
		{
			None = -1,
			KeyCode,
			InputButton,
			GearVR,
			VirtualButton
		}
		/// <summary>
		/// OnSwipe compares these by integer value with the swipe direction, so a swipe matches
		/// only when its direction has the same number; SingleTap, DoubleTap and Escape are handled
		/// by OnTap and Update instead.
		/// </summary>
		public enum ActivationGearVR
		{
			SingleTap = 4,
			DoubleTap = 5,
			SwipeForward = 0,
			SwipeBack = 1,
			SwipeUp = 2,
			SwipeDown = 3,
			Escape = 6,
		}


		#region Data
		public ActivationType activationType;
		public KeyCode activationKeycode;
		public string activationAxis = "Fire1";
		public ActivationGearVR activationGearVR = ActivationGearVR.SingleTap;
		public VirtualButton.ButtonState ActivationViveButtonEvent = VirtualButton.ButtonState.OnRelease;
		private bool isSwiping = false;
		[NonSerialized]
		private VirtualButton _activationVirtualButton;
		/// <summary>
		/// The getter looks the button up again from the stored id on every read, so the backing
		/// field is only a cache; the setter records the guID, or null, and that id is what gets
		/// serialized.
		/// </summary>
		public VirtualButton activationVirtualButton
		{
			get
			{
				_activationVirtualButton = JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.GetVirtualButtonById(viveButtonID);
				return _activationVirtualButton;
			}
			set
			{
				_activationVirtualButton = value;
				if (value == null)
				{
					viveButtonID = null;
				}
				else
				{
					viveButtonID = _activationVirtualButton.guID;
				}
			}
		}
		[SerializeField]
		private string viveButtonID;

		public bool runAutomatically = true;
		public JalvirelActionCollection actions;
		/// <summary>
		/// The time in seconds after activation before the actions should be performed.
		/// </summary>
		public float delay = 0f;
		#endregion

		#region Actions

		public IEnumerable<JalvirelAction> GetActions()
		{
			return actions;
		}

		/// <summary>
		/// Unity calls Reset when the component is added or reset in the editor, giving it a fresh
		/// empty collection.
		/// </summary>
		private void Reset()
		{
			actions = new JalvirelActionCollection();
		}

		private void OnEnable()
		{
			JalvirelInputManager.Instance.RegisterForInputEvent<IGearVRSwipe>(OnSwipe);
			JalvirelInputManager.Instance.RegisterForInputEvent<IPointerClickHandler>(OnTap);
			if (runAutomatically)
			{
				PerformAction();
			}
		}

		private void Update()
		{
			switch (activationType)
			{
				case ActivationType.KeyCode:
					if (Input.GetKeyDown(activationKeycode))
					{
						PerformAction();
					}
					break;
				case ActivationType.InputButton:
					if (Input.GetButtonDown(activationAxis))
					{
						PerformAction();
					}
					break;
				case ActivationType.GearVR:
					if (activationGearVR == ActivationGearVR.Escape && Input.GetKeyDown(KeyCode.Escape))
					{
						PerformAction();
					}
					break;
				case ActivationType.VirtualButton:
					var activationVirtualButton = this.activationVirtualButton;
					if (activationVirtualButton == null)
					{
						JalvirelDebug.LogWarning("Couldn't find the Virtual Button assigned to this standalone action", gameObject);
					}
					else
					{
						// Polled every frame, so any frame in which the button's state map holds
						// the chosen ButtonState runs the actions again.
						if (this.activationVirtualButton.State.ContainsValue(ActivationViveButtonEvent))
						{
							PerformAction();
						}
					}
					break;
			}
		}

		private void OnDestroy()
		{
			OnDisable();
		}

		private void OnDisable()
		{
			if (JalvirelInputManager.IsInstantiated)
			{
				JalvirelInputManager.Instance.UnregisterForInputEvent<IGearVRSwipe>(OnSwipe);
				JalvirelInputManager.Instance.UnregisterForInputEvent<IPointerClickHandler>(OnTap);
			}
		}

		private void OnSwipe(JalvirelEventData eventData)
		{
			var gearVREventData = eventData.GetCustomVREventData<JalvirelGearVREventData>();
			// Swipe events without Gear VR data give a null entry and are ignored.
			if (activationType == ActivationType.GearVR && gearVREventData != null && (int)gearVREventData.swipeDirection == (int)activationGearVR)
			{
				PerformAction();
			}
		}

		private void OnTap(PointerEventData eventData)
		{
			// Only taps whose mouse position lies within 50 pixels of (1280, 720) on both axes
			// count; the click count then picks single or double tap.
			if (activationType == ActivationType.GearVR)
			{
				// Only react to taps near the centre of the touch area.
				if (Mathf.Abs(Input.mousePosition.x - 1280f) < 50f)
				{
					if (Mathf.Abs(Input.mousePosition.y - 720f) < 50f)
					{
						Debug.Log("Click count: " + eventData.clickCount);
						switch (activationGearVR)
						{
							case ActivationGearVR.SingleTap:
								if (eventData.clickCount == 1)
									PerformAction();
								break;
							case ActivationGearVR.DoubleTap:
								if (eventData.clickCount == 2)
									PerformAction();
								break;
						}
					}
				}
			}
		}
		#endregion Actions

		public void PerformAction()
		{
			// A zero or negative delay runs synchronously; otherwise each call starts its own
			// coroutine, so two activations within the delay run the actions twice.
			if (delay <= 0)
				actions.PerformActions();
			else
				StartCoroutine(waitAndRun());
		}

		private IEnumerator waitAndRun()
		{
			yield return new WaitForSeconds(delay);
			actions.PerformActions();
			yield break;
		}
	}
}
