using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System.Collections.Generic;

namespace Jalvirel
{
	/// <summary>
	///   <para>A looking button for the scene - the one that isn't on any menu.</para>
	/// </summary>
	[SelectionBase]
	public class JalvirelSceneButton : JalvirelCanvas, IActionOriginator
	{
		/// <summary>
		///   <para>Image component of the button.</para>
		/// </summary>
		[SerializeField]
		private Image image;
		
		/// <summary>
		///   <para>Image component of the button (the picture or sprite in the background).</para>
		/// </summary>
		public Sprite ButtonSprite
		{
			get
			{
				return this.Image.sprite;
			}
			set
			{
				this.Image.sprite = value;
				this.Image.Rebuild(CanvasUpdate.MaxUpdateValue);
				// Turning the Image off and on forces it to redraw with the new sprite.
				this.Image.enabled = false;
				this.Image.enabled = true;
			}
		}
		[SerializeField]
		private Text text;
		protected Color baseColor;
		[SerializeField]
		public JalvirelActionCollection actionCollection = new JalvirelActionCollection();
		private Image Image
		{
			get
			{
				if (this.image == null)
				{
					// Takes the first Image found, which may be on this object itself, including
					// inactive ones; throws if there is none.
					this.image = base.GetComponentsInChildren<Image>(true)[0];
				}
				return this.image;
			}
		}
		/// <summary>
		///   <para>Text on the scene button (non-scaled text).</para>
		/// </summary>
		public string ButtonText
		{
			get
			{
				if (this.text == null)
				{
					// Found once on first access and cached for later calls.
					this.text = base.GetComponentsInChildren<Text>(true)[0];
				}
				return this.text.text;
			}
			set
			{
				if (this.text == null)
				{
					this.text = base.GetComponentsInChildren<Text>(true)[0];
				}
				this.text.text = value;
				this.text.Rebuild(CanvasUpdate.MaxUpdateValue);
			}
		}
		
		public override IEnumerable<JalvirelAction> GetActions()
		{
			// Adds this button's own actions after those of the base canvas.
			return base.GetActions().Concat(this.actionCollection);
		}
		protected override void Awake()
		{
			base.Awake();
			this.actionCollection.GetActionsOfType<JalvirelAction.ManageCanvas>().ForEach(
                                                                                         (JalvirelAction.ManageCanvas action) => 
                                                                                         {
				// The button hides while any canvas it manages is open, and shows again when that
				// canvas closes.
				action.RegisterForCanvasToggleEvent(this.OnToggleCanvas);
                                                                                         });
           // Records the starting colour after the Image is found, so later changes can restore
           // it.
           this.baseColor = this.Image.color;
		}
		/// <summary>
		///   <para>Detects user clicking the object (to fire an event).</para>
		/// </summary>
		public void OnClick()
		{
			this.actionCollection.PerformActions();
		}
		/// <summary>
		///   <para>Make the button reappear or hide (so they don't overlap the window).</para>
		/// </summary>
		public void OnToggleCanvas(bool isOpen)
		{
			base.gameObject.SetActive(!isOpen);
		}
	}
}
