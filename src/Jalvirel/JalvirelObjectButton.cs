using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using VirtualButton = Jalvirel.VR.VirtualButton;

namespace Jalvirel
{
	/// <summary>
	/// This component can be attached to any in-scene object to allow it to function as a button.
	/// </summary>
	public class JalvirelObjectButton : JalvirelComponent, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IActionOriginator
	{
		/// <summary>
		/// A material for the GO to switch to when the player looks at it.
		/// </summary>
		public Material highlightMaterial;

		/// <summary>
		/// The original material on the GO, used for swapping back to after the player looks away.
		/// </summary>
		private Material[] originalMaterials;
		private Renderer[] highlightedRenderers;

		/// <summary>
		/// The actions that will be performed on the GO when the player clicks the trigger.
		/// </summary>
		public JalvirelActionCollection clickActions = new JalvirelActionCollection();
		/// <summary>
		/// The actions that will be performed on the GO when the player looks at the GO.
		/// </summary>
		public JalvirelActionCollection hoverEnterActions = new JalvirelActionCollection();
		/// <summary>
		/// The actions that will be performed when the player looks away.
		/// </summary>
		public JalvirelActionCollection hoverExitActions = new JalvirelActionCollection();

		public IEnumerable<JalvirelAction> GetActions()
		{
			return clickActions.Concat(hoverEnterActions).Concat(hoverExitActions);
		}

		/// <summary>
		/// When a player clicks the trigger while this component is set up.
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerClick(PointerEventData eventData)
		{
			// A click that ends a drag does not run the click actions.
			if (eventData.dragging)
				return;

			clickActions.PerformActions();
		}

		/// <summary>
		/// When a player looks at this component.
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerEnter(PointerEventData eventData)
		{
			hoverEnterActions.PerformActions();
			SwapMaterial(true);
		}

		/// <summary>
		/// When the player looks away this component.
		/// </summary>
		/// <param name="eventData"></param>
		public void OnPointerExit(PointerEventData eventData)
		{
			hoverExitActions.PerformActions();
			SwapMaterial(false);
		}

		private void SwapMaterial(bool toHighlight)
		{
			if (toHighlight && highlightMaterial == null)
			{
				JalvirelDebug.LogVerbose("Can't switch material on the Jalvirel Object Button - have you assigned a highlight material?", gameObject);
				return;
			}

			if (toHighlight)
			{
				// Renderers are fetched again on each hover, so children added since are
				// highlighted too.
				highlightedRenderers = GetComponentsInChildren<Renderer>();
				if (highlightedRenderers.Length == 0)
				{
					JalvirelDebug.LogWarning("Couldn't find any materials on the Jalvirel Object Button to change.  The Object Button won't have any highlighting.", gameObject);
					return;
				}

				originalMaterials = new Material[highlightedRenderers.Length];
				for (int i = 0; i < highlightedRenderers.Length; i++)
				{
					// Reading material gives each renderer its own instance; that instance is what
					// gets restored on exit.
					originalMaterials[i] = highlightedRenderers[i].material;
					highlightedRenderers[i].material = highlightMaterial;
				}
			}
			else
			{
				// Exit does nothing unless an earlier enter stored the renderers.
				if (highlightedRenderers != null)
				{
					for (int i = 0; i < highlightedRenderers.Length; i++)
					{
						highlightedRenderers[i].material = originalMaterials[i];
					}
				}
			}
		}
	}
}
