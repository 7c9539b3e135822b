/*
 * Lets the user draw freehand or straight markup lines with the right controller trigger, and
 * erase them. A trigger press creates a line object through a create action and sets up its
 * LineRenderer. Update then extends or reshapes that current line each frame. On release, the
 * collected local-space vertices become a collider mesh, the line state is recorded, and
 * currentLine is cleared. In erase mode, press and release only switch the LinesEraser on and off.
 * When mainMenu is false, OnEnable and OnDisable call Equip and Unequip, which swap the trigger
 * button with the controller's right-click button and show or hide the controller UI.
 */
using Jalvirel.Serialization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using System;

namespace Jalvirel.VR.Tools
{
	public class JalvirelLinesWidget : JalvirelComponent, IImerseCreatorToolUI
	{
		/// <summary>
		/// Equip shows only the first panel; Unequip hides every panel in the array.
		/// </summary>
		public RectTransform[] mainMenuUIPanels = new RectTransform[1];

		private enum MarkupState
		{
			Draw = 0,
			Erase = 1,
			Straight = 2
		}

		public Transform JalvirelCreatorContainer;
		public GameObject RightControllerItems;
		public LinesRightControllerUI RightControllerUI;
		public GameObject LeftControllerUI;
		public GameObject MainMenuUI;
		/// <summary>
		/// Saved by SetToEraser so that SetFromEraser can return to the mode used before erasing.
		/// </summary>
		private MarkupState previousState;

		public Transform drawTarget;
		public GameObject colorTarget;
		public GameObject linePrefab;
		private GameObject currentLine;
		/// <summary>
		/// Number of positions set so far on the current line's LineRenderer.
		/// </summary>
		private int vertexCount;
		/// <summary>
		/// Points in the current line's local space; they are handed to CreateMesh and
		/// RecordLinesState on release.
		/// </summary>
		private List<Vector3> vertices;
		/// <summary>
		/// In draw mode this is the world position of the last point added; in straight mode, after
		/// Update, it holds the local-space end point that TriggerUnclick appends.
		/// </summary>
		private Vector3 lastPos = new Vector3(0.0f, 0.0f, 0.0f);
		public LinesEraser eraser;

		private JalvirelAction.CreateOrDestroy createAction = new JalvirelAction.CreateOrDestroy();

		private MarkupState markupState = MarkupState.Draw;

		/// <summary>
		/// World position where the current line began; straight-edge snapping measures against it.
		/// </summary>
		private Vector3 startPos = new Vector3(0.0f, 0.0f, 0.0f);
		/// <summary>
		/// Distance in world units within which the straight-line end snaps onto an axis through
		/// startPos.
		/// </summary>
		public float snapDistace = 0.05f;

		#region EquipEnableDisableSwicthBehaviour
		/// <summary>
		/// When true, enabling or disabling the component neither equips nor unequips.
		/// </summary>
		public bool mainMenu = true;
		// Use this for initialization
		void Start()
		{
			Setup();
		}

		void OnEnable()
		{
			if(mainMenu == false)
			{
				Equip();
			}
		}

		void OnDisable()
		{
			if(mainMenu == false)
			{
				Unequip();
			}
		}

		/// <summary>
		/// Binds the right Oculus Touch front trigger and the right Vive bottom trigger to one
		/// virtual button, under the name that TriggerButton searches for.
		/// </summary>
		VirtualButton getDefaultTriggerButton()
		{
			VirtualButton button = new VirtualButton("Lines Trigger (Built-In)");

			OculusTouchUserInput rightTouchBefore = new OculusTouchUserInput( UserInput.Controller.Right, OculusTouchUserInput.TouchButton.FrontTrigger );
			button.AddUserInput(rightTouchBefore);

			ViveControllerUserInput rightViveController = new ViveControllerUserInput( UserInput.Controller.Right, ViveControllerUserInput.ViveButton.BottomTrigger);
			button.AddUserInput(rightViveController);

			return button;
		}
		
		/// <summary>
		/// Finds the button by name in the module's managed list, creating and adding the default
		/// on first access so later reads get that same instance; returns null when no module
		/// exists.
		/// </summary>
		public VirtualButton TriggerButton
		{
			get{
				if(JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance == null) return null;

				VirtualButton lines =   JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons
										.FirstOrDefault( b => b.Name == "Lines Trigger (Built-In)" );

				if(lines == null)
				{
					lines = getDefaultTriggerButton();

					JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ManagedVirtualButtons.Add(lines);
				}

				return lines;
			}
		}
		
		/// <summary>
		/// Hooks press to TriggerClick and release to TriggerUnclick; Setup, Equip and Unequip each
		/// call this.
		/// </summary>
		void SetUpVirtualButtons()
		{
			TriggerButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnPress).Register(new GenericDelegate(TriggerClick), 0);
			TriggerButton.GetCallbackEventForButtonState(VirtualButton.ButtonState.OnRelease).Register(new GenericDelegate(TriggerUnclick), 0);

		}

