/*
 * Gives a selected piece move, scale and rotate handles and records each change as an action.
 * SetTarget hands the piece to all 24 gizmos. Each Update then fits an anchor box to the piece and
 * places the 6 position, 6 scale and 12 rotation anchors around it. Idle gizmos snap to their
 * anchors, while a dragged gizmo's motion becomes a new position, scale or rotation for the piece.
 * Each drag also rewrites the matching action data and rebuilds the JalvirelAction that GetActions
 * returns. ShapesUI switches between a main menu panel and a settings panel.
 */
using UnityEngine;
using System.Collections.Generic;
using XInputDotNetPure;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalvirel;

namespace Jalvirel.VR.Tools
{
    public class ShapesTransformBox : MonoBehaviour, IActionOriginator
    {
        /// <summary>
        /// The piece being edited. It is null until SetTarget is called, and while it is null
        /// Update only hides the gizmos.
        /// </summary>
        Transform target;
        /// <summary>
        /// Both are read from the piece in SetTarget. The ShapableObject supplies AspectRatio for
        /// anchor placement, and the material's texture scale follows scale drags.
        /// </summary>
        ShapableObject targetObject;
        Material targetMaterial;
        /// <summary>
        /// GizmoAnchorBox is repositioned every frame to stand in for the piece's bounds. When
        /// ScalingObject is set, its scale multiplies the piece's scale to size that box.
        /// </summary>
        public Transform GizmoAnchorBox, Gizmos, ScalingObject;
        public Transform GizmoAnchorPositionXRight, GizmoAnchorPositionXLeft, GizmoAnchorPositionYUp, GizmoAnchorPositionYDown, GizmoAnchorPositionZForward, GizmoAnchorPositionZBackward;
        public Transform GizmoAnchorScaleXRight, GizmoAnchorScaleXLeft, GizmoAnchorScaleYUp, GizmoAnchorScaleYDown, GizmoAnchorScaleZForward, GizmoAnchorScaleZBackward;
        public Transform GizmoAnchorRotationXTopFront, GizmoAnchorRotationXBottomFront, GizmoAnchorRotationXTopBack, GizmoAnchorRotationXBottomBack;
        public Transform GizmoAnchorRotationYRightFront, GizmoAnchorRotationYLeftFront, GizmoAnchorRotationYRightBack, GizmoAnchorRotationYLeftBack;
        public Transform GizmoAnchorRotationZTopRight, GizmoAnchorRotationZBottomRight, GizmoAnchorRotationZTopLeft, GizmoAnchorRotationZBottomLeft;
        public Gizmo PositionGizmoXRight, PositionGizmoXLeft, PositionGizmoYUp, PositionGizmoYDown, PositionGizmoZForward, PositionGizmoZBackward;
        public Gizmo ScaleGizmoXRight, ScaleGizmoXLeft, ScaleGizmoYUp, ScaleGizmoYDown, ScaleGizmoZForward, ScaleGizmoZBackward;
        public Gizmo RotationGizmoXTopFront, RotationGizmoXBottomFront, RotationGizmoXTopBack, RotationGizmoXBottomBack;
        public Gizmo RotationGizmoYRightFront, RotationGizmoYLeftFront, RotationGizmoYRightBack, RotationGizmoYLeftBack;
        public Gizmo RotationGizmoZTopRight, RotationGizmoZBottomRight, RotationGizmoZTopLeft, RotationGizmoZBottomLeft;

        /// <summary>
        /// Each action is rebuilt from its data object on every dragged frame, so it holds the
        /// latest drag result. GetActions fills any action still null with an empty one.
        /// </summary>
        JalvirelAction MoveAction, RotateAction, ScaleAction;
        JalvirelAction.MoveRotateScale MoveActionData = new JalvirelAction.MoveRotateScale();
        JalvirelAction.MoveRotateScale RotateActionData = new JalvirelAction.MoveRotateScale();
        JalvirelAction.MoveRotateScale ScaleActionData = new JalvirelAction.MoveRotateScale();

