using Jalvirel.VR;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
    /**
     * @class JalvirelOculusControllerData
     * 
     * @ingroup Oculus
     * @brief Oculus specific data of a controller
     */
    public class JalvirelOculusControllerData : JalvirelVRControllerData
    {
        /// <summary>
        /// Not set by SetControllerRoot; stays null until SetOVRAvatarData is called.
        /// </summary>
        public OvrAvatarTouchController Controller; ///< Reference OvrAvatarTouchController of the OVR Avatar touch controller.
        public OvrAvatarHand HandVisualization; ///< Reference OvrAvatarHand of the OVR Avatar hand.

        public JalvirelOculusControllerData(EventSystem eventSystem, JalvirelVRControllerEventData.Hand hand)
            : base(eventSystem, hand)
        {
        }

        /// <summary>
        /// Assigns both references together; either may be passed as null.
        /// </summary>
        public void SetOVRAvatarData(OvrAvatarTouchController controller, OvrAvatarHand hand)
        {
            Controller = controller;
            HandVisualization = hand;
        }
    }
}
