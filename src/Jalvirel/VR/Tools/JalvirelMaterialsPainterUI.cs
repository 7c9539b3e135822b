/*
 * Drives a material palette panel. Start caches the RawImage child of each palette Image, so
 * ChangePalette needs Start to have run first. ChangePalette(1–4) records the choice, copies that
 * Image's material onto paintBrush, and recolors the indicators. ToggleGrabbingAndSetting flips
 * between grabbing and setting, and shows the mode on the switch.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
	public class JalvirelMaterialsPainterUI : MonoBehaviour
	{
		private RawImage paletteOne_Raw;
		private RawImage paletteTwo_Raw;
		private RawImage paletteThree_Raw;
		private RawImage paletteFour_Raw;
		public Image grabSetSwitch;
		[HideInInspector]
		public Renderer paintBrush;
		bool isGrabbing;
		public bool IsGrabbing{ get { return isGrabbing; } }
		public GameObject toggleButtonPanel;
		public Sprite toggleIcon;
		public GameObject textLabel;

		public enum PalletChoice {one, two, three, four}

		public PalletChoice paletteChoice;
        public Image paletteOne;
        public Image paletteTwo;
        public Image paletteThree;
        public Image paletteFour;

		void Start()
		{
			paletteOne_Raw = paletteOne.GetComponentInChildren<RawImage>();
			paletteTwo_Raw = paletteTwo.GetComponentInChildren<RawImage>();
			paletteThree_Raw = paletteThree.GetComponentInChildren<RawImage>();
			paletteFour_Raw = paletteFour.GetComponentInChildren<RawImage>();
		}

		void OnEnable()
		{
		}

		#region Grabber and Settings
		public void ToggleGrabbingAndSetting()
		{
			// Flips the flag; true shows a green switch labelled "Grab Material", false a red one
			// labelled "Set Material".
			isGrabbing = (isGrabbing) ? false : true;

			grabSetSwitch.color = (isGrabbing) ? Color.green : Color.red;

			string t = (isGrabbing)? "Grab Material" : "Set Material";

			// The label is read from the switch's first child Text.
			grabSetSwitch.transform.GetChild(0).GetComponent<Text>().text = t;
		}


		#endregion


		#region PalletStuff
		public void ChangePalette(int i)
		{

			// Values outside 1–4 leave the choice and the brush unchanged, though the indicators
			// are still redrawn.
			switch(i)
			{
			case 1:
				paletteChoice = PalletChoice.one;
				paintBrush.material = paletteOne.material;
				break;
			case 2:
				paletteChoice = PalletChoice.two;
				paintBrush.material = paletteTwo.material;
				break;
			case 3:
				paletteChoice = PalletChoice.three;
				paintBrush.material = paletteThree.material;
				break;
			case 4:
				paletteChoice = PalletChoice.four;
				paintBrush.material = paletteFour.material;
				break;
			}
			ChangePaletteImageColor(paletteChoice);
		}

		void ChangePaletteImageColor(PalletChoice pallet)
		{
			// Every indicator goes red first, then the chosen one is set green, so exactly one
			// shows as selected.
			paletteOne_Raw.color = Color.red;
			paletteTwo_Raw.color = Color.red;
			paletteThree_Raw.color = Color.red;
			paletteFour_Raw.color = Color.red;
			switch(pallet)
			{
			case PalletChoice.one:
				paletteOne_Raw.color = Color.green;
				break;
			case PalletChoice.two:
				paletteTwo_Raw.color = Color.green;
				break;
			case PalletChoice.three:
				paletteThree_Raw.color = Color.green;
				break;
			case PalletChoice.four:
				paletteFour_Raw.color = Color.green;
				break;
			}
		}
		#endregion
	}
}
