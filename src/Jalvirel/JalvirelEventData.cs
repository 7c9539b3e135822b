/*
 * Extends Unity's PointerEventData with press position data, the last raycast results, and a list
 * of VR-specific event data entries that callers look up by type.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Jalvirel.VR;

namespace Jalvirel
{
	public class JalvirelEventData : PointerEventData
	{
		/// <summary>
		/// The position of the object pressed, relative to the position of the Pointer.
		/// </summary>
		public Vector3 previousPressRelativePosition;
		/// <summary>
		/// Null when the press raycast is invalid, so no press hit is kept apart from a hit at the
		/// origin.
		/// </summary>
		public Vector3? pressWorldPosition { get { return pointerPressRaycast.isValid ? (Vector3?)pointerPressRaycast.worldPosition : null; } }

		public List<RaycastResult> lastRaycastResults;
		public List<JalvirelCustomVREventData> customVREventData;

		public JalvirelEventData(EventSystem eventSystem) : base(eventSystem)
		{
			customVREventData = new List<JalvirelCustomVREventData>();
		}

		/// <summary>
		/// Returns the first entry that is a T or a subclass of it, or null when none matches.
		/// </summary>
		public T GetCustomVREventData<T>() where T : JalvirelCustomVREventData
		{
			return customVREventData.FirstOrDefault(data => data is T) as T;
		}
	}
}
