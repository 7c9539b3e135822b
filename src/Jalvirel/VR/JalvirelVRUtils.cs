using UnityEngine;

namespace Jalvirel.VR
{
    /// <summary>
    /// This class is a placeholder for most if not all of the code that interacts directly with the VR plugin
    /// </summary>
    public static class JalvirelVRUtils
    {
        #region VR
        /// <summary>
        /// This method allows you to attach an object to a VR Controller. The object can be anything, not necessarily an Jalvirel Item or UI component
        /// Null arguments are taken to mean that they aren't relevant at this moment.
        /// It's a bit dirty having all the arguments be nullable, but it's probably how we will have to go until VR gets more mature
        /// </summary>
        public static void AttachToVRController(Transform attachee, VRControllerHand hand, Vector3? localPos = null, Quaternion? localRot = null, Vector3? localScale = null)
        {
            // A null attachee or no controller input module leaves everything untouched; the log
            // message covers both cases.
            if (attachee == null || JalvirelVRControllerInputModule.Instance == null)
            {
                Debug.Log("Cannot attach! The supplied transform is null.");
                return;
            }
            // Hands other than Left and Right keep the current parent, but the local values below
            // are still applied.
            switch(hand)
            {
                case VRControllerHand.Left:
                    attachee.SetParent(JalvirelVRControllerInputModule.Instance.LeftHandController.Transform);
                    break;
                case VRControllerHand.Right:
                    attachee.SetParent(JalvirelVRControllerInputModule.Instance.RightHandController.Transform);
                    break;
            }

            // Each null argument leaves that local value as it was, so only the supplied parts are
            // overwritten after reparenting.
            if (localPos != null)
            {
                attachee.transform.localPosition = (Vector3)localPos;
            }
            if (localRot != null)
            {
                attachee.transform.localRotation = (Quaternion)localRot;
            }
            if (localScale != null)
            {
                attachee.transform.localScale = (Vector3)localScale;
            }
        }

        #endregion
    }
}
