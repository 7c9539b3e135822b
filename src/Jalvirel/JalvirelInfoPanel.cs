using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;
using UnityEngine.Events;

namespace Jalvirel
{
	/// <summary>
	///   <para>Info panel with tabs (left and right arrows) and images / descriptions for each of the pages.</para>
	/// </summary>
	public class JalvirelInfoPanel : JalvirelCanvas
	{
		/// <summary>
		///   <para>All the tabs (pages).</para>
		/// </summary>
		public List<Tab> tabs = new List<Tab>(5);

		/// <summary>
		///   <para>Root of all the tab buttons.</para>
		/// </summary>
		public Transform tabButtonsRoot;

		/// <summary>
		///   <para>Image (presumably instructions) associated with the panel.</para>
		/// </summary>
		public Image mainImage;

		/// <summary>
		///   <para>Text associated with the panel (a description of the image).</para>
		/// </summary>
		public Text mainText;

		/// <summary>
		///   <para>Prefab for the tab (page).</para>
		/// </summary>
		public GameObject tabButtonPrefab;

		protected override void OnEnable()
		{
			base.OnEnable();
			// Always opens on the first tab, so tabs must not be empty or indexing throws.
			this.btnTabClick(0);
			// UpdateCanvasPositionForVRHUD is overridden empty below, so this call currently has
			// no effect.
			if (JalvirelInputManager.Instance.IsVRSetUpThisScene && IsHUD)
			{
				base.UpdateCanvasPositionForVRHUD();
			}
		}

		protected override void Start()
		{
			base.Start();
		}

		protected override void OnDisable()
		{
			base.OnDisable();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (JalvirelInputManager.IsInstantiated)
			{
				// Unregisters a handler that is never registered in this class; this runs only if
				// the input manager still exists.
				JalvirelInputManager.Instance.UnregisterForInputEvent<IPointerEnterHandler>(
					this.OnHoverChange);
			}
		}

		protected override void Awake()
		{
			base.Awake();
			if (this.tabs.Count > 0)
			{
				foreach (var tab in this.tabs)
				{
					// The button reports the tab index that btnTabClick receives, so list order
					// must match the buttons.
					tab.tabButton.RegisterForClickEvent(this.btnTabClick);
				}
			}
		}

		/// <summary>
		///   <para>Shows a specific tab.</para>
		/// </summary>
		public void btnTabClick(int tabNum)
		{
			var tab = tabs[tabNum];
			// A tab without an image keeps the previous tab's sprite.
			if (tab.image != null)
			{
				mainImage.sprite = tab.image;
			}
			if (mainText != null)
			{
				// Null text shows as empty.
				mainText.text = tab.text.IsNullOrEmpty() ? string.Empty : tab.text;
			}
			if (tab.audioClip != null)
			{
				JalvirelAudioManager.PlayAudio2D(tab.audioClip);
			}
		}

		/// <summary>
		///   <para>Turns the panel on and off.</para>
		/// </summary>
		public override void Toggle(bool toOn)
		{
			// Does nothing if the state is already the requested one, so OnToggle listeners fire
			// only on real changes.
			if (toOn == this.canvasIsActive)
			{
				return;
			}
			this.gameObject.SetActive(toOn);
			if (this.OnToggle != null)
			{
				this.OnToggle(toOn);
			}
		}

		public override bool canvasIsActive
		{
			get
			{
				return this.gameObject.activeSelf;
			}
		}

		protected override void UpdateCanvasPositionForVRHUD()
		{
		}

		protected override void Update()
		{
			base.Update();
		}

		/// <summary>
		///   <para>Auto-hides panel when moving the mouse away from it / over some other panel.</para>
		/// </summary>
		private void OnHoverChange(PointerEventData eventData)
		{
			var newObj = eventData.pointerCurrentRaycast.gameObject;
			if (isActiveAndEnabled && (newObj == null ||
				newObj.GetComponentInParent<JalvirelInfoPanel>() != this))
			{
				this.Toggle(false);
			}
		}

		[Serializable]
		public class Tab
		{
			/// <summary>
			///   <para>Name of the tab.</para>
			/// </summary>
			public string tabName = "New Tab";

			/// <summary>
			///   <para>Associated sound to play when the tab is selected.</para>
			/// </summary>
			public AudioClip audioClip;

			/// <summary>
			///   <para>Image associated with the tab.</para>
			/// </summary>
			public Sprite image;

			public JalvirelUIButton tabButton;

			/// <summary>
			///   <para>Main text associated with the tab.</para>
			/// </summary>
			public string text = "Enter your text here";
		}
	}
}
