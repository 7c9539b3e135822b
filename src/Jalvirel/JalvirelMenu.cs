/*
 * Shows and hides the menu's expanded part, reporting each real change to OnToggle listeners,
 * while ToggleMenuEntirely switches the whole object on or off. canvasIsActive reads only
 * expandedUIRoot, so a collapsed but visible menu counts as inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace Jalvirel
{
	public class JalvirelMenu : JalvirelCanvas
	{
		public Transform buttonsGrid;
		public GameObject buttonPrefab;

		/// <summary>
		///   <para>The part of the menu that you can show and hide by clicking on menu "ears".</para>
		/// </summary>
		public GameObject expandedUIRoot;
		/// <summary>
		///   <para>Text at the bottom of the menu.</para>
		/// </summary>
		public Text footerText;

		/// <summary>
		///   <para>Text at the bottom of the menu.</para>
		/// </summary>
		public string footerDisplayedText
		{
			get
			{
				if (footerText == null)
				{
					return string.Empty;
				}
				return footerText.text;
			}
			set
			{
				if (footerText == null)
				{
					return;
				}
				footerText.text = value;
				footerText.Rebuild(CanvasUpdate.MaxUpdateValue);
			}
		}

		public JalvirelUIButton[] Buttons
		{
			get
			{
				// The true argument also returns buttons on inactive children.
				return buttonsGrid.GetComponentsInChildren<JalvirelUIButton>(true);
			}
		}

		public void RegisterForToggleEvents(GenericDelegate<bool> listener, bool isUnregistering = false)
		{
			// Removing first means a listener is never registered twice; with isUnregistering set
			// it is only removed.
			this.OnToggle -= listener;
			if (!isUnregistering)
			{
				OnToggle += listener;
			}
		}

		public override void Toggle() {
			var isActive = canvasIsActive;
			Toggle(!isActive);
		}

        public override void Toggle(bool toOn) {
			// Returns early when the state already matches, so listeners hear only actual changes.
			if (toOn == canvasIsActive) {
                return;
            }
            expandedUIRoot.SetActive(toOn);
            if (OnToggle != null) {
                OnToggle(toOn);
            }
        }

		public void ToggleMenuEntirely(bool toOn)
		{
			JalvirelDebug.LogVerbose("Toggling menu " + this.name + " to " + toOn);
			this.gameObject.SetActive(toOn);
		}

		public override bool canvasIsActive {
			get {
				return expandedUIRoot.activeSelf;
			}
		}

		protected override void UpdateCanvasPositionForVRHUD () {
			var expandedNow = expandedUIRoot.activeSelf;
			// Moves only while collapsed. Zeroing y keeps the menu at camera height: a camera
			// tilted 45° down still places it one unit ahead horizontally.
			if (!expandedNow) {
                Transform mainCamTrans = JalvirelPlayerManager.MainCameraTrans;
                Vector3 forwardFlat = mainCamTrans.forward;
                forwardFlat.y = 0;
                forwardFlat.Normalize();
                transform.position = mainCamTrans.position + forwardFlat;
                // Looking at a point two units ahead turns the menu's forward axis away from the
                // camera.
                transform.LookAt(mainCamTrans.position + forwardFlat * 2);
            }
		}
	}
}
