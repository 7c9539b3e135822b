using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// A snapshot of a transform's world pose, taken when it is made from a Transform. Changing it
    /// does not move the transform, so drag handlers can adjust a target pose and compare it with
    /// the pose they started from.
    /// </summary>
    public class TransformValues
    {
        public Vector3 worldPosition;
        public Quaternion worldRotation;
        public Vector3 lossyScale;
        /// <summary>
        /// The parent of the transform the values were taken from; local values are relative to it.
        /// </summary>
        public Transform parent;

        /// <summary>
        /// Sets the world position from a position local to the parent (the world position itself
        /// when there is no parent).
        /// </summary>
        public void SetLocalPosition(Vector3 localPosition)
        {
            worldPosition = parent != null ? parent.TransformPoint(localPosition) : localPosition;
        }

        /// <summary>
        /// Sets the world rotation from a rotation local to the parent (the world rotation itself
        /// when there is no parent).
        /// </summary>
        public void SetLocalRotation(Quaternion localRotation)
        {
            worldRotation = parent != null ? parent.rotation * localRotation : localRotation;
        }

        public static implicit operator TransformValues(Transform transform)
        {
            if (transform == null)
            {
                return null;
            }

            return new TransformValues
            {
                worldPosition = transform.position,
                worldRotation = transform.rotation,
                lossyScale = transform.lossyScale,
                parent = transform.parent
            };
        }
    }
}
