using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.VR;

namespace Jalvirel {
	/// <summary>
	/// An Jalvirel behaviour which tracks the active player.  
	/// </summary>
	/// <seealso cref="Jalvirel.JalvirelComponent" />
	/// <seealso cref="Jalvirel.ICoreSystem" />
	public class JalvirelPlayerManager : JalvirelComponent, ICoreSystem {
		/// <summary>
		/// Lazily filled from the core systems on first access, and overwritten by Awake, so the
		/// last manager to wake wins.
		/// </summary>
		private static JalvirelPlayerManager instance;
// Frame count of the last time the code checked the center eye mainCamera.
		// This can (only!) be reset by changing the mainCamera and immediately also changing the frame count.
		static int cameraLastUpdatedFrameNumber = -1;

		static Camera mainCamera;
		GenericDelegate<Camera> OnMainCameraChanged;

		static GameObject _player;

		GenericDelegate OnResetCamera;
		public Vector2 characterSize = new Vector2(0.5f, 2f);

		public static JalvirelPlayerManager Instance {
			get {
				// The Equals(null) check also catches a destroyed Unity object whose managed
				// reference is still non-null.
				if (instance == null || instance.Equals(null)) {
					instance = JalvirelCoreSystems.Instance.PlayerManager;
				}

				return instance;
			}
			set { instance = value; }
		}

		public static bool IsInstantiated {
			get { return instance != null && !instance.Equals(null); }
		}

		/// <summary>
		/// Checks if the instance exists, and updates it if it does not
		/// </summary>
		public static bool CheckForInstance() {
			if (instance != null && !instance.Equals(null)) {
				return true;
			}
			instance = FindObjectOfType<JalvirelPlayerManager>();
			return instance != null;
		}

		void Awake() {
			instance = this;
		}

		/// <summary>
		/// The radius of the player character, defined in meters
		/// </summary>
		public static float CharacterRadius {
			get { return Instance.characterSize.x; }
		}

		/// <summary>
		/// The height of the player character, defined in meters
		/// </summary>
		public static float CharacterHeight {
			get { return Instance.characterSize.y; }
		}

		/// <summary>
		/// This will get the camera which should be the main game camera.
		/// If this camera is not wanted, then using the System.Array.Find function with your own predicate 
		/// applied to the array returned by the 'Camera.allCameras' property should produce the wanted camera.
		/// 
		/// In most cases this is the same as calling Camera.main.
		/// </summary>
		public static Camera MainCamera {
			get {
				UpdateMainCamera();
				return mainCamera;
			}
		}

		static void UpdateMainCamera() {
			// Caches the lookup for one frame, but a destroyed or missing camera forces a fresh
			// search even within the same frame.
			if (cameraLastUpdatedFrameNumber == Time.frameCount && mainCamera != null) {
				return;
			}
			cameraLastUpdatedFrameNumber = Time.frameCount;
			Camera newCam = Camera.main;
			if (newCam == null) {
				var allCameras = Camera.allCameras;
				if (allCameras.Length > 1) {
					// With several cameras and none tagged MainCamera, a camera whose name
					// contains "CenterEye" or "eye" wins, then one tagged "Player", then the first
					// in the array.
					newCam = allCameras.FirstOrDefault(cam => cam.name.Contains("CenterEye") || cam.name.Contains("eye"));
					if(newCam == null) {
						newCam = allCameras.FirstOrDefault(cam => cam.tag == "Player");
					}
					if (newCam == null) {
						newCam = allCameras[0];
					}
				} else if (allCameras.Length == 1) {
					newCam = allCameras[0];
				}
			}
			// Outside play mode the player and raycaster are refreshed on every lookup even if the
			// camera is unchanged, while the change event only fires in play mode.
			if (newCam != mainCamera || !Application.isPlaying) {
				mainCamera = newCam;
				//Get player transform by finding the nearest ancestor game object of the camera with the player tag
				if (mainCamera != null) {
					GameObject currentPlayerParent = mainCamera.gameObject;
					GameObject playerRoot = currentPlayerParent;
					// Walks all the way to the root, so the player is the topmost ancestor with a
					// player tag, or the camera object itself if none has one.
					while (currentPlayerParent.transform.parent != null) {
						currentPlayerParent = currentPlayerParent.transform.parent.gameObject;
						if (Utils.IsPlayerTag(currentPlayerParent.tag)) {
							playerRoot = currentPlayerParent;
						}
					}
					_player = playerRoot;
				} else {
					_player = null;
				}

				if (mainCamera != null) {
					CheckForRaycaster();
				}

				// Instance is read first so that the static instance field is filled before it is
				// used to raise the event.
				if (Application.isPlaying && Instance.OnMainCameraChanged != null) {
					instance.OnMainCameraChanged(mainCamera);
				}
			}
		}

		public static Transform MainCameraTrans {
			get { return MainCamera.transform; }
		}

		public void RegisterForChangedCameraEvent(GenericDelegate<Camera> callback) {
			// Removing before adding keeps a callback from being registered twice.
			OnMainCameraChanged -= callback;
			OnMainCameraChanged += callback;
		}

		public void UnregisterForChangedCameraEvent(GenericDelegate<Camera> callback) {
			OnMainCameraChanged -= callback;
		}

		public static GameObject Player {
			get {
				UpdateMainCamera();
				return _player;
			}
		}

		void ResetCameraForwardAxis() {
			InputTracking.Recenter();
			if(OnResetCamera != null) {
				OnResetCamera();
			}
		}

		/// <summary>
		/// Check for a PhysicsRaycaster component on the main camera, if the camera exists.  This is on by default whenever
		/// you call the MainCamera property, and the object tries to add a PhysicsRaycaster if it can't find one.  This is the
		/// core component of UI interaction, so if it's missing then no UI (through Unity at least) in any Jalvirel scene
		/// will be interactable.  The object will log to the screen if it adds the component.
		/// </summary>
		public static void CheckForRaycaster() {
			// MainCamera can call back into this method when the camera changes; the GetComponent
			// check stops a second raycaster from being added.
			Camera cam = MainCamera;
			if (cam != null) {
				
				if (cam.GetComponent<PhysicsRaycaster>() == null) {
#pragma warning disable 0618
					JalvirelDebug.Log("Setting up the event system for the Jalvirel components in this scene on the '" + cam.name + "' camera");

					// The event mask is set to all layers except the top bit, since int.MaxValue
					// leaves bit 31 clear.
					PhysicsRaycaster raycaster = cam.gameObject.AddComponent<PhysicsRaycaster>();
					//Set the event mask to include everything being rendered on screen
					raycaster.eventMask = int.MaxValue;
				}
			}
		}

		public void RegisterForResetCameraEvent(GenericDelegate callback) {
			OnResetCamera -= callback;
			OnResetCamera += callback;
		}

		public void UnregisterForResetCameraEvent(GenericDelegate callback) {
			OnResetCamera -= callback;
		}

		void Update() {
			try {
				// GetButtonDown throws ArgumentException when no "ResetCamera" axis is defined in
				// the input settings, so the reset is skipped and the camera is still updated.
				if (Input.GetButtonDown("ResetCamera")) {
					ResetCameraForwardAxis();
				}
			} catch (ArgumentException) { }
			UpdateMainCamera();
		}
	}
}
