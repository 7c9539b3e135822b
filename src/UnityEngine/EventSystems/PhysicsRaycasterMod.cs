/*
 * Casts a physics ray from the event camera through the pointer's screen position. Every collider
 * it hits is appended to the caller's result list as a RaycastResult, nearest first. The layer
 * mask comes from finalEventMaskMod, which is only this raycaster's own event mask.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// This is an exact copy of PhysicsRaycaster class except for 2 modifications (which should be through the newly added finalEventMaskMod property)
    /// </summary>
    public class PhysicsRaycasterMod : PhysicsRaycaster
    {
        protected PhysicsRaycasterMod()
        {
        }

        //returns our final event mask (FIX)
        public int finalEventMaskMod
        {
            get { return (int)m_EventMask; }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // Without a camera there is no ray, so nothing is appended.
            if (eventCamera == null)
                return;

            var ray = eventCamera.ScreenPointToRay(eventData.position);
            // The ray covers the camera's clip depth; for example, near 0.3 and far 1000 give a
            // cast of 999.7 units.
            float dist = eventCamera.farClipPlane - eventCamera.nearClipPlane;

            //FIX to be eventMaskMod
            var hits = Physics.RaycastAll(ray, dist, finalEventMaskMod);

            if (hits.Length > 1)
                Array.Sort(hits, (r1, r2) => r1.distance.CompareTo(r2.distance));

            if (hits.Length != 0)
            {
                for (int b = 0, bmax = hits.Length; b < bmax; ++b)
                {
                    // The index continues from the list's current count, so results added after
                    // those of earlier raycasters keep unique, increasing indexes.
                    var result = new RaycastResult
                    {
                        gameObject = hits[b].collider.gameObject,
                        module = this,
                        distance = hits[b].distance,
                        worldPosition = hits[b].point,
                        worldNormal = hits[b].normal,
                        screenPosition = eventData.position,
                        index = resultAppendList.Count,
                        sortingLayer = 0,
                        sortingOrder = 0
                    };

                    resultAppendList.Add(result);
                }
            }
        }
    }
}
