/*
 * Applies one of several material alternates, chosen by clicking a swatch button, using the
 * swatch's position among its siblings as the alternate index. It marks the chosen swatch by
 * inverting its outline colour. The swap action is exposed through GetActions after the base
 * canvas actions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.UI;

namespace Jalvirel.Widgets {
public class JalvirelConfiguratorWidget : JalvirelCanvas {
	public JalvirelAction.SwapAlternates swapAlternatesAction;
	public Transform buttonsGrid;
	public GameObject buttonPrefab;

	public void Reset() {
		swapAlternatesAction = new JalvirelAction.SwapAlternates();
		swapAlternatesAction.swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Material;
	}

	Transform currentSwatch;
	public void SwapAlternates(Transform swatch) {
		// The sibling index is the alternate index, so swatch order under its parent must match
		// the alternates list order; for example, the third child selects entry 2.
		int index = swatch.GetSiblingIndex();
		JalvirelDebug.LogVerbose("Applying swatch "+index);

		swapAlternatesAction.alternatesSpecificEntry = index;
		swapAlternatesAction.PerformAction();

		//change the visual feedback
		// Reselecting the same swatch keeps its border highlighted.
		if (currentSwatch == swatch) { return; }
		// Inverting twice restores the original colour, so the previous swatch is flipped back
		// before the new one is flipped.
		if (currentSwatch != null) {
			SwapBorderColor(currentSwatch);
		}
		SwapBorderColor(swatch);

		currentSwatch = swatch;
	}
	private void SwapBorderColor(Transform swatch) {
		var images = swatch.GetComponentsInChildren<Image>(false);
		// Only active child images are searched, and the first whose name contains "outline",
		// ignoring case, is taken as the border; a swatch without one gets no highlight.
		var border = images.FirstOrDefault((i) => { return i.name.ToLower().Contains("outline"); });
		if (border != null) {
			var color = border.color;
			color = new Color(1 - color.r, 1 - color.g, 1 - color.b, color.a);
			border.color = color;
		}
	}

	public override bool canvasIsActive {
		get {
			return buttonsGrid.gameObject.activeInHierarchy;
		}
	}
	public override void Toggle(bool toOn) {
		if (toOn == canvasIsActive) { return; } //then there's nothing to do
		if (OnToggle != null) {
			OnToggle(toOn);
		}
	}
	public override IEnumerable<JalvirelAction> GetActions() {
		return base.GetActions().Concat(new List<JalvirelAction>() { new JalvirelAction(swapAlternatesAction) });
	}
}
}
