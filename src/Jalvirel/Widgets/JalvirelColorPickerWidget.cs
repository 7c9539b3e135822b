/*
 * Turns pointer clicks, presses and drags on a hue strip and a saturation/value square into an HSV
 * colour held in currentHSV. It converts that colour to RGB, writes it into the first alternate
 * colour of a SwapAlternates action and runs the action. The action is also exposed through
 * GetActions after the base canvas actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalvirel.Widgets {
public class JalvirelColorPickerWidget : JalvirelCanvas, IPointerClickHandler, IDragHandler, IPointerDownHandler {
	public JalvirelAction.SwapAlternates swapAlternatesAction;
	public Transform pickerRoot;
	public GameObject saturationValuePicker, huePicker;

	//setting this to white initially
	Vector3 currentHSV = new Vector3(1f, 1f, 1f);

	/// <summary>
	/// Sets up a single-target colour swap whose only alternate entry, index 0, is the one
	/// ApplyHSVToTarget overwrites, and points alternatesSpecificEntry at that entry.
	/// </summary>
	public void Reset() {
		swapAlternatesAction = new JalvirelAction.SwapAlternates();
		swapAlternatesAction.SwapAlternatesTargets.targetType = ObjectCollection.TargetType.Single;
		swapAlternatesAction.swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Color;
		swapAlternatesAction.alternateColors = new List<Color>();
		swapAlternatesAction.alternateColors.Add(Color.white);
		swapAlternatesAction.alternatesSpecificEntry = 0;
	}

	/// <summary>
	/// Overwrites entry 0 rather than adding, so repeated picks replace the colour instead of
	/// growing the list.
	/// </summary>
	public void ApplyHSVToTarget() {
		swapAlternatesAction.alternateColors[0] = Utils.HSV2RGB(currentHSV);
		swapAlternatesAction.PerformAction();
	}

	/// <summary>
	/// The picker counts as active only when its root is active in the hierarchy and every axis of
	/// its local scale is positive, so a root scaled to zero on any axis counts as hidden.
	/// </summary>
	public override bool canvasIsActive {
		get {
			if (pickerRoot == null) { JalvirelDebug.LogException(new Exception(), "The picker root for the color picker is null - it is set in the Graphics & Setup section."); }
			return pickerRoot.gameObject.activeInHierarchy && pickerRoot.localScale.x > 0 && pickerRoot.localScale.y > 0 && pickerRoot.localScale.z > 0;
		}
	}
	/// <summary>
	/// This method changes nothing itself; it only raises OnToggle when the requested state differs
	/// from the current one.
	/// </summary>
	public override void Toggle(bool toOn) {
		if (toOn == canvasIsActive) { return; } //then there's nothing to do
		if (OnToggle != null) {
			OnToggle(toOn);
		}
	}
	public override IEnumerable<JalvirelAction> GetActions() {
		return base.GetActions().Concat(new List<JalvirelAction>() { new JalvirelAction(swapAlternatesAction) });
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (!canvasIsActive) { return; }
		// Falls back to pointerEnter when rawPointerPress is null.
		GameObject GO = eventData.rawPointerPress ?? eventData.pointerEnter;
		if (GO == null) { return; }
		JalvirelDebug.LogVerbose("Got click from " + GO.name);
		if (GO.GetComponent<RectTransform>() == null) { return; }

		Vector2 fraction;
		// Converts the screen point to a position within the clicked rect; if the conversion
		// fails, the event is ignored.
		if (!Utils.ScreenPositionToFraction(GO.GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out fraction)) { return; }
		// On the square, x sets saturation and y sets value, so a fraction of (0.25, 0.8) gives S
		// 0.25 and V 0.8, with hue unchanged.
		if (GO == saturationValuePicker) {
			currentHSV.y = fraction.x;
			currentHSV.z = fraction.y;
		} else if (GO == huePicker) {
			// Hue is inverted along y, so a fraction.y of 0.3 gives hue 0.7.
			currentHSV.x = 1f-fraction.y;
			//set the background color of the saturationValuePicker to the current hue
			saturationValuePicker.GetComponent<Image>().color = Utils.HSV2RGB(currentHSV);
			// An own material is tinted as well; the shared default UI material is left alone.
			if (saturationValuePicker.GetComponent<Image>().material != saturationValuePicker.GetComponent<Image>().defaultMaterial)
				saturationValuePicker.GetComponent<Image>().material.color = Utils.HSV2RGB(currentHSV);
		}

		JalvirelDebug.LogVerbose("HSV now "+currentHSV);
		JalvirelDebug.LogVerbose("Fraction: "+fraction);
		// Every handled click, press or drag pushes the colour to the target at once.
		ApplyHSVToTarget();
	}

	/// <summary>
	/// Drags and presses reuse the click path, so the colour follows the pointer as it moves.
	/// </summary>
	public void OnDrag(PointerEventData eventData) {
		OnPointerClick(eventData);
	}

	public void OnPointerDown(PointerEventData eventData) {
		OnPointerClick(eventData);
	}
}
}