		//Called on Start, before Equip, this function sets up persistant UI and persistant Input elements
		void Setup()
		{
			///Setup Input Buttons
			if(JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
			{
				SetUpVirtualButtons();
			}

			//Setup UI
			JalvirelVRUtils.AttachToVRController(RightControllerItems.transform, VRControllerHand.Right, Vector3.zero, Quaternion.identity);
			JalvirelVRUtils.AttachToVRController(LeftControllerUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity);
			JalvirelVRUtils.AttachToVRController(MainMenuUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity);
			// Starts in draw mode and brings the right-controller UI into line with it.
			SetToDraw();

			//Setup Actions for Shapes
			createAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Create;
		}

		//Equip should be called anytime this functionality gets turned on, either by
		//selecting it from the intial menu, or by hitting a toggle button
		public void Equip()
		{
			///Equip Input Buttons
			if(JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
			{
				SetUpVirtualButtons();

				// While equipped, the trigger draws and the controller's right-click button is
				// turned off.
				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(TriggerButton, true);
				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.RightClickEventButton, false);
			}

			///Equip UI
			RightControllerItems.SetActive(true);
			LeftControllerUI.SetActive (true);
			mainMenuUIPanels[0].gameObject.SetActive(true);
		}

		//Unquip should be called anytime this functionality gets turned off, either by
		//selecting it from the list of simulations by hitting a toggle button
		public void Unequip()
		{
			///Unequip Input Buttons
			if(JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance != null)
			{
				SetUpVirtualButtons();

				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(TriggerButton, false);

				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.RightClickEventButton, true);
			}

			///Unequip UI
			RightControllerItems.SetActive(false);
			LeftControllerUI.SetActive (false);

			foreach(RectTransform panel in mainMenuUIPanels)
			{
				panel.gameObject.SetActive (false);
			}



		}
		#endregion

