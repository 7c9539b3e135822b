/*
 * Raycaster for Unity's event system that sweeps a sphere of Radius along the VR controller's
 * forward ray and reports every collider hit, nearest first; events without controller data give
 * no results.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
	public class Spherecaster : BaseRaycaster
	{
		public float Radius;
		public override Camera eventCamera { get { return JalvirelPlayerManager.MainCamera; } }

		public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
		{
			var jalvirelEventData = eventData as JalvirelEventData;
			JalvirelVRControllerEventData data; 
			if (jalvirelEventData == null || (data = jalvirelEventData.GetCustomVREventData<JalvirelVRControllerEventData>()) == null)
				return;
				
			Ray aimRay = new Ray(data.Controller.Transform.position, data.Controller.Transform.forward);
			// The sweep length is 100 × 0.001 = 0.1 world units.
			RaycastHit[] hits = Physics.SphereCastAll(aimRay, Radius, 100f * .001f);

			if (hits.Length == 0)
				return;

			if (hits.Length > 1)
				Array.Sort(hits, (r1, r2) => r1.distance.CompareTo(r2.distance));

			for (int i = 0; i < hits.Length; ++i)
			{
				// A zero distance means the sphere already overlapped the collider at the start,
				// where RaycastHit.point isn't set, so the caster's own position is used instead.
				Vector3 worldHit = hits[i].distance > 0 ? hits[i].point : transform.position;
				Vector3 localHit = transform.InverseTransformPoint(worldHit);

				// distance and screenPosition come from the caster's local space, not from the hit
				// distance.
				RaycastResult result = new RaycastResult
				{
					gameObject = hits[i].collider.gameObject,
					module = this,
					distance = localHit.z,
					worldPosition = worldHit,
					worldNormal = hits[i].normal,
					screenPosition = new Vector2(localHit.x, localHit.y),
					index = resultAppendList.Count,
					sortingLayer = 0,
					sortingOrder = 0
				};
				resultAppendList.Add(result);
			}
		}
	}
}