        /// <summary>
        /// Distances in world units, along the box axes, that each kind of anchor sits beyond its
        /// box face or edge. Position handles sit furthest out.
        /// </summary>
        float PositionGizmoOffset = 0.2f;
        float ScaleGizmoOffset = .075f;
        float RotationGizmoOffset = .075f;

        /// <summary>
        /// Scratch values in the piece's local space. Each gizmo update overwrites them, so they
        /// only mean something within one update call.
        /// </summary>
        Vector3 localGizmoPosition, lastLocalGizmoPosition, localGizmoInteractionPoint, localTargetInteractionPoint;

        /// <summary>
        /// Helper transform used to compose the rotation stored in the rotate action without
        /// turning the piece itself.
        /// </summary>
        public GameObject tempObject;
        public float MinimumPositionMovement = 0.2f;
        public float MinimumRotationMovement = 0.2f;
        public float MinimumScaleMovement = 0.2f;


        /// <summary>
        /// Points the move data at the current piece as a direct, position-only set and wraps it in
        /// a new action. Callers write positionParameter first.
        /// </summary>
        void setupMoveAction()
        {
            MoveActionData.targetType = JalvirelAction.TargetType.SingleObject;
            MoveActionData.MoveRotateScaleTargets = new TransformCollection()
            {
                SingleObject = target
            };
            MoveActionData.changeType = JalvirelAction.MoveRotateScale.ChangeType.SetDirectly;
            MoveActionData.changePosition = true;
            MoveActionData.changeRotation = false;
            MoveActionData.changeScale = false;

            MoveAction = new JalvirelAction(MoveActionData);
        }

        /// <summary>
        /// Same as the move setup, but for rotation only. rotationParameter is written before the
        /// call.
        /// </summary>
        void setupRotateAction()
        {
            RotateActionData.targetType = JalvirelAction.TargetType.SingleObject;
            RotateActionData.MoveRotateScaleTargets = new TransformCollection()
            {
                SingleObject = target
            };
            RotateActionData.changeType = JalvirelAction.MoveRotateScale.ChangeType.SetDirectly;
            RotateActionData.changePosition = false;
            RotateActionData.changeRotation = true;
            RotateActionData.changeScale = false;

            RotateAction = new JalvirelAction(RotateActionData);

        }

        /// <summary>
        /// Scale data changes position as well as scale, because a scale drag also shifts the
        /// piece's centre. Both parameters are written before the call.
        /// </summary>
        void setupScaleAction()
        {
            ScaleActionData.targetType = JalvirelAction.TargetType.SingleObject;
            ScaleActionData.MoveRotateScaleTargets = new TransformCollection()
            {
                SingleObject = target
            };
            ScaleActionData.changeType = JalvirelAction.MoveRotateScale.ChangeType.SetDirectly;
            ScaleActionData.changePosition = true;
            ScaleActionData.changeRotation = false;
            ScaleActionData.changeScale = true;

            ScaleAction = new JalvirelAction(ScaleActionData);
        }

        void Update()
        {
			// if we have a target then configure gizmos and show them
			if (target) {
				ShowGizmos(true);
				// Anchors are placed from the box, and idle gizmos snap to anchors. So each frame
				// updates the box, then the anchors, then the gizmos.
				UpdateGizmoAnchorBoxPosition ();
				UpdateAnchorPositions ();
				UpdateGizmos ();
			}
			// else hide all gizmos
			else {
				ShowGizmos (false);
			}
        }

		/// <summary>
		/// Lazily fills any action never set up with an empty one, so the list never holds null.
		/// The order is always move, rotate, scale.
		/// </summary>
		public IEnumerable<JalvirelAction> GetActions() {
			if (MoveAction == null)
				MoveAction = new JalvirelAction ();
			if (ScaleAction == null)
				ScaleAction = new JalvirelAction ();
			if (RotateAction == null)
				RotateAction = new JalvirelAction ();

			var l = new List<JalvirelAction> () {
				MoveAction, RotateAction, ScaleAction
			};
			return l;
		}

