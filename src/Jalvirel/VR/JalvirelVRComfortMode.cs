using Jalvirel;
using System;
using UnityEngine;

namespace Jalvirel.VR {
	/// <summary>
	/// Script which provides a comfort mode for moving through a world: short teleport steps and
	/// stepwise turning.
	/// </summary>
	public class JalvirelVRComfortMode : JalvirelModule {
		/// <summary>
		/// Layer the floor the player can stand on is located on.  Teleport locations allowed to be set on
		/// this layer only (as set by the LayerMask)
		/// </summary>
		public int FloorLayer;

		/// <summary>
		/// Whether the player can turn horizontally left or right using comfort mode
		/// </summary>
		public bool TurningComfortModeOn = true;

		/// <summary>
		/// Whether the player can move forward and backward using comfort mode
		/// </summary>
		public bool MovementComfortModeOn = true;

		/// <summary>
		/// Whether the player can move left and right using comfort mode
		/// </summary>
		public bool StrafingComfortModeOn = false;

		/// <summary>
		/// How far forward and backward teleport jumps should be
		/// </summary>
		public float movementStep = 0.2f;

		/// <summary>
		/// How many degrees to turn in a comfort mode left and right turn
		/// </summary>
		public float turningStep = 15f;

		/// <summary>
		/// Side to side teleport movement distance.
		/// </summary>
		public float strafingStep = 0.2f;

		/// <summary>
		/// Input axis used for moving forward and backward.
		/// </summary>
		public string movementAxis = "Vertical";

		/// <summary>
		/// Input axis used for turning left and right.
		/// </summary>
		public string turningAxis = "Horizontal";

		/// <summary>
		/// Axis used for detecting if the player is moving left or right.
		/// </summary>
		public string strafingAxis = "Horizontal";

		/// <summary>
		/// Created in Setup with a 0.1 second fade before each jump.
		/// </summary>
		public JalvirelAction.JumpToTarget jumpAction;

		public override void Setup() {
			jumpAction = new JalvirelAction.JumpToTarget();
			jumpAction.fadeTimeBeforeJump = 0.1f;
			base.Setup();
		}

		/// <summary>
		/// Performs a short teleport operation in the given direction from the player.
		/// </summary>
		/// <param name="direction"></param>
		/// <param name="distance"></param>
		public void ShortTeleport(Vector3 direction, float distance) {
			// use the main camera so the direction is relative to where the player looks
			Transform comfortTrans = JalvirelPlayerManager.MainCameraTrans;

			// transform the direction appropriately
			Vector3 teleportDirection = comfortTrans.rotation * direction;
			teleportDirection.y = 0;
			teleportDirection.Normalize();

			Ray ray = new Ray(comfortTrans.position, teleportDirection);
			// The step is refused when a collider lies within the step distance.
			if( Physics.SphereCast(ray, JalvirelPlayerManager.CharacterRadius, distance) ) {
				JalvirelDebug.LogVerbose("Can't teleport forward - not enough space");
				return;
			}

			// test for the teleport target being valid.
			RaycastHit floorPosition;
			// The target point is taken at camera height and projected down to the floor by the
			// validity test.
			if( JalvirelClickToTeleportGaze.TestForValidTeleportTarget(comfortTrans.position + teleportDirection * distance, FloorLayer, out floorPosition) ) {
				jumpAction.jumpTargetPosition = floorPosition.point;
				jumpAction.PerformAction();
			}
		}

		/// <summary>
		/// Overridden as empty so the base Start does not run.
		/// </summary>
		public override void Start() { }

		public override void OnEnable() {
		}

		/// <summary>
		/// Turns off whichever player controller is found first, trying the OVR type before the
		/// simple FPC type.
		/// </summary>
		private void deactivateController() {
			// disable movement / rotation from OVR
			GameObject player = JalvirelPlayerManager.Player;

			Behaviour playerController = null;
			if( JalvirelCompilerUtils.OVRPlayerControllerType != null ) {
				playerController = player.GetComponentInChildren(JalvirelCompilerUtils.OVRPlayerControllerType) as Behaviour;
			}

			if( playerController == null && JalvirelCompilerUtils.JalvirelSimpleFPCType != null ) {
				playerController = player.GetComponentInChildren(JalvirelCompilerUtils.JalvirelSimpleFPCType) as Behaviour;
			}

			if( playerController != null ) {
				playerController.enabled = false;
			} else {
				Debug.LogWarning("Comfort Mode couldn't find a character controller to turn off.  Your character may not handle comfort mode correctly.");
			}
		}

		void LateUpdate() {
			// teleport forward
			if( MovementComfortModeOn && Input.GetButtonDown(movementAxis) ) {
				// Mathf.Sign returns 1 for 0, so a button press with a zero axis steps forward.
				ShortTeleport(Vector3.forward * Mathf.Sign(Input.GetAxis(movementAxis)), movementStep);
			}

			// teleport to the side
			if( StrafingComfortModeOn && Input.GetButtonDown(strafingAxis) ) {
				// The default strafing and turning axes are both "Horizontal", so enabling
				// strafing makes one press both strafe and turn.
				ShortTeleport(Vector3.right * Mathf.Sign(Input.GetAxis(strafingAxis)), strafingStep);
			}

			// rather than teleporting, turn the current orientation of the player
			if( TurningComfortModeOn && Input.GetButtonDown(turningAxis) ) {
				// Rotates the player root about world Y by ±turningStep degrees, 15 by default.
				JalvirelPlayerManager.Player.transform.rotation *= Quaternion.Euler(0, turningStep * Mathf.Sign(Input.GetAxis(turningAxis)), 0);
			}
		}
	}
}
