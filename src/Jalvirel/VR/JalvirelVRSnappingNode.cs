/*
 * Marks a point that can snap to other nodes of the same type. Only while Activated, it casts
 * short rays every frame in directions spread over a sphere. On the first hit of another node, it
 * raises OnSnap with its own position and the offset to that node. It then colours its renderer by
 * state: snapped, active or inactive.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Jalvirel.VR
{
    public class JalvirelVRSnappingNode : MonoBehaviour
    {
        public Renderer NodeRenderer;
        public Color ActiveColor;
        public Color InActiveColor;
        public Color SnappingColor;

        public bool Activated = false;

        private bool isSnapped = false;

        private Transform localTransform;

        /// <summary>
        /// Sixteen rays, each at most 0.1 world units long, so only nodes very close by are
        /// detected.
        /// </summary>
        private const int DIRECTIONS_COUNT = 16;
        private const float MAX_DISTANCE = 0.1f;

        /// <summary>
        /// Starts as an empty delegate, so Update can raise the event without a null check.
        /// </summary>
        public event SnapHandler OnSnap = delegate { };

        // Use this for initialization
        void Start()
        {
            localTransform = transform;
        }

        // Update is called once per frame
        void Update()
        {
            if(Activated)
            {
                // Cleared each active frame and set again only if this frame's rays find a node.
                isSnapped = false;

                foreach (Vector3 dir in GetSphereDirections(DIRECTIONS_COUNT))
                {
                    Debug.DrawRay(transform.position, dir, Color.blue);

                    RaycastHit hit;
                    if (Physics.Raycast(transform.position, dir, out hit, MAX_DISTANCE))
                    {
                        // Is it another snapping node?
                        var snapNode = hit.transform.GetComponent<JalvirelVRSnappingNode>();

                        if (snapNode != null)
                        {
                            isSnapped = true;
                            // The second argument points from this node to the one it hit; the
                            // loop stops so OnSnap fires at most once per frame.
                            OnSnap(transform.position, snapNode.transform.position - transform.position);

                            break;
                        }
                    }
                }
            }


            // Update Node color based on snapped state
            if (isSnapped)
            {
                NodeRenderer.material.color = SnappingColor;
            }
            else if(Activated)
            {
                NodeRenderer.material.color = ActiveColor;
            }
            else
            {
                NodeRenderer.material.color = InActiveColor;
            }
        }

        public void Activate(bool activate)
        {
            Debug.Log("JalvirelVRSnappingNode: Activate(): " + activate.ToString());

            Activated = activate;
        }


        private Vector3[] GetSphereDirections(int numDirections)
        {
            var directions = new Vector3[numDirections];

            // This value is the golden angle, π(3−√5), about 2.4 radians. Turning by it at each
            // step spreads the points around the vertical axis.
            var goldenRatio = Math.PI * (3 - Math.Sqrt(5));
            var offset = 2.0f / numDirections;

            foreach (var i in Enumerable.Range(0, numDirections))
            {
                // With 16 directions the step is 0.125, so y runs evenly from -0.9375 to 0.9375.
                // With r = √(1−y²), each vector has unit length; for i = 0, y = -0.9375, r ≈ 0.348
                // and phi = 0, giving (0.348, -0.9375, 0).
                var y = i * offset - 1 + (offset / 2);
                var r = Math.Sqrt(1 - (y * y));

                var phi = i * goldenRatio;
                var x = (float)(Math.Cos(phi) * r);
                var z = (float)(Math.Sin(phi) * r);

                directions[i] = new Vector3(x, y, z);
            }

            return directions;
        }
    }
}