		/// <summary>
		/// Toggles all 24 gizmo objects together, so every gizmo field must be assigned.
		/// </summary>
		void ShowGizmos(bool show)
		{
            PositionGizmoXRight.gameObject.SetActive(show);
            PositionGizmoXLeft.gameObject.SetActive(show);
            PositionGizmoYUp.gameObject.SetActive(show);
            PositionGizmoYDown.gameObject.SetActive(show);
            PositionGizmoZForward.gameObject.SetActive(show);
            PositionGizmoZBackward.gameObject.SetActive(show);

            ScaleGizmoXRight.gameObject.SetActive(show);
            ScaleGizmoXLeft.gameObject.SetActive(show);
            ScaleGizmoYUp.gameObject.SetActive(show);
            ScaleGizmoYDown.gameObject.SetActive(show);
            ScaleGizmoZForward.gameObject.SetActive(show);
            ScaleGizmoZBackward.gameObject.SetActive(show);

            RotationGizmoXTopFront.gameObject.SetActive(show);
            RotationGizmoXBottomFront.gameObject.SetActive(show);
            RotationGizmoXTopBack.gameObject.SetActive(show);
            RotationGizmoXBottomBack.gameObject.SetActive(show);
            RotationGizmoYRightFront.gameObject.SetActive(show);
            RotationGizmoYLeftFront.gameObject.SetActive(show);
            RotationGizmoYRightBack.gameObject.SetActive(show);
            RotationGizmoYLeftBack.gameObject.SetActive(show);
            RotationGizmoZTopRight.gameObject.SetActive(show);
            RotationGizmoZBottomRight.gameObject.SetActive(show);
            RotationGizmoZTopLeft.gameObject.SetActive(show);
            RotationGizmoZBottomLeft.gameObject.SetActive(show);
        }

        /// <summary>
        /// The piece must have a Renderer and a ShapableObject: the material is read here, and
        /// AspectRatio is read every frame afterwards. Renderer.material gives this renderer its
        /// own material instance, so texture-scale changes stay on this piece.
        /// </summary>
        public void SetTarget(Transform piece)
        {
            target = piece;
            targetMaterial = piece.GetComponent<Renderer>().material;
            targetObject = piece.GetComponent<ShapableObject>();

            PositionGizmoXRight.Target = piece;
            PositionGizmoXLeft.Target = piece;
            PositionGizmoYUp.Target = piece;
            PositionGizmoYDown.Target = piece;
            PositionGizmoZForward.Target = piece;
            PositionGizmoZBackward.Target = piece;

            ScaleGizmoXRight.Target = piece;
            ScaleGizmoXLeft.Target = piece;
            ScaleGizmoYUp.Target = piece;
            ScaleGizmoYDown.Target = piece;
            ScaleGizmoZForward.Target = piece;
            ScaleGizmoZBackward.Target = piece;

            RotationGizmoXTopFront.Target = piece;
            RotationGizmoXBottomFront.Target = piece;
            RotationGizmoXTopBack.Target = piece;
            RotationGizmoXBottomBack.Target = piece;
            RotationGizmoYRightFront.Target = piece;
            RotationGizmoYLeftFront.Target = piece;
            RotationGizmoYRightBack.Target = piece;
            RotationGizmoYLeftBack.Target = piece;
            RotationGizmoZTopRight.Target = piece;
            RotationGizmoZBottomRight.Target = piece;
            RotationGizmoZTopLeft.Target = piece;
            RotationGizmoZBottomLeft.Target = piece;
        }

        /// <summary>
        /// Example: ScalingObject scale (1, 2, 1) and piece scale (0.5, 0.5, 3) give a box scale of
        /// (0.5, 1, 3). Without ScalingObject, the box keeps its previous scale.
        /// </summary>
        void UpdateGizmoAnchorBoxPosition()
        {
            GizmoAnchorBox.position = target.position;

			if (ScalingObject != null) {
				Vector3 scale = ScalingObject.localScale;
				scale.Scale (target.localScale);
				GizmoAnchorBox.localScale = scale;
			}
            GizmoAnchorBox.rotation = target.rotation;
        }

