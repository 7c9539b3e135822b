using System.Reflection;
using UnityEngine;
using UnityEngine.VR;

namespace Jalvirel.VR
{
    /// <summary>
    /// This is a bridge between the VR module and the main Jalvirel module.
    /// Separation is necessary so that if the VR module is missing, there won't be any compilation errors for Jalvirel
    /// </summary>
    public static class Bridge
    {
        public static bool IsVREnabled
        {
            get
            {
                // Checked first so VRSettings is only consulted when the module reports itself
                // loaded.
                if (!VRModuleLoaded)
                {
                    return false;
                }
                return VRSettings.enabled;
            }
            set
            {
                JalvirelDebug.LogError("Can't set the VR state at runtime - this is baked into the compiled program.");
            }
        }

        public static bool VRModuleLoaded
        {
            get
            {
                var exists = false;
                // The out parameter is always set to true here, so any build that compiles this
                // file reports the VR module as loaded.
                vrModuleLoaded(out exists);
                return exists;
            }
        }

        /// <summary>
        ///  Unity only knows how to subtract the tracking space's rotation of a rigidbody on a camera only when the camera is the main VR camera. We're working around that now and getting this
        ///  data using bridge static method calls
        /// </summary>
        public static Quaternion GetTrackingSpaceRotation(GameObject playerRoot)
        {
            var trackingSpaceRotation = Quaternion.identity;
            getTrackingSpaceRotation(playerRoot, out trackingSpaceRotation);
            return trackingSpaceRotation;
        }

        static void vrModuleLoaded(out bool exists)
        {
            exists = true;
        }

        static void getTrackingSpaceRotation(GameObject playerRoot, out Quaternion trackingSpaceRotation)
        {
            // The rig type is looked up at runtime, so a missing type or a rig absent under
            // playerRoot yields identity rather than an error.
            var oVRCameraRig = JalvirelCompilerUtils.OVRCameraRigType != null ? playerRoot.GetComponentInChildren(JalvirelCompilerUtils.OVRCameraRigType) : null;

            if (oVRCameraRig != null)
            {
                // Read by reflection because the rig type is not known at compile time; a rig
                // without a public trackingSpace property would make property null here.
                var property = oVRCameraRig.GetType().GetProperty("trackingSpace", BindingFlags.Instance | BindingFlags.Public);
                var trackingSpaceTransform = property.GetValue(oVRCameraRig, null) as Transform;
                if (trackingSpaceTransform != null)
                {
                    trackingSpaceRotation = trackingSpaceTransform.localRotation;
                }
                else
                {
                    trackingSpaceRotation = Quaternion.identity;
                }
            }
            else
            {
                trackingSpaceRotation = Quaternion.identity;
            }
        }
    }
}
