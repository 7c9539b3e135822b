using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using Jalvirel.VR;

namespace Jalvirel
{
	/// <summary>
	/// A UI.Button extension that allows several actions to be set up to run when clicked.
	/// </summary>
	public class JalvirelUIButton : Button, IJalvirelComponent, IJalvirelAudioElement, IActionOriginator
	{
		public int ID = 0;
		#region Data

		[SerializeField]
		public Text text;

		/// <summary>
		/// The actions that will be performed on the GO when the button is clicked.
		/// </summary>
		[SerializeField]
		public JalvirelActionCollection actionCollection = new JalvirelActionCollection();

		private GenericDelegate<int> OnClickListenerEvent;

		/// <summary>
		/// Should the canvas that contains this button close after it's clicked.
		/// </summary>
		public bool CloseCanvasAfterClick;

		#endregion Data

		#region Properties

		#region Text
		/// <summary>
		/// Gets and Sets the text on the UI.Button
		/// </summary>
		public string ButtonText
		{
			get
			{
				if (text == null)
				{
					// The first Text found among the children, including inactive ones, is cached
					// so later reads skip the search; with no Text the getter returns an empty
					// string.
					Text[] texts = (GetComponentsInChildren<Text>(true));
					if (texts.Length > 0)
					{
						text = texts[0];
					}
				}

				if (text != null)
				{
					return text.text;
				}
				return string.Empty;
			}
			set
			{
				if (text == null)
				{
					Text[] texts = (GetComponentsInChildren<Text>(true));
					if (texts.Length > 0)
					{
						text = texts[0];
					}
				}

				if (text != null)
				{
					text.text = value;
				}

				if (text != null)
				{
					// Rebuilding right away makes the new text show this frame rather than after
					// the next canvas update.
					text.Rebuild(CanvasUpdate.PostLayout);
				}
			}
		}
		#endregion Text

		#region Sprite

		/// <summary>
		/// Gets and Sets a sprite to be the button's image
		/// </summary>
		public Sprite ButtonSprite
		{
			get
			{
				if (targetGraphic == null)
				{
					// Without a child Image, indexing the empty array throws; the cast below also
					// needs the target graphic to be an Image.
					targetGraphic = GetComponentsInChildren<Image>(true)[0];
				}
				return (targetGraphic as Image).sprite;
			}
			set
			{
				if (targetGraphic == null)
				{
					targetGraphic = GetComponentsInChildren<Image>(true)[0];
				}
				(targetGraphic as Image).sprite = value;
				targetGraphic.Rebuild(CanvasUpdate.PostLayout);
			}
		}
		#endregion Sprite
		#endregion Properties

		#region Actions
		[SerializeField]
		JalvirelAudioElementData _audioElementData = new JalvirelAudioElementData();
		public JalvirelAudioElementData audioElementData { get { return _audioElementData; } set { _audioElementData = value; } }

		public IEnumerable<JalvirelAction> GetActions()
		{
			return actionCollection;
		}

		public void RegisterForClickEvent(GenericDelegate<int> listener)
		{
			// Removing before adding keeps a listener registered once, however many times it
			// registers.
			OnClickListenerEvent -= listener;
			OnClickListenerEvent += listener;
		}

		#region Pointer events
		public override void OnPointerClick(PointerEventData eventData)
		{
			base.OnPointerClick(eventData);
			// Runs the shared originator click handling after the normal Button handling, so both
			// happen on one click.
			this.BaseOnPointerClick(eventData);
			OnClick();
		}

		public override void OnPointerEnter(PointerEventData eventData)
		{
			base.OnPointerEnter(eventData);
			this.BaseOnPointerEnter(eventData);
		}
		#endregion Pointer events

		/// <summary>
		/// This function is called when the button is clicked.  It will run all the actions provided.
		/// </summary>
		public void OnClick()
		{
			actionCollection.PerformActions();

			// The icon is drawn fully opaque while any toggled target is visible and at a quarter
			// opacity when none is, so it reflects the state the actions just set.
			var toggleObjectActions = actionCollection.GetActionsOfType<JalvirelAction.ToggleObject>();
			if (!toggleObjectActions.IsNullOrEmpty())
			{
				var iconImage = FindButtonIcon();
				if (iconImage != null)
				{
					var newColor = iconImage.color;
					newColor.a = toggleObjectActions.Any(action => action.TargetIsVisible) ? 1f : 0.25f;
					iconImage.color = newColor;
				}
			}

			// Listeners get this button's ID, so one handler can serve many buttons.
			if (OnClickListenerEvent != null)
				OnClickListenerEvent(ID);

			// Runs last, so actions and listeners fire before the canvas hides.
			if (CloseCanvasAfterClick && GetComponentInParent<JalvirelCanvas>() != null)
				GetComponentInParent<JalvirelCanvas>().Toggle(false);
		}

		private Image FindButtonIcon()
		{
			var images = GetComponentsInChildren<Image>();
			foreach (var image in images)
			{
				// Only a child Image named exactly "Icon" counts; other images are left alone.
				if (image.gameObject.name == "Icon")
					return image;
			}
			return null;
		}
		#endregion Actions
	}
}