        void UpdateAnchorPositions()
        {
            // These are the half extents of the box along each of its axes, stretched by the
            // piece's AspectRatio. Example: box x scale 2 and aspect x 1 give scaleX 1. The X
            // position anchors then sit 1.2 from the centre and the X scale anchors 1.075.
            float scaleX = GizmoAnchorBox.localScale.x / 2 * targetObject.AspectRatio.x;
            float scaleY = GizmoAnchorBox.localScale.y / 2 * targetObject.AspectRatio.y;
            float scaleZ = GizmoAnchorBox.localScale.z / 2 * targetObject.AspectRatio.z;

            // Position anchors sit at the centre of each face, pushed out along that face's
            // normal.
            GizmoAnchorPositionXRight.position = GizmoAnchorBox.position + (GizmoAnchorBox.right * scaleX) + (GizmoAnchorBox.right * PositionGizmoOffset);
            GizmoAnchorPositionXLeft.position = GizmoAnchorBox.position + (-GizmoAnchorBox.right * scaleX) + (-GizmoAnchorBox.right * PositionGizmoOffset);
            GizmoAnchorPositionYUp.position = GizmoAnchorBox.position + (GizmoAnchorBox.up * scaleY) + (GizmoAnchorBox.up * PositionGizmoOffset);
            GizmoAnchorPositionYDown.position = GizmoAnchorBox.position + (-GizmoAnchorBox.up * scaleY) + (-GizmoAnchorBox.up * PositionGizmoOffset);
            GizmoAnchorPositionZForward.position = GizmoAnchorBox.position + (GizmoAnchorBox.forward * scaleZ) + (GizmoAnchorBox.forward * PositionGizmoOffset);
            GizmoAnchorPositionZBackward.position = GizmoAnchorBox.position + (-GizmoAnchorBox.forward * scaleZ) + (-GizmoAnchorBox.forward * PositionGizmoOffset);

            // Scale anchors use the same face centres with a smaller offset, so they sit between
            // the face and the position anchors.
            GizmoAnchorScaleXRight.position = GizmoAnchorBox.position + (GizmoAnchorBox.right * scaleX) + (GizmoAnchorBox.right * ScaleGizmoOffset);
            GizmoAnchorScaleXLeft.position = GizmoAnchorBox.position + (-GizmoAnchorBox.right * scaleX) + (-GizmoAnchorBox.right * ScaleGizmoOffset);
            GizmoAnchorScaleYUp.position = GizmoAnchorBox.position + (GizmoAnchorBox.up * scaleY) + (GizmoAnchorBox.up * ScaleGizmoOffset);
            GizmoAnchorScaleYDown.position = GizmoAnchorBox.position + (-GizmoAnchorBox.up * scaleY) + (-GizmoAnchorBox.up * ScaleGizmoOffset);
            GizmoAnchorScaleZForward.position = GizmoAnchorBox.position + (GizmoAnchorBox.forward * scaleZ) + (GizmoAnchorBox.forward * ScaleGizmoOffset);
            GizmoAnchorScaleZBackward.position = GizmoAnchorBox.position + (-GizmoAnchorBox.forward * scaleZ) + (-GizmoAnchorBox.forward * ScaleGizmoOffset);

            // Rotation anchors sit at the middles of the box edges parallel to their rotation
            // axis, pushed out diagonally by the offset on both perpendicular axes. The X ring
            // uses the four edges parallel to the box's right axis.
            GizmoAnchorRotationXTopFront.position = GizmoAnchorBox.position + (GizmoAnchorBox.forward * scaleZ) + (GizmoAnchorBox.up * scaleY) + (GizmoAnchorBox.forward * RotationGizmoOffset) + (GizmoAnchorBox.up * RotationGizmoOffset);
            GizmoAnchorRotationXBottomFront.position = GizmoAnchorBox.position + (GizmoAnchorBox.forward * scaleZ) + (-GizmoAnchorBox.up * scaleY) + (GizmoAnchorBox.forward * RotationGizmoOffset) + (-GizmoAnchorBox.up * RotationGizmoOffset);
            GizmoAnchorRotationXTopBack.position = GizmoAnchorBox.position + (-GizmoAnchorBox.forward * scaleZ) + (GizmoAnchorBox.up * scaleY) + (-GizmoAnchorBox.forward * RotationGizmoOffset) + (GizmoAnchorBox.up * RotationGizmoOffset);
            GizmoAnchorRotationXBottomBack.position = GizmoAnchorBox.position + (-GizmoAnchorBox.forward * scaleZ) + (-GizmoAnchorBox.up * scaleY) + (-GizmoAnchorBox.forward * RotationGizmoOffset) + (-GizmoAnchorBox.up * RotationGizmoOffset);

            GizmoAnchorRotationYRightFront.position = GizmoAnchorBox.position + (GizmoAnchorBox.right * scaleX) + (GizmoAnchorBox.forward * scaleZ) + (GizmoAnchorBox.right * RotationGizmoOffset) + (GizmoAnchorBox.forward * RotationGizmoOffset);
            GizmoAnchorRotationYLeftFront.position = GizmoAnchorBox.position + (-GizmoAnchorBox.right * scaleX) + (GizmoAnchorBox.forward * scaleZ) + (-GizmoAnchorBox.right * RotationGizmoOffset) + (GizmoAnchorBox.forward * RotationGizmoOffset);
            GizmoAnchorRotationYRightBack.position = GizmoAnchorBox.position + (GizmoAnchorBox.right * scaleX) + (-GizmoAnchorBox.forward * scaleZ) + (GizmoAnchorBox.right * RotationGizmoOffset) + (-GizmoAnchorBox.forward * RotationGizmoOffset);
            GizmoAnchorRotationYLeftBack.position = GizmoAnchorBox.position + (-GizmoAnchorBox.right * scaleX) + (-GizmoAnchorBox.forward * scaleZ) + (-GizmoAnchorBox.right * RotationGizmoOffset) + (-GizmoAnchorBox.forward * RotationGizmoOffset);

            GizmoAnchorRotationZTopRight.position = GizmoAnchorBox.position + (GizmoAnchorBox.up * scaleY) + (GizmoAnchorBox.right * scaleX) + (GizmoAnchorBox.up * RotationGizmoOffset) + (GizmoAnchorBox.right * RotationGizmoOffset);
            GizmoAnchorRotationZTopLeft.position = GizmoAnchorBox.position + (GizmoAnchorBox.up * scaleY) + (-GizmoAnchorBox.right * scaleX) + (GizmoAnchorBox.up * RotationGizmoOffset) + (-GizmoAnchorBox.right * RotationGizmoOffset);
            GizmoAnchorRotationZBottomRight.position = GizmoAnchorBox.position + (-GizmoAnchorBox.up * scaleY) + (GizmoAnchorBox.right * scaleX) + (-GizmoAnchorBox.up * RotationGizmoOffset) + (GizmoAnchorBox.right * RotationGizmoOffset);
            GizmoAnchorRotationZBottomLeft.position = GizmoAnchorBox.position + (-GizmoAnchorBox.up * scaleY) + (-GizmoAnchorBox.right * scaleX) + (-GizmoAnchorBox.up * RotationGizmoOffset) + (-GizmoAnchorBox.right * RotationGizmoOffset);
        }

