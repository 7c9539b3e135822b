/*
 * Declares the contract between scene code and a host controller: enums for voice modes, stick
 * axes and buttons, delegate types for callbacks and input queries, a component holding a scene
 * and chatroom name, and interfaces for avatars and the controller. Scene code hands its callbacks
 * to the controller through the controller's Set...Delegate methods, each typed by one of the
 * delegates here. An MSSceneConfiguration component can be passed to JumpToSceneOnLogin.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace MS_Interfaces {
    public class MSInterfaceTypes {

        /// <summary>
        /// Explicit numbers fix each mode's integer value, so reordering members does not change
        /// what a stored or cast value means.
        /// </summary>
        public enum VoiceMode {
            AlwaysOn = 0,
            PushToTalk = 1,
            PushToMute = 2,
            PushToToggle = 3,
        }

        /// <summary>
        /// Because aliases share values with the new names, ToString on such a value may give
        /// either name, and a switch cannot list an alias and its target as separate cases.
        /// </summary>
        public enum Axes {
            LeftStickX = 0,
            LeftStickY = 1,
            RightStickX = 2,
            RightStickY = 3,
            // Older names, still used by MSBootstrap; same numbers as the axes above.
            LEFT_STICK_X = LeftStickX,
            LEFT_STICK_Y = LeftStickY,
            RIGHT_STICK_X = RightStickX,
            RIGHT_STICK_Y = RightStickY,
        }

        /// <summary>
        /// Seven of the nine buttons have an older alias; Teleport and TeleportTypeToggle have
        /// none.
        /// </summary>
        public enum Buttons {
            LaserToggle = 0,
            RecenterView = 1,
            PTT = 2,
            IncAvatarColor = 3,
            DecAvatarColor = 4,
            Teleport = 5,
            TeleportTypeToggle = 6,
            Auxiliary = 7,
            LaserToggleRight = 8,
            // Older names, still used by MSBootstrap's gamepad mapping; same numbers as the buttons above.
            LEFT_SHOULDER = LaserToggle,
            START = RecenterView,
            RIGHT_SHOULDER = PTT,
            A = IncAvatarColor,
            X = DecAvatarColor,
            Y = Auxiliary,
            B = LaserToggleRight,
        }

        public delegate void VoidDelegate();
        public delegate void StringDelegate(string s);
        public delegate void StringArrayDelegate(string[] s);
        /// <summary>
        /// These two delegates take the Axes and Buttons enums above, and the controller's
        /// GetInputButton takes the same Buttons type.
        /// </summary>
        public delegate float InputAxisDelegate(Axes axis);
        public delegate bool InputButtonDelegate(Buttons button);
    }

    public class MSSceneConfiguration : MonoBehaviour
    {
        /// <summary>
        /// Public fields on a MonoBehaviour are serialized by Unity, so both names can be set on
        /// the component in the scene.
        /// </summary>
        public string sceneName;
        public string chatroomName;
    }

    public interface MSAvatarInterface {

        int UserId { get;}
        string UserName { get;}

        int ModelIndex {get;set;}
        int ColorIndex {get;set;}
        int FinishIndex {get;set;}
        bool Muted{get;set;}
        void Kick(MSAvatarInterface requestor);
        bool IsLocal { get; }
        bool IsAdmin { get; }
    }

    public interface MSControllerInterface {

        AssetBundle AssetsBundle { get; set; }
        bool IsOnline { get; }
        bool RoomScale { get; set;}
        bool UseVRControllers { get; set;}
        bool IsAuthenticated { get; }
        void SetRemoteSceneChangedCallback(MSInterfaceTypes.StringDelegate del);
        void SendRemoteSceneChange(string id, string serialized);
        void SetCustomerId(string customerId);
        void SetVoiceMode(MSInterfaceTypes.VoiceMode vm);
        void SetRecenterDelegate(MSInterfaceTypes.VoidDelegate del);
        void SetInputAxisDelegate (MSInterfaceTypes.InputAxisDelegate del);
        void SetInputButtonDelegate (MSInterfaceTypes.InputButtonDelegate del);
        bool GetInputButton(MSInterfaceTypes.Buttons button);
        void Set2DModeDelegate(MSInterfaceTypes.VoidDelegate del);
        void ToggleRoomButtonEvent();
        bool GetRoomStatus();
        bool UserIsAdmin();
        bool UserIsGuest();
        void JumpToSceneOnLogin(MSSceneConfiguration conf);
        void SteamVRDashboardActive(bool act);
        void SetOVRRemoteAvatarPrefab(GameObject prefab);
        void SetMyOculusUserId(ulong id);
        void ForceOVRAvatar(bool f);
        void SetVRCameraPrefab(GameObject p);
        void SetHandControllerTransform(Transform t);
        void SetHandControllerTransformRight(Transform t);
        /// <summary>
        /// The reply comes back as a string array through the response delegate rather than as a
        /// return value.
        /// </summary>
        void RelayMessage(string message, string[] args, MSInterfaceTypes.StringArrayDelegate response);
        void SetSceneController(MSSceneControllerStub sceneController);

        /// <summary>
        /// Bundle details come back as a string through the callback instead of a return value, so
        /// an implementation may deliver them later.
        /// </summary>
        void RequestAssetBundleDetails(Action<string> bundleDetailsCallback);
    }

    public interface TourRemoteInterface {
        void SendAction();
    }
}
