using Jalvirel.VR;
using UnityEngine;

/*
 * This is an example controller for an animated cursor.  This script assumes you need to animate an
 * arrow indicating the direction while also having an the center of the arrow stay at the same location.
 * The distanceMultiplierToLockInDirection determines how many pixels you have to move from the origin before you lock
 * in the teleport location.  Modify this script as you see fit for other applications.
*/

namespace Jalvirel.VR
{
    /// <summary>
    /// Points a direction arrow from the cursor centre toward the gaze point and drives an animator
    /// float with how far the gaze has moved.
    /// </summary>
    public class JalvirelClickToTeleportCursor : JalvirelComponent
    {

        public Transform directionIndicatorTransform;
        public Animator directionIndicatorAnimator;
        public string directionIndicatorAnimatorParameter;

        private Vector3 teleportDirection;

        public float distanceMultiplierToLockInDirection = 1.0f;

        public Vector3 TeleportDirection
        {
            get { return teleportDirection; }
        }

        public float DirectionIndicatorAmount
        {
            get
            {
                return directionIndicatorAnimator.GetFloat(directionIndicatorAnimatorParameter);
            }
            set
            {
                // Setting a parameter on an uninitialized animator is skipped rather than
                // attempted; the getter has no such guard.
                if (directionIndicatorAnimator.isInitialized)
                {
                    directionIndicatorAnimator.SetFloat(directionIndicatorAnimatorParameter, value);
                }
            }
        }

        public void SetDirectionIndicatorAmountAndDirection(Vector3 gazeWorldPosition, Transform baseCursorTransform)
        {

            // Works in the cursor's local space, whose z axis is the surface normal, so clearing z
            // keeps only movement along the surface.
            Vector3 localPos = baseCursorTransform.InverseTransformPoint(gazeWorldPosition);
            //set the cursor's z to 0, since the direction depends only on horizontal movement.
            localPos.z = 0;
            gazeWorldPosition = baseCursorTransform.TransformPoint(localPos);

            teleportDirection = gazeWorldPosition - baseCursorTransform.position;

            // A zero offset gives no direction, so the arrow keeps its last orientation.
            if (localPos != Vector3.zero)
            {
                directionIndicatorTransform.LookAt(baseCursorTransform.position + baseCursorTransform.forward, teleportDirection);
            }

            if (directionIndicatorAnimator.isInitialized)
            {
                // Offset divided by the multiplier: a local distance of 0.5 with multiplier 2
                // gives 0.25. A multiplier of 0 makes this infinite or NaN.
                directionIndicatorAnimator.SetFloat(directionIndicatorAnimatorParameter, localPos.magnitude / distanceMultiplierToLockInDirection);
            }
        }
    }
}