		#region HandleInput
		void Update()
		{


			switch (markupState)
			{
			case(MarkupState.Draw):
				// A point is added only after the target moves at least 0.01 from the last point;
				// at 0.004 per frame that is about every third frame.
				if (Vector3.Distance(drawTarget.position, lastPos) >= 0.01f)
				{
					if (currentLine != null)
					{
						LineRenderer lr = currentLine.GetComponent<LineRenderer>();
						vertexCount += 1;
						lr.numPositions = vertexCount;
						lastPos = drawTarget.position;
						lastPos = new Vector3(lastPos.x, lastPos.y, lastPos.z);
						// Stored in the line object's local space, in line with the zero-offset
						// first point set in TriggerClick.
						Vector3 localPos = currentLine.transform.InverseTransformPoint(lastPos);
						lr.SetPosition(vertexCount - 1, localPos);
						vertices.Add(localPos);
					}
				}
				break;
			case (MarkupState.Erase):
				break;
			case (MarkupState.Straight):
				if (currentLine != null)
				{
					LineRenderer lr = currentLine.GetComponent<LineRenderer>();
					Vector3 targetPosition = drawTarget.position;
					// Checks distance in the XY plane, then XZ, then YZ; the first one under
					// snapDistace pins those two coordinates to startPos. Example: start (0,0,0)
					// and target (0.02,0.03,0.5) give an XY distance of about 0.036, under 0.05,
					// so the end becomes (0,0,0.5), a line along Z.
					if (Mathf.Sqrt(Mathf.Pow(targetPosition.x - startPos.x, 2) + Mathf.Pow(targetPosition.y - startPos.y, 2)) < snapDistace)
					{
						targetPosition.x = startPos.x;
						targetPosition.y = startPos.y;
						RightControllerUI.StraightLocked();
					} else if (Mathf.Sqrt(Mathf.Pow(targetPosition.x - startPos.x, 2) + Mathf.Pow(targetPosition.z - startPos.z, 2)) < snapDistace)
					{
						targetPosition.x = startPos.x;
						targetPosition.z = startPos.z;
						RightControllerUI.StraightLocked();
					} else if (Mathf.Sqrt(Mathf.Pow(targetPosition.y - startPos.y, 2) + Mathf.Pow(targetPosition.z - startPos.z, 2)) < snapDistace)
					{
						targetPosition.y = startPos.y;
						targetPosition.z = startPos.z;
						RightControllerUI.StraightLocked();
					} else
					{
						RightControllerUI.StraightUnlocked();
					}
					// The end point goes into local space, is written to index 1, and stays in
					// lastPos for TriggerUnclick.
					lastPos = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z);
					lastPos = currentLine.transform.InverseTransformPoint(lastPos);
					lr.SetPosition(1, lastPos);
				}
				break;
			default:
				Debug.Log("Markup in unknown state");
				break;
			}
		}

		void TriggerClick()
		{
			// Alpha is forced to 1 so the line takes the swatch's color fully opaque.
			Color color = colorTarget.GetComponent<Renderer>().material.color;
			color.a = 1.0f;
			switch (markupState)
			{
			case (MarkupState.Draw):
				Vector3 targetPosition = drawTarget.position;
				lastPos = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z);
				currentLine = CreateLine(linePrefab, new Vector3(lastPos.x, lastPos.y, lastPos.z), Quaternion.identity);
				// A freehand line starts with one point; vertices begins with the local origin to
				// match it.
				vertexCount = 1;
				LineRenderer lr = currentLine.GetComponent<LineRenderer>();
				lr.numPositions = vertexCount;
				lr.SetPosition(0, lastPos - currentLine.transform.position);
				lr.startColor = color;
				lr.endColor = color;
				startPos = lastPos;
				vertices = new List<Vector3>();
				vertices.Add(new Vector3(0.0f, 0.0f, 0.0f));
				break;
			case (MarkupState.Erase):
				eraser.SetOn();
				break;
			case (MarkupState.Straight):
				targetPosition = drawTarget.position;
				lastPos = new Vector3(targetPosition.x, targetPosition.y, targetPosition.z);
				currentLine = CreateLine(linePrefab, new Vector3(lastPos.x, lastPos.y, lastPos.z), Quaternion.identity);
				// A straight line has two positions from the start; Update rewrites index 1 every
				// frame.
				vertexCount = 2;
				lr = currentLine.GetComponent<LineRenderer>();
				lr.numPositions = vertexCount;
				lr.SetPosition(0, lastPos - currentLine.transform.position);
				lr.startColor = color;
				lr.endColor = color;
				RightControllerUI.StraightUnlocked();
				startPos = lastPos;
				vertices = new List<Vector3>();
				vertices.Add(new Vector3(0.0f, 0.0f, 0.0f));
				break;
			default:
				Debug.Log("Markup in unknown state");
				break;
			}
		}

		void TriggerUnclick()
		{
			switch (markupState)
			{
			case (MarkupState.Draw):
				if (currentLine != null)
				{
					// Builds the collider from the collected points and records the line; clearing
					// currentLine stops Update from extending it.
					currentLine.GetComponent<TaggerMarkupLineCollider>().CreateMesh(vertices);
					
					Serialization.SerializationUtils.RecordLinesState(currentLine, vertices, currentLine.GetComponent<LineRenderer>().startColor);
					currentLine = null;
				}
				startPos = new Vector3(0.0f, 0.0f, 0.0f);
				break;
			case (MarkupState.Erase):
				eraser.SetOff();
				break;
			case (MarkupState.Straight):
				if (currentLine != null)
				{
					// A straight line holds only the origin until release; adding the local end
					// point here gives it two points.
					vertices.Add(lastPos);
					currentLine.GetComponent<TaggerMarkupLineCollider>().CreateMesh(vertices);
					Serialization.SerializationUtils.RecordLinesState(currentLine, vertices, currentLine.GetComponent<LineRenderer>().startColor);
					currentLine = null;
				}
				startPos = new Vector3(0.0f, 0.0f, 0.0f);
				RightControllerUI.StraightUnlocked();
				break;
			default:
				Debug.Log("Markup in unknown state");
				break;
			}
		}
		#endregion

		/// <summary>
		/// Makes the prefab the single object to create and writes the position and rotation onto
		/// the prefab's own transform, which serves as the target. The parent is set only when a
		/// container is assigned. Returns the first created object.
		/// </summary>
		private GameObject CreateLine(GameObject prefab, Vector3 position, Quaternion rotation)
		{
			createAction.PrefabCollection = new GameObjectCollection { SingleObject = prefab };
			createAction.targetTransform = prefab.transform;
			if (JalvirelCreatorContainer != null)
			{
				createAction.parentTransform = JalvirelCreatorContainer;
			}
			createAction.targetTransform.position = new Vector3(position.x, position.y, position.z);
			createAction.targetTransform.rotation = new Quaternion(rotation.x, rotation.y, rotation.z, rotation.w);

			return createAction.PerformCreateAction()[0];
		}

		public void SetToEraser()
		{
			// TriggerUnclick must run before the mode changes, so that a line in progress is
			// finished under its own mode; called after the change, it would only switch the
			// eraser off.
			previousState = markupState;
			TriggerUnclick();//fixes incomplete lines from being created...sometimes?
			markupState = MarkupState.Erase;
			RightControllerUI.SetToEraser();
		}

		public void SetFromEraser()
		{
			// Restores the mode saved by SetToEraser.
			markupState = previousState;					
		}

		public void SetToDraw()
		{
			markupState = MarkupState.Draw;	
			RightControllerUI.SetToDraw();
		}

		public void SetToStraightEdge()
		{
			markupState = MarkupState.Straight;
			RightControllerUI.SetToStraightEdge();
		}

		public void EnableUIInteraction()
		{
			// Hides the tool UI and hands the right-click button back in place of the trigger, so
			// the controller works on UI; DisableUIInteraction reverses all three steps.
			RightControllerUI.gameObject.SetActive(false);

			if(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance != null)
			{
				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.RightClickEventButton, true);
				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(TriggerButton, false);
			}
		}

		public void DisableUIInteraction()
		{
			
			RightControllerUI.gameObject.SetActive(true);

			if(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance != null)
			{
				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.RightClickEventButton, false);
				JalvirelInputModule<JalvirelVirtualButtonInputModule>.Instance.ToggleVirtualButton(TriggerButton, true);
			}
		}

		public RectTransform[] GetPanels()
		{
			return mainMenuUIPanels;
		}
	}
}
