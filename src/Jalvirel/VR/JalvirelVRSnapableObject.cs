/*
 * Lets a dragged object lock onto another object when their snapping nodes touch. On Start it
 * creates one node at a corner of the renderer bounds. Dragging turns the node on through the
 * sibling draggable's begin and end events. While on, the node searches for other nodes. When it
 * finds one, it calls Snap, which records the object's position and an offset. From then on,
 * LimitMovement overrides every drag move with that recorded position plus the offset.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Jalvirel.VR
{
    /// <summary>
    /// Unity adds the draggable component when this one is added in the editor; OnEnable still
    /// checks for it at runtime.
    /// </summary>
    [RequireComponent(typeof(JalvirelVRDraggableObject))]

    public class JalvirelVRSnapableObject : JalvirelComponent
    {
        public GameObject VertexNodePrefab;

        public bool IsSnapped = false;
        public GameObject SnapMarker;
        public Vector3 SnapOffset = Vector3.zero;
        public Vector3 SnapPosition = Vector3.zero;
        public Vector3 SnappingNodePosition = Vector3.zero;

        /// <summary>
        /// Filled only by CreateVertexNodeRig during Start, which adds one node.
        /// </summary>
        List<JalvirelVRSnappingNode> SnappingNodes;

        JalvirelVRDraggableObject draggableObject;

        // Cached for speed
        Transform localTransform;

        // Use this for initialization
        void Start()
        {
            localTransform = transform;
            SnappingNodes = new List<JalvirelVRSnappingNode>();

            CreateVertexNodeRig();
        }

        void OnEnable()
        {
            draggableObject = GetComponent<JalvirelVRDraggableObject>();
            if (draggableObject == null)
            {
                JalvirelDebug.LogWarning("A " + typeof(JalvirelVRDraggableLimits).Name + " script is attached to a GameObject that is not draggable.  It will be ignored.", null);
                this.enabled = false;
                return;
            }
            // LimitMovement runs on every drag move; the begin and end events switch the nodes on
            // and off around each drag.
            draggableObject.OnDragMove.Register(LimitMovement, 100);
            draggableObject.OnDragBegin.Register(EnableNodes, 0);
            draggableObject.OnDragEnd.Register(DisableNodes, 0);
        }

        void OnDisable()
        {
            draggableObject.OnDragMove.Unregister(LimitMovement);
            draggableObject.OnDragBegin.Unregister(EnableNodes);
            draggableObject.OnDragEnd.Unregister(DisableNodes);
        }

        // Check the current position and clamp it to the limits
        public void LimitMovement(TransformValues prev, TransformValues target, JalvirelVRControllerEventData controllerData)
        {
            // Once snapped, the controller no longer steers the target position. For example,
            // SnapPosition (1,0,0) plus SnapOffset (0,0.05,0) pins the target at (1,0.05,0).
            if(IsSnapped)
            {
                target.worldPosition = SnapPosition + SnapOffset;
            }
        }

        private void Snap(Vector3 snappingNodePosition, Vector3 offset)
        {
            SnapOffset = offset;
            // This stores the object's own position at the moment of contact, not the node
            // position passed in, which is kept separately.
            SnapPosition = localTransform.position;
            SnappingNodePosition = snappingNodePosition;

            IsSnapped = true;

            Debug.Log("JalvirelVRSnapableObject: SnapToPoint(): SnapOffset = " + SnapOffset.ToString());
        }

        private void EnableNodes()
        {
            foreach (JalvirelVRSnappingNode node in SnappingNodes)
            {
                node.Activate(true);
            }
        }

        private void DisableNodes()
        {
            foreach (JalvirelVRSnappingNode node in SnappingNodes)
            {
                node.Activate(false);
            }
        }

        private void CreateVertexNodeRig()
        {
            // Get bounds of the renderer that holds the object
            Bounds objectBounds;
            Renderer rend = GetComponent<Renderer>();

            if (rend)
            {
                objectBounds = rend.bounds;
            }
            else
            {
                // Without a Renderer the bounds are a zero-size box at the object's position, so
                // the node is placed at the object's centre.
                objectBounds = new Bounds(localTransform.position, Vector3.zero);
            }

            GameObject snappingRig = new GameObject();
            snappingRig.name = "Vertex Node Snapping Rig";
            // The rig is parented to the object so the node moves with it while dragged.
            snappingRig.transform.SetParent(localTransform);

            // Get vertice positions in world space
            Vector3 e = objectBounds.extents;
            // Adding the full extents to the centre puts the node on the maximum corner. For
            // example, centre (0,1,0) and extents (0.5,0.5,0.5) give (0.5,1.5,0.5).
            Vector3 pos = new Vector3(e.x, e.y, e.z);
            GameObject NodeInstance = GameObject.Instantiate(VertexNodePrefab, objectBounds.center + pos, Quaternion.identity);
            
            NodeInstance.transform.SetParent(snappingRig.transform);

            // Add the event handler for when the node becomes snapped
            var node = NodeInstance.GetComponent<JalvirelVRSnappingNode>();
            // Links this node's contact reports back to Snap.
            node.OnSnap += Snap;

            // Add the node to the list
            SnappingNodes.Add(node);
        }
    }
}
