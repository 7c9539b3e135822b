/*
 * Drives Unity UI and 3D pointer events from two tracked VR hand controllers. Start tries a
 * SteamVR setup and falls back to an Oculus avatar setup, then builds a left and a right
 * JalvirelVRControllerData. It also registers release callbacks on built-in virtual toggle buttons
 * and creates a hidden narrow-view camera, plus an optional physics raycaster, sphere casters,
 * laser pointers and cursors. Each Process call handles the left hand and then the right: it moves
 * that shared camera onto the controller, raycasts through the event system, filters the hits, and
 * turns the click button's state into down, drag, click and up events. Both hands reuse one camera
 * and one raycast cache, so each hand's camera placement must come right before its own raycast
 * pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Jalvirel.VR {
	#region Vive Controller Additions
	
	/// <summary>
	/// The toggle and click buttons are read from and added to
	/// JalvirelVirtualButtonInputModule.Instance, so that module must be present on the same object.
	/// </summary>
	[RequireComponent( typeof(JalvirelVirtualButtonInputModule) ) ]
	public class JalvirelVRControllerInputModule : JalvirelInputModule<JalvirelVRControllerInputModule>  {

		#region Variables and Properties

		// Tweakable Input Properties
		public GameObject cursorPrefab;
		/// <summary>
		/// Used by the Cursor getter and by Start to create the left hand's secondary cursor; the
		/// right hand gets a copy of that created cursor, not a new instance of this prefab.
		/// </summary>
		public GameObject secondaryCursorPrefab;
		/// <summary>
		/// Instantiated once per hand by setupLaserPointers; the Laser component on the new object
		/// becomes that hand's LaserPointer.
		/// </summary>
		public GameObject LaserPointerPrefab;
		
		[SerializeField][UsedImplicitly]
		protected bool showLaserPointerVisuals = true;
		/// <summary>
		/// During play, setting true first creates any missing pointers and then activates them.
		/// Setting false only deactivates the existing pointer objects, so they are reused when
		/// turned back on. Outside play mode only the stored flag changes.
		/// </summary>
		public bool ShowLaserPointerVisuals {
			get { return showLaserPointerVisuals; }
			set
			{
				// Returning on an unchanged value keeps repeated writes from re-running pointer
				// setup or toggling objects.
				if ( showLaserPointerVisuals == value )
				{
					return;
				}
				showLaserPointerVisuals = value;
				
				if ( Application.isPlaying )
				{
					if ( showLaserPointerVisuals )
					{
						setupLaserPointers();
					}
				
					// Toggle laser pointers
					if ( leftHandController.LaserPointer != null )
					{
						leftHandController.LaserPointer.gameObject.SetActive( value );
					}
					if ( rightHandController.LaserPointer != null )
					{
						rightHandController.LaserPointer.gameObject.SetActive( value );
					}
				}
			}
		}
		
		[SerializeField][UsedImplicitly]
		protected bool clickDirectlyWithControllers;
		/// <summary>
		/// Start reads this flag once to decide whether to build sphere casters and the controller
		/// camera, so at runtime a different value only logs a warning and the flag stays as it
		/// was.
		/// </summary>
		public bool ClickDirectlyWithControllers { 
			get { return clickDirectlyWithControllers; } 
			set
			{
				if ( Application.isPlaying )
				{
					if ( value != clickDirectlyWithControllers )
					{
						JalvirelDebug.LogWarning( "Can't currently change controller input state at runtime." );
					}
				}
				else
				{
					clickDirectlyWithControllers = value;
				}
			}
		}

		[SerializeField][UsedImplicitly]
		protected bool clickWithLaserPointers = true;
		/// <summary>
		/// Read once by Start to decide whether the camera gets a PhysicsRaycasterMod. Process and
		/// FindValidRaycasts also read it every frame, so it is only writable outside play mode.
		/// </summary>
		public bool ClickWithLaserPointers { 
			get { return clickWithLaserPointers; } 
			set
			{
				if ( Application.isPlaying )
				{
					if ( value != clickWithLaserPointers )
					{
						JalvirelDebug.LogWarning( "Can't currently change controller input state at runtime." );
					}
				}
				else
				{
					clickWithLaserPointers = value;
				}
			}
		}
		
		/// <summary>
		/// Passed to Laser.Setup for each pointer that setupLaserPointers creates; existing
		/// pointers are not affected.
		/// </summary>
		public bool laserStartsActive = true;
		/// <summary>
		/// Far clip distance of the controller camera, and the laser length when nothing is hovered
		/// (with 1000, the end point is 1000 units along the controller's forward).
		/// </summary>
		public float maximumInputDistance = 1000f;
		
		[SerializeField][UsedImplicitly]
		protected float _maximumDirectClickDistance = 0.1f;
		/// <summary>
		/// The setter pushes the new radius to any sphere casters that already exist. The same
		/// value pulls the camera back in direct-only mode and sets the UI hit cutoff at twice its
		/// size (0.1 gives 0.2).
		/// </summary>
		public float maximumDirectClickDistance { 
			get { return _maximumDirectClickDistance; }
			set
			{
				_maximumDirectClickDistance = value;
				if ( _leftControllerSphereCaster != null )
				{
					_leftControllerSphereCaster.Radius = value;
				}
				if ( _rightControllerSphereCaster != null )
				{
					_rightControllerSphereCaster.Radius = value;
				}
			}
		}
		
		/// <summary>
		/// Hits on layers outside this mask are kept in the result list, but they are cleared as
		/// the current raycast in UpdateControllerPointerEventData, so they count as hovering
		/// nothing; ~0 allows every layer.
		/// </summary>
		public LayerMask InteractionLayerMask = ~0;
		/// <summary>
		/// Hits on these layers are removed in FindValidRaycasts, so the next result behind them
		/// becomes the first hit; 0 removes nothing.
		/// </summary>
		public LayerMask InvisibleLayerMask = 0;

		public bool usePrimaryCursor = true;
		public bool useSecondaryCursor = true;

		/// <summary>
		/// The secondary cursor is shown only when the hovered object has this tag and the primary
		/// cursor is inactive.
		/// </summary>
		public string secondaryCursorTag = "Jalvirel Secondary Cursor";

		[SerializeField]
		private RectTransform cursor;
		/// <summary>
		/// Reading this can create both cursors: the primary when usePrimaryCursor is set, and the
		/// secondary when useSecondaryCursor is set and none exists. It returns null when
		/// usePrimaryCursor is false and no cursor was assigned.
		/// </summary>
		public RectTransform Cursor
		{
			get
			{
				if ( cursor == null && usePrimaryCursor )
				{
					cursor = JalvirelInputManager.CreateCursor( cursorPrefab, transform, "Vive Primary Cursor" );
				}
				if ( SecondaryCursor == null && useSecondaryCursor)
				{
					SecondaryCursor = JalvirelInputManager.CreateCursor( secondaryCursorPrefab, transform, "Vive Secondary Cursor" );
				}
				return cursor;
			}
			set
			{
				cursor = value;
			}
		}
		/// <summary>
		/// The left hand uses this object directly; Start gives the right hand a copy of it.
		/// </summary>
		public RectTransform SecondaryCursor;

		/// <summary>
		/// Each default button holds an Oculus Touch input and a SteamVR controller input for the
		/// same hand, so either controller family drives it; the button name is the key the
		/// properties below look up.
		/// </summary>
		private VirtualButton getDefaultLeftLaserPointerToggleButton()
		{
			VirtualButton button = new VirtualButton( "Left Laser Toggle (Built-In)" );
			OculusTouchUserInput touchButton = new OculusTouchUserInput( UserInput.Controller.Left, OculusTouchUserInput.TouchButton.YorB );
			ViveControllerUserInput viveButton = new ViveControllerUserInput( UserInput.Controller.Left, ViveControllerUserInput.ViveButton.TopMenu );
			button.AddUserInput( touchButton );
			button.AddUserInput( viveButton );
			return button;
		}
		private VirtualButton getDefaultRightLaserPointerToggleButton()
		{
			VirtualButton button = new VirtualButton( "Right Laser Toggle (Built-In)" );
			OculusTouchUserInput touchButton = new OculusTouchUserInput( UserInput.Controller.Right, OculusTouchUserInput.TouchButton.YorB );
			ViveControllerUserInput viveButton = new ViveControllerUserInput( UserInput.Controller.Right, ViveControllerUserInput.ViveButton.TopMenu );
			button.AddUserInput( touchButton );
			button.AddUserInput( viveButton );
			return button;
		}
		private VirtualButton getDefaultLeftClickEventButton()
		{
			VirtualButton button = new VirtualButton( "Left Click (Built-In)" );
			OculusTouchUserInput touchButton = new OculusTouchUserInput( UserInput.Controller.Left, OculusTouchUserInput.TouchButton.FrontTrigger );
			ViveControllerUserInput viveButton = new ViveControllerUserInput( UserInput.Controller.Left, ViveControllerUserInput.ViveButton.BottomTrigger );
			button.AddUserInput( touchButton );
			button.AddUserInput( viveButton );
			return button;
		}
		private VirtualButton getDefaultRightClickEventButton()
		{
			VirtualButton button = new VirtualButton( "Right Click (Built-In)" );
			OculusTouchUserInput touchButton = new OculusTouchUserInput( UserInput.Controller.Right, OculusTouchUserInput.TouchButton.FrontTrigger );
			ViveControllerUserInput viveButton = new ViveControllerUserInput( UserInput.Controller.Right, ViveControllerUserInput.ViveButton.BottomTrigger );
			button.AddUserInput( touchButton );
			button.AddUserInput( viveButton );
			return button;
		}
		
		/// <summary>
		/// Looks up the button by exact name in the virtual button module's list. The first read
		/// adds the default and later reads return that same object, so a button with this name
		/// already in the list replaces the default mapping. This needs
		/// JalvirelVirtualButtonInputModule.Instance to be set.
		/// </summary>
		public VirtualButton LeftLaserPointerToggleButton { get {
			VirtualButton button = JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.FirstOrDefault( b => b.Name == "Left Laser Toggle (Built-In)" );
			if ( button == null )
			{
				button = getDefaultLeftLaserPointerToggleButton();
				JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.Add( button );
			}
			return button;
		}}
		public VirtualButton RightLaserPointerToggleButton { get {
			VirtualButton button = JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.FirstOrDefault( b => b.Name == "Right Laser Toggle (Built-In)" );
			if ( button == null )
			{
				button = getDefaultRightLaserPointerToggleButton();
				JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.Add( button );
			}
			return button;
		}}
		/// <summary>
		/// Read through CheckClickEventButton up to three times per hand in each Process call, once
		/// for each of down, hold and up.
		/// </summary>
		public VirtualButton LeftClickEventButton { get {
			VirtualButton button = JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.FirstOrDefault( b => b.Name == "Left Click (Built-In)" );
			if ( button == null )
			{
				button = getDefaultLeftClickEventButton();
				JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.Add( button );
			}
			return button;
		}}
		public VirtualButton RightClickEventButton { get {
			VirtualButton button = JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.FirstOrDefault( b => b.Name == "Right Click (Built-In)" );
			if ( button == null )
			{
				button = getDefaultRightClickEventButton();
				JalvirelVirtualButtonInputModule.Instance.ManagedVirtualButtons.Add( button );
			}
			return button;
		}}

		/// <summary>
		/// Only set when clickWithLaserPointers is on. FindValidRaycasts keeps PhysicsRaycaster
		/// hits only when they come from this instance, so hits from any other physics raycaster in
		/// the scene are dropped, and all of them are dropped while this is null.
		/// </summary>
		private PhysicsRaycaster _controllerRaycaster;
		public PhysicsRaycaster ControllerRaycaster
		{
			get { return _controllerRaycaster; }
		}
		/// <summary>
		/// Created in Start only when clicking directly with controllers; each sits on its
		/// controller's object, and the maximumDirectClickDistance setter keeps their radius in
		/// step.
		/// </summary>
		private Spherecaster _leftControllerSphereCaster;
		private Spherecaster _rightControllerSphereCaster;
		/// <summary>
		/// One camera shared by both hands and moved onto each controller in turn during Process;
		/// it stays unset when neither click mode is on.
		/// </summary>
		public Camera ControllerCamera;

		/// <summary>
		/// A single field for both hands: the color is saved on press and restored on release, so
		/// the hand that pressed most recently decides the restored color.
		/// </summary>
		private Color _laserPointerBaseColor;

		private JalvirelVRControllerData leftHandController;
		/// <summary>
		/// Reading this before Start has run calls Start, which performs the full setup; the guard
		/// at the top of Start turns the later scheduled call into a no-op.
		/// </summary>
		public JalvirelVRControllerData LeftHandController
		{
			get
			{
				if ( leftHandController == null )
				{
					Start();
				}
				return leftHandController;
			}
		}
		private JalvirelVRControllerData rightHandController;
		public JalvirelVRControllerData RightHandController
		{
			get
			{
				if ( rightHandController == null )
				{
					Start();
				}
				return rightHandController;
			}
		}

		#endregion
		
		#region Lifecycle Methods

		/// <summary>
		/// Only forwards to the base; setup happens in Start so that scene objects like controller
		/// managers can be found.
		/// </summary>
		protected override void Awake()
		{
			base.Awake();
		}
		
		/// <summary>
		/// The controller data objects are created before the scene is checked, so they exist even
		/// when this returns false; setupOculus then replaces them.
		/// </summary>
		private bool setupSteam( out string warningMessage )
		{
			leftHandController = new JalvirelViveControllerData( eventSystem, JalvirelVRControllerEventData.Hand.Left );
			rightHandController = new JalvirelViveControllerData( eventSystem, JalvirelVRControllerEventData.Hand.Right );
			
			SteamVR_ControllerManager[] ctrlMgrs = FindObjectsOfType<SteamVR_ControllerManager>();
			if ( ctrlMgrs.Length == 0 )
			{
				warningMessage = "No SteamVR Controller Manager was found in the scene.  The " + typeof ( JalvirelVRControllerInputModule ).Name + "was set to be used with SteamVR controllers.\nTurning off the " + typeof ( JalvirelVRControllerInputModule ).Name + ".";
				return false;
			}
			
			// The chosen manager is stored in a static field, so every JalvirelViveControllerData
			// shares it; the first manager that references both a left and a right controller
			// wins.
			JalvirelViveControllerData.ControllerManager = ctrlMgrs.FirstOrDefault( mgr => mgr.left != null && mgr.right != null );
			if ( JalvirelViveControllerData.ControllerManager == null )
			{
				// The count of managers found only picks which explanation goes into the warning;
				// both branches fail the same way.
				if ( ctrlMgrs.Length > 1 )
				{
					warningMessage = "It looks like you're attempting to use multiple steam controller managers, possibly to add more than 2 controllers.  Unfortunately, it looks like your controllers aren't set up as expected.  If you have multiple controller managers, one of them needs to manage both the left and right (main) controllers.";
				}
				else
				{
					warningMessage = "It looks like the steam controller manager in this scene isn't set up correctly - it needs to have a reference to the left and right controllers in the scene.";
				}
				return false;
			}
			
			leftHandController.SetControllerRoot( JalvirelViveControllerData.ControllerManager.left );
			rightHandController.SetControllerRoot( JalvirelViveControllerData.ControllerManager.right );
			warningMessage = null;
			return true;
		}
		/// <summary>
		/// Takes the first OvrAvatar found, roots each hand at the avatar's controller object, and
		/// gives each data object that avatar's controller and hand.
		/// </summary>
		private bool setupOculus( out string warningMessage )
		{
			leftHandController = new JalvirelOculusControllerData( eventSystem, JalvirelVRControllerEventData.Hand.Left );
			rightHandController = new JalvirelOculusControllerData( eventSystem, JalvirelVRControllerEventData.Hand.Right );
			
			OvrAvatar avatarMgr = FindObjectOfType<OvrAvatar>();
			if ( avatarMgr == null )
			{
				warningMessage = "No OVR Avatar Manager is found in the scene.  The " + typeof ( JalvirelVRControllerInputModule ).Name + "was set to be used with Oculus Touch controllers.\nTurning off the " + typeof ( JalvirelVRControllerInputModule ).Name + ".";
				return false;
			}
			
			leftHandController.SetControllerRoot( avatarMgr.ControllerLeft.gameObject );
			(leftHandController as JalvirelOculusControllerData).SetOVRAvatarData( avatarMgr.ControllerLeft, avatarMgr.HandLeft );
			rightHandController.SetControllerRoot( avatarMgr.ControllerRight.gameObject );
			(rightHandController as JalvirelOculusControllerData).SetOVRAvatarData( avatarMgr.ControllerRight, avatarMgr.HandRight );
			
			warningMessage = null;
			return true;
		}
		
		/// <summary>
		/// The guard also holds after a failed setup, because both setup methods assign
		/// leftHandController before they return, so the setup work runs at most once.
		/// </summary>
		protected override void Start()
		{
			if ( leftHandController != null )
			{
				return;
			}
			base.Start();

			bool success = false;
			string message = string.Empty;

			bool isSteam = false;
			// SteamVR is tried first and Oculus only when it fails, so on total failure the
			// message holds the Oculus reason.
			success = setupSteam( out message );
			isSteam = success;
			if ( !success )
			{
				success = setupOculus( out message );
			}

			if ( success )
			{
				JalvirelDebug.Log( "Both OculusVR and SteamVR were found in this project.  Successfully set up the " + typeof(JalvirelVRControllerInputModule).Name + " for " + ( isSteam ? "SteamVR" : "OculusVR" ) + " after finding required components in scene." );
			}

			if ( !success )
			{
				JalvirelDebug.LogWarning( "Could not set up " + typeof ( JalvirelVRControllerInputModule ).Name + " for either SteamVR or OulusVR." );
				JalvirelDebug.LogWarning( message );
				// Disabling the module ends setup here, so no toggles, lasers, camera or cursors
				// are created.
				enabled = false;
				return;
			}
			
			
			
			// Set up toggle buttons
			LeftLaserPointerToggleButton.GetCallbackEventForButtonState( VirtualButton.ButtonState.OnRelease ).Register( () => {
				// Registered for OnRelease, so the laser toggles when the button is let go; the
				// lambda reads the field at that time.
				ToggleLaserPointer( leftHandController );
			});
			RightLaserPointerToggleButton.GetCallbackEventForButtonState( VirtualButton.ButtonState.OnRelease ).Register( () => {
				ToggleLaserPointer( rightHandController );
			});

			// Set up the laser pointers
			if ( showLaserPointerVisuals )
			{
				setupLaserPointers();
			}

			// Set up a the event camera if necessary to raycast to UI elements
			if ( clickWithLaserPointers || clickDirectlyWithControllers )
			{
				// Clear flags Nothing and culling mask 0 make the camera draw nothing. An aspect
				// of 1 and a 0.001 field of view narrow its view to almost a single ray along the
				// controller's forward, which the screen-centre pointer position in
				// UpdateControllerPointerEventData relies on.
				ControllerCamera = new GameObject( "Controller UI Camera" ).AddComponent<Camera>();
				ControllerCamera.clearFlags = CameraClearFlags.Nothing;
				ControllerCamera.cullingMask = 0;
				ControllerCamera.nearClipPlane = 0.05f;
				ControllerCamera.farClipPlane = maximumInputDistance;
				ControllerCamera.aspect = 1;
				ControllerCamera.fieldOfView = 0.001f;
				ControllerCamera.useOcclusionCulling = false;
				
				// If click with laser pointers, we need the physics raycaster on the fake camera
				if ( clickWithLaserPointers )
				{
					// Stored in a PhysicsRaycaster field, and FindValidRaycasts uses this
					// reference to tell its hits apart from those of other physics raycasters.
					_controllerRaycaster = ControllerCamera.gameObject.AddComponent<PhysicsRaycasterMod>();
				}
			}
			// If we need to click directly with controllers, we need to create sphere casters on the controllers
			if ( clickDirectlyWithControllers )
			{
				// Sphere casters are attached to the controller objects themselves, with the
				// current maximumDirectClickDistance as their radius.
				_leftControllerSphereCaster = leftHandController.GameObject.AddComponent<Spherecaster>();
				_leftControllerSphereCaster.Radius = maximumDirectClickDistance;
				_rightControllerSphereCaster = rightHandController.GameObject.AddComponent<Spherecaster>();
				_rightControllerSphereCaster.Radius = maximumDirectClickDistance;
			}
			
			if ( usePrimaryCursor )
			{
				// Reading Cursor here may create both the primary and the secondary cursor; the
				// left hand receives the shared objects.
				Cursor.GetComponent<JalvirelHoverCursor>().SetGazeToClick( false );
				leftHandController.Cursor = Cursor;
			}
			if ( useSecondaryCursor )
			{
				// Covers the case where usePrimaryCursor is off, because then the Cursor getter
				// was never read and the secondary was not created.
				if ( SecondaryCursor == null )
				{
					SecondaryCursor = JalvirelInputManager.CreateCursor( secondaryCursorPrefab, transform, "Vive Secondary Cursor" );
				}
				leftHandController.SecondaryCursor = SecondaryCursor;
			}
			
			if ( usePrimaryCursor )
			{
				// The right hand's cursor is created with the left's live cursor object as its
				// template and the suffix " (Right)", so the two hands never share one cursor
				// object.
				rightHandController.Cursor = JalvirelInputManager.CreateCursor( Cursor.gameObject, transform, Cursor.name + " (Right)" );
				rightHandController.Cursor.GetComponent<JalvirelHoverCursor>().SetGazeToClick( false );
			}
			if ( useSecondaryCursor )
			{
				// The same copying applies to the secondary cursor; SecondaryCursor is non-null
				// here because the block above has already run.
				rightHandController.SecondaryCursor = JalvirelInputManager.CreateCursor( SecondaryCursor.gameObject, transform, SecondaryCursor.name + " (Right)" );
			}
		}
		
		// Laser pointer support
		protected void setupLaserPointers()
		{
			// Does nothing in edit mode. During play it creates a pointer only for hands that lack
			// one, so repeated calls from the ShowLaserPointerVisuals setter do not duplicate
			// pointers.
			if ( !Application.isPlaying )
			{
				return;
			}

			if ( leftHandController.LaserPointer == null )
			{
				GameObject newObj = Instantiate( LaserPointerPrefab );
				// Passing false for worldPositionStays keeps the prefab's local offset relative to
				// the controller instead of its world placement.
				newObj.transform.SetParent( leftHandController.Transform, false );
				
				leftHandController.LaserPointer = newObj.GetComponent<Laser>();
				leftHandController.LaserPointer.Setup( laserStartsActive );
			}
			
			if ( rightHandController.LaserPointer == null )
			{
				GameObject newObj = Instantiate( LaserPointerPrefab );
				newObj.transform.SetParent( rightHandController.Transform, false );
				
				rightHandController.LaserPointer = newObj.GetComponent<Laser>();
				rightHandController.LaserPointer.Setup( laserStartsActive );
			}
		}
		
		#endregion Lifecycle Methods
		
		#region Private Methods
	
		/// <summary>
		/// Sends exit and then enter only when this frame's top hit differs from the stored object,
		/// then stores the new hit, so each change fires the pair once.
		/// </summary>
		private void UpdateCurrentHoveredObject( JalvirelVRControllerData controller )
		{
			if ( controller.EventData.pointerCurrentRaycast.gameObject != controller.HoveredObject )
			{
				// Handle the exit event by calling the right function (that goes through the event system).
				JalvirelInputManager.Instance.SendInputEventToListeners<IPointerExitHandler>( controller.EventData );
				
				// Do the enter event separately because Valve put an extra functionality
				//	stipulation on it, namely that the canvases must have the SteamVR UIElement
				//	script attached to them.
				JalvirelInputManager.Instance.SendInputEventToListeners<IPointerEnterHandler>( controller.EventData );
				
				controller.HoveredObject = controller.EventData.pointerCurrentRaycast.gameObject;
			}
		}

		/// <summary>
		/// Keeps candidate order and drops four kinds of hit: a null object, a physics hit from any
		/// raycaster other than _controllerRaycaster, a UI hit beyond the direct limit in
		/// direct-only mode, and a hit on an invisible layer. For example, with a direct distance
		/// of 0.1, a UI hit at 0.15 is kept and one at 0.25 is dropped.
		/// </summary>
		protected List<RaycastResult> FindValidRaycasts( List<RaycastResult> candidates )
		{
			var validated = new List<RaycastResult>( candidates.Count );

			for ( int i = 0; i < candidates.Count; i++ )
			{
				bool add = candidates[i].gameObject != null;
				
				if ( add )
				{
					// Check the module override
					if ( candidates[i].module is PhysicsRaycaster )
					{
						add = candidates[i].module == _controllerRaycaster;
					}
					else if ( candidates[i].module is GraphicRaycaster && !clickWithLaserPointers && clickDirectlyWithControllers )
					{
						add = candidates[i].distance < maximumDirectClickDistance * 2;
					}
				}

				if ( add )
				{
					// Layer 8 gives 1 << 8 = 256, so the hit is dropped when InvisibleLayerMask
					// has that bit set.
					add = ( ( 1 << candidates[i].gameObject.layer ) & InvisibleLayerMask ) == 0;
				}
				
				if ( add )
				{
					validated.Add( candidates[i] );
				}
			}
			return validated;
		}
		
		private void UpdateControllerPointerEventData( JalvirelVRControllerData controller )
		{
			// Runs the whole per-frame pipeline for one hand: reset, raycast and filter, hover
			// update, then down, hold and up handling driven by the click button.
			var eventData = controller.EventData;
			
			// reset frame states on EventData
			eventData.Reset();
			eventData.delta = Vector2.zero;
			// The position is fixed at the screen centre every frame, using integer division (a
			// width of 1921 gives 960), and matches the centre of the narrow controller camera.
			eventData.position = new Vector2( Screen.width /2, Screen.height / 2 );
			eventData.scrollDelta = Vector2.zero;

			try
			{
				// 1st raycast pass determines which raycasters return valid hit data
				eventSystem.RaycastAll( eventData, m_RaycastResultCache );
				// m_RaycastResultCache is shared by both hands and is cleared after the catch, so
				// it is emptied even when this pass throws.
				eventData.lastRaycastResults = FindValidRaycasts( m_RaycastResultCache );
				
				// update reference for raycast at index 0
				RaycastResult raycastResult = eventData.lastRaycastResults.FirstOrDefault();

				// Make sure that we actually only look at valid layers for the interaction (filter out 3D objects that
				//	aren't meant to be clickable)
				if ( raycastResult.gameObject != null &&
					 ( 1 << raycastResult.gameObject.layer & InteractionLayerMask ) == 0 )
				{
					// This isn't an object that we can interact with - reset it and objects here will default to the physics raycaster
					raycastResult = new RaycastResult();
				}
				
				// Adjust the world position to reflect the depth of the controller camera if this is a ray cast from a UI element
				if ( raycastResult.module is GraphicRaycaster )
				{
					// A UI hit's world position is rebuilt from its screen position, with the hit
					// distance as depth, through the controller camera, so laser and cursor land
					// on the canvas at the right depth.
					Vector3 screenPos = raycastResult.screenPosition;
					screenPos.z = raycastResult.distance;
					Vector3 worldPos = ControllerCamera.ScreenToWorldPoint( screenPos );
					raycastResult.worldPosition = worldPos;
				}
				
				eventData.pointerCurrentRaycast = raycastResult;
				// The hover is updated before button handling, so a press in this frame targets
				// the object under the pointer now.
				UpdateCurrentHoveredObject( controller );
				
				// Check for Down, Hold, and Up first so we can get the info on what was hit for network sync for instance
				if ( HasPointerDown( controller ) )
				{
					// Defer the rest of the Down event till we determine whether or not the pointer is hitting it,
					//	such that we can position the cursor correctly when syncing over the network.
					eventData.pointerPressRaycast = eventData.pointerCurrentRaycast;
					// This can be null when nothing is hit; the down, drag and click sends then
					// run with a null target.
					eventData.pointerPress = eventData.pointerPressRaycast.gameObject;
					
					// Initialize drag handling - likely to set eventData.pointerDrag = the object, but this does it more gracefully
					OnPointerDown( controller );
					OnInitializePotentialDragAndBeginDrag( controller );
				}

				if ( HasPointerHold( controller ) )
				{
					// Find the relative position of the dragging location
					if ( eventData.pointerPressRaycast.isValid )
					{
						// For sphere caster hits the press point is measured in the caster's local
						// space; otherwise it is measured in the controller camera's screen
						// coordinates. Delta is the change from last frame's value, and drag
						// events fire only when the value moved.
						Vector3 currentRelativePosition;
						if ( eventData.pointerCurrentRaycast.module is Spherecaster )
						{
							currentRelativePosition = eventData.pointerCurrentRaycast.module.transform.InverseTransformPoint( eventData.pressWorldPosition.Value );
						}
						else
						{
							currentRelativePosition = ControllerCamera.WorldToScreenPoint( eventData.pressWorldPosition.Value );
						}
						if ( eventData.previousPressRelativePosition != currentRelativePosition )
						{
							// Construct data that will be communicated to the 3D drag handlers
							eventData.delta = currentRelativePosition - eventData.previousPressRelativePosition;
							
							// Handle the drag update event 
							OnPointerDrag3D( controller );
						}
						// Stored every frame, even without a change, so the next delta is taken
						// against this frame.
						eventData.previousPressRelativePosition = currentRelativePosition;
					}
				}
				
				if ( HasPointerUp( controller ) )
				{
					// Handle the click event before we finish the pointer up phase
					OnPointerClick( controller );
					
					// Handle the pointer up and drag end events
					OnPointerUp( controller );
				}
			}
			catch ( System.Exception ex )
			{
				// The exception is logged and processing continues, so the other hand and the
				// cursor updates still run this frame.
				JalvirelDebug.LogException( ex, "Couldn't update the Vive event data" );
			}

			m_RaycastResultCache.Clear();
		}
		
		/// <summary>
		/// Puts the shared camera on the controller, aimed along its forward. In direct-only mode
		/// it is pulled back by maximumDirectClickDistance: with 0.1 it sits 0.1 behind the
		/// controller, so the 0.2 UI cutoff reaches 0.1 in front of the controller.
		/// </summary>
		private void UpdateFakeEventCameraPosition( JalvirelVRControllerData controller )
		{
			Vector3 targetPos = controller.Transform.position;
			if ( !clickWithLaserPointers )
			{
				targetPos -= ( controller.Transform.forward * maximumDirectClickDistance );
			}
			ControllerCamera.transform.position = targetPos;
			ControllerCamera.transform.forward = controller.Transform.forward;
		}
		
		/// <summary>
		/// Process calls this before the raycast, so the end point uses the hover and hit from the
		/// previous frame.
		/// </summary>
		private void UpdateLaserPointerPosition( JalvirelVRControllerData controller )
		{
			if ( controller == null || controller.LaserPointer == null )
			{
				return;
			}
			
			// Make sure the laser does not start behind the position or rotation of the controller
			//	because of the small offset between the root of the controller model and the actual
			//	point of the laser.
			controller.LaserPointer.StartPoint = controller.Transform.position;
			
			if ( controller.HoveredObject != null )
			{
				controller.LaserPointer.EndPoint = controller.EventData.pointerCurrentRaycast.worldPosition;
			}
			else
			{
				controller.LaserPointer.EndPoint = controller.Transform.position + controller.Transform.forward * maximumInputDistance;
			}
		}

		/// <summary>
		/// The press color moves each channel: values below 0.5 become value × 1.25 + 0.2, and
		/// others are divided by 1.5. For example, red 0.2 becomes 0.45 and red 0.9 becomes 0.6.
		/// The base color is saved first so OnPointerUp can restore it.
		/// </summary>
		private void OnPointerDown( JalvirelVRControllerData controller )
		{
			var eventData = controller.EventData;
			
			// search for the control that will receive the press
			JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IPointerDownHandler>( eventData.pointerPress, eventData, ExecuteEvents.pointerDownHandler );
			
			// Update the laser pointer to show that it's pressing down
			if ( ShowLaserPointerVisuals )
			{
				_laserPointerBaseColor = controller.LaserPointer.color;
				Color nextColor = new Color( _laserPointerBaseColor.r < .5 ? _laserPointerBaseColor.r * 1.25f + 0.2f : _laserPointerBaseColor.r / 1.5f, _laserPointerBaseColor.g < .5 ? _laserPointerBaseColor.g * 1.25f + 0.2f : _laserPointerBaseColor.g / 1.5f, _laserPointerBaseColor.b < .5 ? _laserPointerBaseColor.b * 1.25f + 0.2f : _laserPointerBaseColor.b / 1.5f );
				controller.LaserPointer.color = nextColor;
			}
		}
		
		/// <summary>
		/// The drag target is the object an IInitializePotentialDragHandler search returns or,
		/// failing that, the nearest parent with an IDragHandler. If neither is found, pointerDrag
		/// becomes null and no drag starts.
		/// </summary>
		private void OnInitializePotentialDragAndBeginDrag( JalvirelVRControllerData controller )
		{
			var eventData = controller.EventData;

			if ( eventData.pointerPress == null ) {
				return;
			}

			GameObject newPressed = JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IInitializePotentialDragHandler>( eventData.pointerPress, eventData, ExecuteEvents.initializePotentialDrag );
			if ( newPressed == null ) { // didnt find a press handler
				// Try to find a generic IDragHandler handler
				var dragHandler = eventData.pointerPress.GetComponentInParent<IDragHandler>();
				if ( dragHandler != null ) {
					newPressed = ( dragHandler as Component ).gameObject;
				}
			}
			
			// Only do the rest if it's meant to be the pointer drag object
			eventData.pointerDrag = newPressed;

			if ( newPressed != null )
			{
				eventData.dragging = true;
				// The drag start is recorded as the current 3D drag position and camera rotation,
				// so the first OnPointerDrag3D has a previous value to compare against.
				eventData.GetCustomVREventData<JalvirelVRControllerEventData>().ResetDrag( Get3DDragPositionForEventData( eventData ), GetDragRotation( eventData ) );
				JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IBeginDragHandler>( eventData.pointerPress, eventData, ExecuteEvents.beginDragHandler );
			}
		}
		
		/// <summary>
		/// Moves the current 3D position and rotation into the previous slots before computing new
		/// ones, so drag handlers can read both and work out the movement.
		/// </summary>
		private void OnPointerDrag3D( JalvirelVRControllerData controller )
		{
			var eventData = controller.EventData;
			
			Vector3 nextDragPosition = Get3DDragPositionForEventData( eventData );
			Quaternion nextRotation = GetDragRotation( eventData );
			
			var vrEventData = eventData.GetCustomVREventData<JalvirelVRControllerEventData>();
			vrEventData.PreviousDragPosition3D = vrEventData.DragPosition3D;
			vrEventData.DragPosition3D = nextDragPosition;

			vrEventData.PreviousDragRotation = vrEventData.DragRotation;
			vrEventData.DragRotation = nextRotation;
			
			JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IDragHandler>( eventData.pointerDrag, eventData, ExecuteEvents.dragHandler );
		}
		
		/// <summary>
		/// Uses the press raycast's screen position and distance but the camera's current pose, so
		/// the point follows the controller at the depth of the original press. For sphere caster
		/// presses, (x, y, distance) is transformed as a local point of the camera instead of being
		/// unprojected.
		/// </summary>
		private Vector3 Get3DDragPositionForEventData( JalvirelEventData eventData )
		{
			float dragDistance = eventData.pointerPressRaycast.distance;
			Vector3 objectPosition = eventData.pointerPressRaycast.screenPosition;
			objectPosition.z = dragDistance;
			
			if ( eventData.pointerPressRaycast.module is Spherecaster )
			{
				Vector3 targetPos = new Vector3( objectPosition.x, objectPosition.y, dragDistance );
				return ControllerCamera.transform.TransformPoint( targetPos );
			}
			else
			{
				return ControllerCamera.ScreenToWorldPoint( objectPosition );
			}
		}
		
		/// <summary>
		/// Returns the shared camera's rotation, which at this point matches the forward of the
		/// hand being processed.
		/// </summary>
		private Quaternion GetDragRotation( JalvirelEventData eventData )
		{
			return ControllerCamera.transform.rotation;
		}

		/// <summary>
		/// Consecutive releases on the same lastPress object within 0.3 seconds raise clickCount;
		/// for example, releases at 1.0 and 1.2 give 2. A release on a different object resets the
		/// count to 1 and leaves clickTime unchanged.
		/// </summary>
		private void OnPointerClick( JalvirelVRControllerData controller )
		{
			var eventData = controller.EventData;
			
			{
				// This part doing the click handling
				// see if we clicked on the same object we pressed down on earlier
				// if so, we consider this a "click"
				float time = Time.unscaledTime;
				if ( eventData.pointerPress == eventData.lastPress )
				{
					float diffTime = time - eventData.clickTime;
					if ( diffTime < 0.3f )
					{
						++eventData.clickCount;
					}
					else
					{
						eventData.clickCount = 1;
					}

					eventData.clickTime = time;
				}
				else
				{
					eventData.clickCount = 1;
				}
				
				// Send the click event
				JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IPointerClickHandler>(eventData.pointerPress, eventData, ExecuteEvents.pointerClickHandler );
			}
		}
		
		/// <summary>
		/// EndDrag is sent only when a press target exists and a drag was running, and the 3D drag
		/// data is then zeroed. dragging and pointerDrag are cleared in every case, and the laser
		/// color is restored from the shared base color.
		/// </summary>
		private void OnPointerUp( JalvirelVRControllerData controller )
		{
			var eventData = controller.EventData;
			
			// Send the pointer up event
			JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IPointerUpHandler>( eventData.pointerPress, eventData, ExecuteEvents.pointerUpHandler );
			
			if ( eventData.pointerPress != null && eventData.dragging )
			{
				JalvirelInputManager.ExecuteHierarchyAndSendInputEventToListeners<IEndDragHandler>( eventData.pointerPress, eventData, ExecuteEvents.endDragHandler );
				// Clear out the helper vars for dragging
				var vrEventData = eventData.GetCustomVREventData<JalvirelVRControllerEventData>();
				vrEventData.ResetDrag( Vector3.zero, default(Quaternion) );
			}
			// dragging has ended
			eventData.dragging = false;
			eventData.pointerDrag = null;
			
			// Reset the laser pointer visuals now that it's not pressed
			if ( ShowLaserPointerVisuals )
			{
				controller.LaserPointer.color = _laserPointerBaseColor;
			}
		}

		/// <summary>
		/// The primary cursor shows only when the hovered object has a click receiver, and it is
		/// hidden otherwise. The secondary cursor shows only when the primary is inactive and the
		/// hovered object carries secondaryCursorTag. A cursor that exists while its use flag is
		/// off is kept hidden.
		/// </summary>
		private void UpdateCursor( JalvirelVRControllerData controller )
		{
			if ( controller == null )
			{
				return;
			}

			if ( usePrimaryCursor && controller.Cursor != null )
			{
				// See if we're hovering over something that accepts input
				GameObject reciever = controller.EventData.pointerEnter.FindEventReceiverForGameObject<IPointerClickHandler>();
				controller.Cursor.GetComponent<JalvirelHoverCursor>().ShowCursor( reciever, null );

				if ( reciever != null )
				{
					JalvirelInputManager.SetCursorPositionFromLookData( controller.Cursor, controller.EventData );
				}
				else
				{
					controller.Cursor.gameObject.SetActive( false );
				}
			}
			else if ( controller.Cursor != null )
			{
				controller.Cursor.gameObject.SetActive( false );
			}
			
			// Secondary cursor handling
			if ( useSecondaryCursor && controller.SecondaryCursor != null )
			{
				// Only send to the secondary cursor if there's nothing under the primary cursor
				if ( ( controller.Cursor != null && controller.Cursor.gameObject.activeSelf ) || !controller.EventData.pointerEnter.HasTag( secondaryCursorTag ) )
				{
					controller.SecondaryCursor.gameObject.SetActive( false );
				}
				else
				{
					JalvirelInputManager.SetCursorPositionFromLookData( controller.SecondaryCursor, controller.EventData );
				}
			}
			else if ( controller.SecondaryCursor != null )
			{
				controller.SecondaryCursor.gameObject.SetActive( false );
			}
		}
		
		// Put this here because it's same as the default logic, but raycaster stuff is virtualized for controller-based input
		public void ClearSelection()
		{
			// The bool cast uses UnityEngine.Object's implicit conversion, so a destroyed
			// selection also counts as no selection.
			if ( (bool)eventSystem.currentSelectedGameObject ) {
				eventSystem.SetSelectedGameObject( null );
			}
		}

		private void Select( GameObject go )
		{
			ClearSelection();

			// GetEventHandler searches the object and its parents for an ISelectHandler; the old
			// selection is cleared even when no handler is found.
			if ( (bool)ExecuteEvents.GetEventHandler<ISelectHandler>( go ) )
				eventSystem.SetSelectedGameObject( go );
		}

		/// <summary>
		/// Each query re-reads the hand's click button, so down, hold and up are tested separately
		/// within the same frame.
		/// </summary>
		bool HasPointerUp( JalvirelVRControllerData controller )
		{
			var state = CheckClickEventButton( controller );
			return state.ContainsValue( VirtualButton.ButtonState.OnRelease );
		}

		bool HasPointerDown( JalvirelVRControllerData controller )
		{
			var state = CheckClickEventButton( controller );
			return state.ContainsValue( VirtualButton.ButtonState.OnPress );
		}
		
		bool HasPointerHold( JalvirelVRControllerData controller )
		{
			var state = CheckClickEventButton( controller );
			return state.ContainsValue( VirtualButton.ButtonState.Pressed );
		}
		
		/// <summary>
		/// Picks the button by hand: the right hand reads the right click button, and any other
		/// hand value reads the left one.
		/// </summary>
		VirtualButton.ButtonState CheckClickEventButton( JalvirelVRControllerData controller )
		{
			// This makes sure we only relay input from the main controller
			if ( controller.Hand == JalvirelVRControllerEventData.Hand.Right )
			{
				return RightClickEventButton.State;
			}
			else
			{
				return LeftClickEventButton.State;
			}
		}

		/// <summary>
		/// Sends updateSelected to the current selection each Process call and reports whether a
		/// handler used the event; Process does not use the result.
		/// </summary>
		private bool SendUpdateEventToSelectedObject()
		{
			if ( eventSystem.currentSelectedGameObject == null )
			{
				return false;
			}

			var data = GetBaseEventData();
			ExecuteEvents.Execute( eventSystem.currentSelectedGameObject, data, ExecuteEvents.updateSelectedHandler );
			return data.used;
		}

		private void InitializeControllers( JalvirelVRControllerData controller )
		{
			// Only SteamVR data is refreshed: each frame the device handle is fetched from the
			// tracked object's index, or cleared when the controller is missing or has no index.
			// Other controller data is left as it is.
			if ( controller is JalvirelViveControllerData )
			{
				JalvirelViveControllerData vive = ( controller as JalvirelViveControllerData );
				if ( vive.Controller != null && vive.Controller.index != SteamVR_TrackedObject.EIndex.None )
				{
					vive.Device = SteamVR_Controller.Input( (int)vive.Controller.index );
				}
				else
				{
					vive.Device = null;
				}
			}
		}
		
		/// <summary>
		/// With toOn left null this flips the Laser component's enabled flag. It switches the
		/// component only, whereas ShowLaserPointerVisuals activates or deactivates the whole
		/// pointer object.
		/// </summary>
		private void ToggleLaserPointer( JalvirelVRControllerData controller, bool? toOn = null )
		{
			if ( controller.LaserPointer == null )
			{
				return;
			}
			if ( toOn == null )
			{
				toOn = !controller.LaserPointer.enabled;
			}
			controller.LaserPointer.enabled = toOn.Value;
		}
		
		#endregion Private Methods
		
		#region Public Methods

		/// <summary>
		/// The order per hand matters: the camera is moved, then the laser, then the raycast and
		/// events, then hover and the cursor. The left hand is done in full before the right,
		/// because the shared camera is moved again for the right hand.
		/// </summary>
		public override void Process()
		{
			// Send a render calculation update to any UI that requires it
			OnBeforeProcess( ControllerCamera );
			
			// Set up the available steamvr controllers
			InitializeControllers( leftHandController );
			InitializeControllers( rightHandController );
			
			SendUpdateEventToSelectedObject();

			// Set the position of the event camera
			if ( clickWithLaserPointers || clickDirectlyWithControllers )
			{
				// Only do raycasting if we're going to receive laser pointer events
				UpdateFakeEventCameraPosition( leftHandController );
			}
			if ( showLaserPointerVisuals )
			{
				UpdateLaserPointerPosition( leftHandController );
			}
			
			// Send events
			UpdateControllerPointerEventData( leftHandController );
			// Passes this frame's stored hover to the base exit and enter handling; the same
			// happens for the right hand below.
			HandlePointerExitAndEnter( leftHandController.EventData, leftHandController.HoveredObject );
			UpdateCursor( leftHandController );
			
			if ( clickWithLaserPointers || clickDirectlyWithControllers )
			{
				UpdateFakeEventCameraPosition( rightHandController );
			}
			if ( showLaserPointerVisuals )
			{
				UpdateLaserPointerPosition( rightHandController );
			}
			UpdateControllerPointerEventData( rightHandController );

			HandlePointerExitAndEnter( rightHandController.EventData, rightHandController.HoveredObject );
			UpdateCursor( rightHandController );

			OnAfterProcess();
		}

		#endregion Public Methods
		
	}
	#endregion Vive Controller Additions
}