        public void UpdateGizmos()
        {
            // The handles on both sides of an axis share the positive axis mask. The mask only
            // keeps the drag component along that axis, and its sign follows the drag.
            UpdatePositionGizmo(PositionGizmoXRight, GizmoAnchorPositionXRight, new Vector3(1, 0, 0));
            UpdatePositionGizmo(PositionGizmoXLeft, GizmoAnchorPositionXLeft, new Vector3(1, 0, 0));
            UpdatePositionGizmo(PositionGizmoYUp, GizmoAnchorPositionYUp, new Vector3(0, 1, 0));
            UpdatePositionGizmo(PositionGizmoYDown, GizmoAnchorPositionYDown, new Vector3(0, 1, 0));
            UpdatePositionGizmo(PositionGizmoZForward, GizmoAnchorPositionZForward, new Vector3(0, 0, 1));
            UpdatePositionGizmo(PositionGizmoZBackward, GizmoAnchorPositionZBackward, new Vector3(0, 0, 1));

            // Scale masks are signed per side, so dragging either handle away from the centre
            // gives a positive component and grows the piece. On the left handle, a drag of -0.1
            // in x becomes +0.1.
            UpdateScaleGizmo(ScaleGizmoXRight, GizmoAnchorScaleXRight, new Vector3(1, 0, 0));
            UpdateScaleGizmo(ScaleGizmoXLeft, GizmoAnchorScaleXLeft, new Vector3(-1, 0, 0));
            UpdateScaleGizmo(ScaleGizmoYUp, GizmoAnchorScaleYUp, new Vector3(0, 1, 0));
            UpdateScaleGizmo(ScaleGizmoYDown, GizmoAnchorScaleYDown, new Vector3(0, -1, 0));
            UpdateScaleGizmo(ScaleGizmoZForward, GizmoAnchorScaleZForward, new Vector3(0, 0, 1));
            UpdateScaleGizmo(ScaleGizmoZBackward, GizmoAnchorScaleZBackward, new Vector3(0, 0, -1));

            // Rotation masks zero the rotation axis itself, which keeps the drag in the plane
            // perpendicular to it. X handles use (0, 1, 1).
            UpdateRotationGizmo(RotationGizmoXTopFront, GizmoAnchorRotationXTopFront, new Vector3(0, 1, 1));
            UpdateRotationGizmo(RotationGizmoXBottomFront, GizmoAnchorRotationXBottomFront, new Vector3(0, 1, 1));
            UpdateRotationGizmo(RotationGizmoXTopBack, GizmoAnchorRotationXTopBack, new Vector3(0, 1, 1));
            UpdateRotationGizmo(RotationGizmoXBottomBack, GizmoAnchorRotationXBottomBack, new Vector3(0, 1, 1));

            UpdateRotationGizmo(RotationGizmoYLeftFront, GizmoAnchorRotationYLeftFront, new Vector3(1, 0, 1));
            UpdateRotationGizmo(RotationGizmoYRightFront, GizmoAnchorRotationYRightFront, new Vector3(1, 0, 1));
            UpdateRotationGizmo(RotationGizmoYRightBack, GizmoAnchorRotationYRightBack, new Vector3(1, 0, 1));
            UpdateRotationGizmo(RotationGizmoYLeftBack, GizmoAnchorRotationYLeftBack, new Vector3(1, 0, 1));

            UpdateRotationGizmo(RotationGizmoZTopRight, GizmoAnchorRotationZTopRight, new Vector3(1, 1, 0));
            UpdateRotationGizmo(RotationGizmoZBottomRight, GizmoAnchorRotationZBottomRight, new Vector3(1, 1, 0));
            UpdateRotationGizmo(RotationGizmoZTopLeft, GizmoAnchorRotationZTopLeft, new Vector3(1, 1, 0));
            UpdateRotationGizmo(RotationGizmoZBottomLeft, GizmoAnchorRotationZBottomLeft, new Vector3(1, 1, 0));
        }

