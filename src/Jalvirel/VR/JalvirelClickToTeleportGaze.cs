using Jalvirel;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR {
	/// <summary>
	/// Script which, when added to a scene, allows players click to teleport to a given location and orientation.
	/// </summary>
	public class JalvirelClickToTeleportGaze : JalvirelModule {

		/// <summary>
		/// Set in Awake, so the most recently awakened instance wins when several exist in a scene.
		/// </summary>
		public static JalvirelClickToTeleportGaze Instance;

		/// <summary>
		/// Prefab that contains the object that will be used as the click-to-teleport cursor 
		/// </summary>
		public GameObject CursorPrefab;

		/// <summary>
		/// The actual object shown as the cursor.  
		/// 
		/// When first accessed, one will be created from the CursorPrefab if not already assigned.
		/// </summary>
		[SerializeField]
		protected Transform cursor;

		/// <summary>
		/// The teleportation target indicator.  Retrieved from the cursor, when the first time the assessor is
		/// used.
		/// </summary>
		[SerializeField]
		private JalvirelClickToTeleportCursor _cursorController;

		/// <summary>
		/// Layer the floor the player can stand on is located on.  Teleport locations allowed to be set on
		/// this layer only (as set by the LayerMask)
		/// </summary>
		public int FloorLayer;

		/// <summary>
		/// Wall hits are accepted as targets only when this is set; the player still lands on the
		/// floor in front of the wall.
		/// </summary>
		public bool canSelectWalls; // do we want to let you select a wall and move to the floor in front of that wall?
		public int WallsLayer;
		/// <summary>
		/// When set, the cursor for a wall target is drawn at the floor point below it instead of
		/// on the wall.
		/// </summary>
		public bool showWallsCursorOnFloor;
		public bool canSelectDirectionToFace = true; // can we select the direction to face using a radial?

		/// <summary>
		/// The cursor, created lazily when first accessed.
		/// </summary>
		public Transform Cursor {
			get {
				if( cursor == null ) {
					// SetupCursor can leave cursor null if CursorPrefab is missing, so callers
					// must still check for null.
					SetupCursor();
				}
				return cursor;
			}

			set {
				cursor = value;
			}
		}

		/// <summary>
		/// The components that cause the cursor to show a selected teleportation target.
		/// </summary>
		public JalvirelClickToTeleportCursor cursorController {
			get {
				if( _cursorController == null ) {
					// Fetched once and cached; if the cursor has no such component this stays null
					// and is looked up again on each access.
					_cursorController = Cursor.GetComponent<JalvirelClickToTeleportCursor>();
				}
				return _cursorController;
			}
		}

		/// <summary>
		/// True while the gazed object is on the floor layer, or on the walls layer when
		/// canSelectWalls is set.
		/// </summary>
		public bool currentTargetIsValidSurface { get; protected set; }

		/// <summary>
		/// Set each frame in LateUpdate; OnClick teleports only when this is true, so a wall with
		/// no clear floor in front is refused.
		/// </summary>
		public bool currentTargetIsValidLocation { get; protected set; }

		/// <summary>
		/// The object type the player currently looks at.  Useful for enabling / disabling navigation on certain
		/// types of surfaces / objects.
		/// </summary>
		public int playerLookingAtLayer { get; protected set; }

		/// <summary>
		/// Creates the cursor from the CursorPrefab if it has not been assigned yet.
		/// </summary>
		public void SetupCursor() {
			// cursor has been loaded / assigned
			if( cursor != null ) {
				return;
			}
			// Instantiate throws when CursorPrefab is null; the exception is logged and cursor
			// stays null, which OnEnable treats as fatal.
			try {
				GameObject newCursor = Instantiate<GameObject>(CursorPrefab);
				// Parented to this object so the cursor is destroyed along with it.
				newCursor.transform.SetParent(transform);
				// Starts hidden until a valid surface is hovered.
				newCursor.SetActive(false);
				cursor = newCursor.GetComponent<Transform>();
			}
			catch( Exception e ) {
				JalvirelDebug.LogException(e, "Couldn't create the Click-to-Teleport cursor", gameObject);
			}
		}

		void Awake() {
			Instance = this;
		}

		/// <summary>
		/// Hook into input events on which to set the target.
		/// </summary>
		public override void OnEnable() {
			// Reading Cursor creates it lazily, so this fails only when the prefab cannot be
			// instantiated.
			if( Cursor == null ) {
				JalvirelDebug.LogError("Cursor is not set for ClickToTeleport.  ClickToTeleport will not work.", gameObject);
				this.enabled = false;
				return;
			}

			// if Cursor previously assigned, will be subclass of Transform, which will require disabling the cursor GameObject.
			Cursor.gameObject.SetActive(false);

			// subscribe to input events on the input manager.

			JalvirelInputManager.Instance.RegisterForInputEvent<IPointerEnterHandler>(OnHoveredObjectChange);
			JalvirelInputManager.Instance.RegisterForInputEvent<IPointerClickHandler>(OnClick);
			JalvirelInputManager.Instance.RegisterForInputEvent<IDragHandler>(OnDrag);
			JalvirelInputManager.Instance.RegisterForInputEvent<IEndDragHandler>(OnEndDrag);
		}

		public override void OnDestroy() {
			// Unsubscribes from input events and hides the cursor before destroying it.
			OnDisable();

			// destroy cursor if was created at runtime.
			if( cursor != null ) {
				// Destroy is not allowed outside play mode, so the editor path uses
				// DestroyImmediate.
				if( Application.isPlaying ) {
					Destroy(cursor.gameObject);
				} else {
					DestroyImmediate(cursor.gameObject);
				}
			}
		}

		public override void OnDisable() {
			// Checked so shutdown does not create a new input manager just to unsubscribe.
			if( JalvirelInputManager.IsInstantiated ) {
				JalvirelInputManager.Instance.UnregisterForInputEvent<IPointerEnterHandler>(OnHoveredObjectChange);
				JalvirelInputManager.Instance.UnregisterForInputEvent<IPointerClickHandler>(OnClick);
				JalvirelInputManager.Instance.UnregisterForInputEvent<IDragHandler>(OnDrag);
				JalvirelInputManager.Instance.UnregisterForInputEvent<IEndDragHandler>(OnEndDrag);
			}

			if( cursor != null ) {
				cursor.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Event callback for when the hovered object changes.  Handles properly showing the cursor.
		/// </summary>
		/// <param name="eventData"></param>
		private void OnHoveredObjectChange(PointerEventData eventData) {
			// if the player is dragging on a gaze input area, likely the
			// turning stick -- don't want to show a cursor then!
			if( eventData.dragging ) {
				return;
			}

			// get the hit object
			GameObject go = eventData.pointerCurrentRaycast.gameObject;
			JalvirelDebug.LogVerbose("Hovered on " + go + ", " + (go == null ? "null" : go.layer.ToString()));
			currentTargetIsValidSurface = go != null && isValidLayer(go.layer);
			// -1 stands for "nothing hovered" and matches no layer.
			playerLookingAtLayer = go != null ? go.layer : -1;

			// hide cursor again if not valid target or was null.  Valid location targeting for walls will
			// get handled in LateUpdate(), but only when the player is looking at a wall.
			Cursor.gameObject.SetActive(currentTargetIsValidSurface);
		}

		/// <summary>
		/// Callback which for when dragging happens.  Shows an indicator of the direction the player can turn and jump to.
		/// </summary>
		/// <param name="eventData"></param>
		private void OnDrag(PointerEventData eventData) {
			// if not deciding where to teleport to, ignore this method
			if( !canSelectDirectionToFace || !eventData.pointerCurrentRaycast.isValid || eventData.pointerPress.layer == this.WallsLayer ) {
				// Wall presses set their facing from the wall normal, so the direction indicator
				// is ignored there.
				return;
			}

			// Doesn't matter if it's not a valid operation--the indicator is purely indicative
			// or not.  It will indicate the same movement regardless.
			if( cursorController != null ) {
				cursorController.SetDirectionIndicatorAmountAndDirection(eventData.pointerCurrentRaycast.worldPosition, Cursor);
			}
		}

		/// <summary>
		/// Callback for when dragging all done.  Hides the selection indicator.  Does not disable the cursor--that maintains
		/// the same state.
		/// </summary>
		/// <param name="eventData"></param>
		private void OnEndDrag(PointerEventData eventData) {
			// always disable the direction indicator, regardless of if in movement or direction
			// mode or not.
			if( cursorController != null ) {
				// Resetting to 0 also stops OnClick from applying a chosen rotation, since it
				// requires an amount of at least 1.
				cursorController.DirectionIndicatorAmount = 0;
			}
		}

		/// <summary>
		/// Callback for when object on layer is clicked.  If on the FloorLayer, teleports player to that position.
		/// </summary>
		/// <param name="eventData">information on the object clicked</param>
		private void OnClick(PointerEventData eventData) {
			GameObject go = eventData.pointerPress;

			JalvirelDebug.LogVerbose("Clicked on " + go + ", " + (go == null ? "null" : go.layer.ToString()));

			// Validity comes from the last LateUpdate, not from this click, so a click is refused
			// until a frame has checked the target.
			if( go == null || !currentTargetIsValidLocation ) {
				return;
			}

			// teleport to that location
			JalvirelAction.JumpToTarget action = new JalvirelAction.JumpToTarget();

			Vector3 jumpTargetPosition;

			// walls must use the normal to get the orientation for the player to face.  
			// The floor mesh doesn't have correct normals.
			if( go.layer == FloorLayer ) {
				jumpTargetPosition = eventData.pointerPressRaycast.worldPosition;

				// on the floor, orientation directly previously beneath what was previously decided
				if( canSelectDirectionToFace && cursorController != null && cursorController.DirectionIndicatorAmount >= 1f ) {
					action.jumpType = JalvirelAction.JumpToTarget.JumpType.MoveAndRotateCurrentPlayer;
					Vector3 teleportDirection = cursorController.TeleportDirection;
					// Flattened so the player stays upright; a purely vertical direction would
					// become zero and LookRotation would log an error.
					teleportDirection.y = 0;

					action.jumpTargetRotation = Quaternion.LookRotation(teleportDirection);
				}
			} else {
				// if a wall object, move to floor under the raised up position, then set the player facing
				// the way the wall raycast says it's allowed rather than the way the floor raycast thinks 
				// the floor points.

				RaycastHit floorPointHit;
				// Validity is ignored here because LateUpdate already set
				// currentTargetIsValidLocation from the same test.
				GetFloorPositionFromWallTeleportTarget(eventData.pointerPressRaycast, out floorPointHit);

				jumpTargetPosition = floorPointHit.point;

				// the jump type sets the rotation as well.
				action.jumpType = JalvirelAction.JumpToTarget.JumpType.MoveAndRotateCurrentPlayer;
				// The player ends up facing along the wall normal, away from the wall.
				action.jumpTargetRotation = Quaternion.LookRotation(eventData.pointerPressRaycast.worldNormal);
			}

			action.jumpTargetPosition = jumpTargetPosition;

			action.PerformAction(new GenericCallbackHolder<PointerEventData>(OnJumpFinished, eventData));

			// Hidden until OnJumpFinished reassesses the target.
			Cursor.gameObject.SetActive(false);
		}

		private void OnJumpFinished(PointerEventData eventData) {
			// force a re-assess of the teleport target (else won't be updated,
			// because the player will still be looking at the same thing as before)
			OnHoveredObjectChange(eventData);
		}

		private bool isValidLayer(int layer) {
			return layer == FloorLayer || ( canSelectWalls && layer == WallsLayer );
		}

		void LateUpdate() {
			if( JalvirelGazeInputModule.Instance == null ) {
				JalvirelDebug.LogWarning("Cannot find the " + typeof(JalvirelGazeInputModule).Name + " for the " + typeof(JalvirelClickToTeleportGaze).Name + ".");
				return;
			}

			PointerEventData eventData = JalvirelGazeInputModule.Instance.LookData;

			if( eventData == null || !eventData.pointerCurrentRaycast.isValid ) {
				return;
			}

			// don't move the cursor if the player is using the direction selection stick for now.
			if( eventData.dragging ) {
				return;
			}

			// position and face the cursor correctly
			Cursor.position = eventData.pointerCurrentRaycast.worldPosition;
			Vector3 normal = eventData.pointerCurrentRaycast.worldNormal;

			// if normal is (0, 0, 0), will post an error to the log saying that LookRotation is invalid.  The error
			//  has no affect on the game (it's just the camera clear color shown), but can be removed by always answering
			// a sane value for the normal.
			if( normal == Vector3.zero ) {
				// Fallback when there is no normal: face the cursor toward the camera.
				normal = ( JalvirelPlayerManager.MainCameraTrans.position - Cursor.position ).normalized;
			}

			Cursor.rotation = Quaternion.LookRotation(normal);
			if( currentTargetIsValidSurface ) {
				if( playerLookingAtLayer == WallsLayer ) {
					// if you're looking at a wall, then the point of the wall becomes the target for the player
					// to jump to.  However, because the player is going to jump to the floor (which normally
					// is the only place we allow) we need to ensure that the floor position isn't inside any
					// object.

					RaycastHit floorHit;
					// Runs every frame while a wall is gazed at, costing an overlap test and a
					// sphere cast each time.
					currentTargetIsValidLocation = GetFloorPositionFromWallTeleportTarget(eventData.pointerCurrentRaycast, out floorHit);
					Cursor.gameObject.SetActive(currentTargetIsValidLocation);

					if( showWallsCursorOnFloor ) {
						// show the cursor moved to the floor position
						Cursor.position = floorHit.point;
						// A zero floor normal would make LookRotation log an error, so a fixed
						// upward rotation is used instead.
						Quaternion rot = floorHit.normal == Vector3.zero ? Quaternion.LookRotation(Vector3.up, Vector3.forward) : Quaternion.LookRotation(floorHit.normal);

						Cursor.rotation = rot;
					}
				} else if( playerLookingAtLayer == FloorLayer ) {
					currentTargetIsValidLocation = true;
				}
			} else {
				currentTargetIsValidLocation = false;
			}
		}

		private bool GetFloorPositionFromWallTeleportTarget(RaycastResult teleportTarget, out RaycastHit floorPosition) {
			// determine the floor position being looked at by pushing the teleport target out along the normal some
			// minimum amount to bring it off the wall.

			Vector3 alsoFootHighHoveredObjectPosition = teleportTarget.worldPosition + teleportTarget.worldNormal.normalized * JalvirelPlayerManager.CharacterRadius * 1.05f; // because floats are inaccurate, pad by 5%

			return TestForValidTeleportTarget(alsoFootHighHoveredObjectPosition, FloorLayer, out floorPosition);
		}

		/// <summary>
		/// Determines whether the given point is valid for targeting a teleport.
		/// </summary>
		public static bool TestForValidTeleportTarget(Vector3 teleportPoint, int floorLayer, out RaycastHit floorPosition) {
			floorPosition = new RaycastHit();

			// Any collider in the sphere must be floor or belong to the player or camera
			// hierarchy; anything else blocks the target.
			Collider[] colliders = Physics.OverlapSphere(teleportPoint, JalvirelPlayerManager.CharacterRadius);

			bool isAcceptableTargetObject = colliders.Length == 0 || colliders.All(c => c.gameObject.layer == floorLayer || Utils.GetParentWithTag(c, "Player", "MainCamera") != null); // second check allows stepping into the player

			if( !isAcceptableTargetObject ) {
				return false;
			}

			// can't just assume that because the test sphere doesn't collide with anything
			// that there's floor space for the player.  Must make sure that a downward directed sphere
			// can be projected without hitting anything in down to the floor.

			// a vertical ray from the teleport target to somewhere below the teleportation target.
			Ray vertRay = new Ray(teleportPoint, Vector3.down);

			// Searches for floor up to three character heights below the test point.
			float rayDistance = JalvirelPlayerManager.CharacterHeight * 3;

			bool hitFloor = Physics.SphereCast(vertRay, JalvirelPlayerManager.CharacterRadius, out floorPosition, rayDistance);

			if( JalvirelDebug.logLevel == JalvirelDebug.LogLevel.Verbose ) {
				JalvirelDebug.LogVerbose("Teleport test params: " + vertRay + ", " + JalvirelPlayerManager.Instance.characterSize + ", " + rayDistance + ", " + hitFloor);

				if( floorPosition.transform != null ) {
					JalvirelDebug.LogVerbose("Floor hit info: " +
						 floorPosition.transform.name + "/" + floorPosition.transform.gameObject.layer + "/" + floorPosition.transform.gameObject.tag);
				}
			}

			// didn't actually hit anything below?  don't target.
			if( !hitFloor ) {
				return false;
			}

			// only floor layer teleport allowed.
			if( floorPosition.transform.gameObject.layer != floorLayer ) {
				return false;
			}

			// actually hit the floor?  great.  can teleport to it.
			return true;
		}
	}
}
