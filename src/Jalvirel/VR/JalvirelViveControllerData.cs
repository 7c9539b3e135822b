using Jalvirel.VR;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
    /**
     * @class JalvirelViveControllerData
     * 
     * @ingroup Vive
     * @brief Vive specific data of a controller
     */
    public class JalvirelViveControllerData : JalvirelVRControllerData
    {
        /// <summary>
        /// Filled from the controller root by SetControllerRoot; null if the root has no such
        /// component.
        /// </summary>
        public SteamVR_TrackedObject Controller; ///< Cached SteamVR_TrackedObject of the controller.
        public SteamVR_Controller.Device Device; ///< Cached SteamVR Device that holds various button information.
        /// <summary>
        /// Static, so one instance is shared by both hands.
        /// </summary>
        public static SteamVR_ControllerManager ControllerManager; ///< Cached SteamVR_ControllerManager  

        public JalvirelViveControllerData(EventSystem eventSystem, JalvirelVRControllerEventData.Hand hand) : base(eventSystem, hand)
        {
        }

        public override void SetControllerRoot(GameObject controller)
        {
            // Base call runs first so the cached transform and avatar hand are set before the
            // tracked object is read.
            base.SetControllerRoot(controller);

            Controller = controller.GetComponent<SteamVR_TrackedObject>();
        }
    }
}