        /// <summary>
        /// While dragged, the piece moves to its drag-start point plus the gizmo's movement since
        /// drag start, restricted to one local axis. While idle, the gizmo is snapped onto its
        /// anchor.
        /// </summary>
        void UpdatePositionGizmo(Gizmo gizmo, Transform gizmoAnchor, Vector3 localAxis)
        {
            if (gizmo.Interacting)
            {
                // Working in the piece's local space makes the axis mask follow the piece's
                // rotation. All three points are re-expressed each frame through the piece's
                // current transform.
                localGizmoPosition = target.InverseTransformPoint(gizmo.LocalTransform.position);
                localGizmoInteractionPoint = target.InverseTransformPoint(gizmo.InteractionPoint);
                localTargetInteractionPoint = target.InverseTransformPoint(gizmo.TargetInteractionPoint);

                Vector3 localGizmoDiff = (localGizmoPosition - localGizmoInteractionPoint);
                // Example: local movement (0.3, 0.1, -0.2) with axis (1, 0, 0) keeps only (0.3, 0,
                // 0).
                Vector3 localGizmoDiffConstrained = Vector3.Scale(localGizmoDiff, localAxis);

                // The same point is computed again below to move the piece directly.
                MoveActionData.positionParameter = target.TransformPoint(localTargetInteractionPoint + localGizmoDiffConstrained);
                setupMoveAction();
			
				target.position = target.TransformPoint(localTargetInteractionPoint + localGizmoDiffConstrained);
                
            }
            else
            {
                gizmo.LocalTransform.position = gizmoAnchor.position;
                gizmo.LocalTransform.rotation = gizmoAnchor.rotation;
            }
        }

