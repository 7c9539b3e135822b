using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
    /// <summary>
    /// Per-hand controller state shared by the headset-specific subclasses.
    /// </summary>
    public abstract class JalvirelVRControllerData
    {
        public Laser LaserPointer; ///< Reference to the projected laser for the controller.
        public RectTransform Cursor; ///< Current cursor for the active VR input module.
        /// <summary>
        /// Second cursor slot for the active VR input module.
        /// </summary>
        public RectTransform SecondaryCursor; ///< Current cursor for the active VR input module.
        public JalvirelVRControllerEventData.Hand Hand; ///< Which hand the controller is handling. 
        public JalvirelEventData EventData; ///< Cached Jalvirel event data.    
        public GameObject HoveredObject; ///< The current object focused by the cursor.

        protected Transform _cachedTransform; ///< Cached transform of the controller.
        protected GameObject _cachedGameObject; ///< Cached gameobject of the controller.
        protected Transform _cachedOVRAvatarHandTransform; ///< Cached gameobject of the OVR Avatar Hand.

        /// <summary>
        /// Each controller owns its own event data, so hands never share pointer state.
        /// </summary>
        public JalvirelVRControllerData(EventSystem eventSystem, JalvirelVRControllerEventData.Hand hand)
        {
            EventData = new JalvirelEventData(eventSystem);

            // The VR event data refers back to this controller, giving handlers access to its
            // transform and cursor.
            JalvirelVRControllerEventData data = new JalvirelVRControllerEventData(this);
            data.hand = hand;

            EventData.customVREventData.Add(data);
            Hand = hand;
        }

        /**
        * @brief Set's the VR specific gameobject root. This object will be used at runtime for various function calls.
        * 
        * @param controller Controller specific GameObject root.
        */
        public virtual void SetControllerRoot(GameObject controller)
        {
            // Both cached values require a non-null controller; its transform must have a parent
            // for the hand lookups.
            _cachedGameObject = controller;
            _cachedTransform = controller.transform;

            // Hands other than Left or Right leave the avatar hand transform unchanged.
            if (Hand == JalvirelVRControllerEventData.Hand.Left)
            {
                // The avatar hand is looked up as a sibling of the controller root; the result is
                // null if that child is absent.
                _cachedOVRAvatarHandTransform = _cachedTransform.parent.FindChild("hand_left");
            }

            if (Hand == JalvirelVRControllerEventData.Hand.Right)
            {
                _cachedOVRAvatarHandTransform = _cachedTransform.parent.FindChild("hand_right");
            }
        }

        /**
        * @brief Get the Transform of the controller.
        * @return Transform component of the controller root.
        */
        public Transform Transform { get { return _cachedTransform; } }

        /**
        * @brief Get the GameObject of the controller.
        * @return GameObject of the controller.
        */
        public GameObject GameObject { get { return _cachedGameObject; } }

        /**
        * @brief Get the Transform of the OVR Avatar.
        * @return Transform component of the OVR Avatar.
        */
        public Transform OVRAvatarHandTransform { get { return _cachedOVRAvatarHandTransform; } }
    }
}