        /// <summary>
        /// Adds the gizmo's masked movement, converted to scale units, to the scale at drag start,
        /// and recentres the piece by half that movement. The material's texture scale is stretched
        /// alongside.
        /// </summary>
        void UpdateScaleGizmo(Gizmo gizmo, Transform gizmoAnchor, Vector3 localAxis)
        {
            if (gizmo.Interacting)
            {
                localGizmoPosition = target.InverseTransformPoint(gizmo.LocalTransform.position);
                localGizmoInteractionPoint = target.InverseTransformPoint(gizmo.InteractionPoint);
                localTargetInteractionPoint = target.InverseTransformPoint(gizmo.TargetInteractionPoint);

                Vector3 localGizmoDiff = (localGizmoPosition - localGizmoInteractionPoint);
                Vector3 localGizmoDiffConstrained = Vector3.Scale(localGizmoDiff, localAxis);
                // Multiplying by the current scale turns a local-space distance into a change of
                // scale. Example: with current and start x scale 2, a local x drag of 0.25 becomes
                // 0.5, giving a new x scale of 2.5.
                Vector3 globalGizmoDiffConstrained = Vector3.Scale(localGizmoDiffConstrained, target.localScale);


                // Each axis is clamped between 0.005 and 100, so the scale never reaches zero or a
                // negative, mirrored value.
                ScaleActionData.scaleParameter = new Vector3(Mathf.Clamp(gizmo.TargetInteractionScale.x + globalGizmoDiffConstrained.x, .005f, 100f), Mathf.Clamp(gizmo.TargetInteractionScale.y + globalGizmoDiffConstrained.y, .005f, 100f), Mathf.Clamp(gizmo.TargetInteractionScale.z + globalGizmoDiffConstrained.z, .005f, 100f));
                // Shifts the centre from the piece's drag-start point by half the masked movement,
                // signed by the gizmo's Direction.
                ScaleActionData.positionParameter = target.TransformPoint(localTargetInteractionPoint - (localGizmoDiffConstrained * .5f * gizmo.Direction));
                setupScaleAction();
				
				target.localScale = new Vector3(Mathf.Clamp(gizmo.TargetInteractionScale.x + globalGizmoDiffConstrained.x, .005f, 100f), Mathf.Clamp(gizmo.TargetInteractionScale.y + globalGizmoDiffConstrained.y, .005f, 100f), Mathf.Clamp(gizmo.TargetInteractionScale.z + globalGizmoDiffConstrained.z, .005f, 100f));
				// This runs after the new localScale is set, so TransformPoint maps through the
				// updated scale. positionParameter above used the scale from before this frame's
				// change, so reordering these lines changes the results.
				target.position = target.TransformPoint(localTargetInteractionPoint - (localGizmoDiffConstrained * .5f * gizmo.Direction));

                // Texture scale uses the unscaled local movement. The Vector3 converts to
                // mainTextureScale's Vector2, dropping z, and the block is skipped when the
                // material is missing or destroyed.
                if (targetMaterial)
                    targetMaterial.mainTextureScale = new Vector3(Mathf.Clamp(gizmo.TargetMaterialInteractionScale.x + localGizmoDiffConstrained.x, .005f, 100f), Mathf.Clamp(gizmo.TargetMaterialInteractionScale.y + localGizmoDiffConstrained.y, .005f, 100f), Mathf.Clamp(gizmo.TargetMaterialInteractionScale.z + localGizmoDiffConstrained.z, .005f, 100f));
            }
            else
            {
                gizmo.LocalTransform.position = gizmoAnchor.position;
                gizmo.LocalTransform.rotation = gizmoAnchor.rotation;
            }
        }

        /// <summary>
        /// Rotation is the turn between two vectors from the piece's drag-start point. One goes to
        /// where the gizmo was grabbed, and the other to where it is now, flattened onto the plane
        /// of the rotation axis. That turn is applied on top of the rotation at drag start, so each
        /// frame sets an absolute rotation rather than adding to the last one.
        /// </summary>
        void UpdateRotationGizmo(Gizmo gizmo, Transform gizmoAnchor, Vector3 localAxis)
        {
            if (gizmo.Interacting)
            {
                localGizmoPosition = target.InverseTransformPoint(gizmo.LocalTransform.position);

                localGizmoInteractionPoint = target.InverseTransformPoint(gizmo.InteractionPoint);

                localTargetInteractionPoint = target.InverseTransformPoint(gizmo.TargetInteractionPoint);

                Vector3 localGizmoDiff = (localGizmoPosition - localGizmoInteractionPoint);
                // Both vectors are multiplied by localScale to undo the piece's scaling, so a
                // non-uniformly scaled piece does not skew the measured angle.
                Vector3 localTargetInteractionToGizmoOriginal = Vector3.Scale(localGizmoInteractionPoint - localTargetInteractionPoint, target.localScale);
                Vector3 localTargetInteractionToGizmoNew = Vector3.Scale(localGizmoPosition - localTargetInteractionPoint, target.localScale);
                localTargetInteractionToGizmoNew.Scale(localAxis);

                Quaternion rotationAmount = Quaternion.FromToRotation(localTargetInteractionToGizmoOriginal, localTargetInteractionToGizmoNew);
                // tempObject reproduces the rotation applied below, so it can be stored in the
                // rotate action before the piece itself turns.
                tempObject.transform.rotation = gizmo.TargetInteractionRotation;
                // Transform.Rotate with Euler angles defaults to the object's own space, so the
                // turn is applied relative to the drag-start orientation.
                tempObject.transform.Rotate(rotationAmount.eulerAngles);
                RotateActionData.rotationParameter = tempObject.transform.rotation;

                setupRotateAction();
				
				target.rotation = gizmo.TargetInteractionRotation;
				target.Rotate(rotationAmount.eulerAngles);
            }
            else
            {
                gizmo.LocalTransform.position = gizmoAnchor.position;
                gizmo.LocalTransform.rotation = gizmoAnchor.rotation;
            }

        }
    }



	/// <summary>
	/// Switches the menu between the main panel and the settings panel. SettingsShowing records
	/// which one is up, so ToggleSettings can flip it.
	/// </summary>
	public class ShapesUI : MonoBehaviour {

		public Color EnabledButtonColor, DisabledButtonColor;

		public GameObject MainMenuUI;
		public GameObject LeftControllerUI;
		public GameObject RightControllerUI;
		public GameObject MainMenuPanel;
		public GameObject SettingsPanel;
		bool SettingsShowing = false;

		void Start()
		{
		}

		public void ToggleSettings()
		{
			if (!SettingsShowing)
				OpenSettings ();
			else {
				CloseSettings ();
			}
		}

		/// <summary>
		/// OpenSettings and CloseSettings each show exactly one of the two panels and update the
		/// flag, so calling them directly keeps ToggleSettings in step.
		/// </summary>
		public void OpenSettings()
		{
			SettingsShowing = true;
			MainMenuPanel.SetActive (false);
			SettingsPanel.SetActive (true);
		}

		public void CloseSettings()
		{
			SettingsShowing = false;
			MainMenuPanel.SetActive (true);
			SettingsPanel.SetActive (false);
		}

	}


}
