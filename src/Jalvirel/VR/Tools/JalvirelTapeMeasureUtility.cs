using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Jalvirel.Assets;

namespace Jalvirel.VR.Tools
{
    /// <summary>
    /// Support component for a tape measure tool.
    /// </summary>
    public class JalvirelTapeMeasureUtility : JalvirelComponent, IImerseCreatorToolUI
    {
        /// <summary>
        /// The options for what tape measure tool mode we are in.
        /// </summary>
        enum TMMode
        {
            /// <summary>
            /// No measurement in progress, so pointer movement and clicks are ignored.
            /// </summary>
            None,
            /// <summary>
            /// Waiting for the click that places point 0 of a new line.
            /// </summary>
            StartLine,
            /// <summary>
            /// Point pointIndex follows the pointer every frame until the next click fixes it.
            /// </summary>
            EndLine
        }

        public GameObject LeftControllerUI;
        public Text lengthDisplayMetric, lengthDisplayImperial;            //text to display the length of the measurement

        public GameObject hitIndicator;         //game object to show where the selected point is.
        public GameObject linePrefab;           //the visible line created to visualize length.

        TMMode tmMode;                          //the current mode we are working in

        GameObject currentTarget;               //the scan target we are hoving over
        JalvirelEventData currentData;           //the data related to the current position we are looking at and pointer info.

        GameObject currentMeasurement;          //the currently active measurement object.

        bool vertexSnapping;                    //snap the point to a mesh vertex
        int pointIndex;                         //the index of the point we are altering in the line renderer

        bool inMetric = true;                   //are wo working in metric?
        /// <summary>
        /// Every pointer handler drops events from the other hand.
        /// </summary>
        JalvirelVRControllerEventData.Hand activeHand = JalvirelVRControllerEventData.Hand.Right; //the hand we are using.

        /// <summary>
        /// Non-null, so every new line is added to this group.
        /// </summary>
        string group = "Measurements";          //default name of the group measurements will belong to.

        public RectTransform[] mainMenuUIPanels = new RectTransform[1];

        void Start()
        {
            JalvirelVRUtils.AttachToVRController(LeftControllerUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity);

            // Input handlers are registered once here, while the edit event below follows the
            // enable state.
            JalvirelInputManager.Instance.RegisterForInputEvent<IPointerEnterHandler>(OnPointerEnter);
            JalvirelInputManager.Instance.RegisterForInputEvent<IPointerExitHandler>(OnPointerExit);
            JalvirelInputManager.Instance.RegisterForInputEvent<IPointerClickHandler>(OnPointerClick);

            // Hidden until the pointer enters a target while a mode is active.
            hitIndicator.SetActive(false);
        }

        public void CreateNewMeasurement()
        {
            // Only arms the tool. The line itself is created by the next click on a target.
            tmMode = TMMode.StartLine;
        }

        void OnEnable()
        {
            //when we touch the point of an existing line, we want to edit it.
            TapeMeasureLine.OnMesurementEdit += LineMeasurementEdit;
        }

        void OnDisable()
        {
            TapeMeasureLine.OnMesurementEdit -= LineMeasurementEdit;
        }

        void LineMeasurementEdit(TapeMeasureLine.EditData data)
        {
            // Edit requests are ignored while another measurement is being placed, so only one
            // line moves at a time.
            if (tmMode == TMMode.None)
            {
                currentMeasurement = data.gameObject;
                pointIndex = data.index;

                // Going straight to EndLine makes the grabbed end follow the pointer while the
                // other end stays fixed.
                tmMode = TMMode.EndLine;
            }
        }

        void Update()
        {
            // Nothing moves until a pointer has entered a target with a mode active.
            if (tmMode != TMMode.None && currentData != null && currentTarget != null)
            {
                //enable the hit indicator, and move it to the location returned by the raycast;

                if (vertexSnapping)
                {
                    hitIndicator.transform.position = NearestVertex(currentData.pointerCurrentRaycast.worldPosition, currentTarget);
                }
                else
                {
                    hitIndicator.transform.position = currentData.pointerCurrentRaycast.worldPosition;
                }

                //if we are in the line ending mode, update the position
                if (tmMode == TMMode.EndLine)
                {
                    if (vertexSnapping)
                    {
                        currentMeasurement.GetComponent<LineRenderer>().SetPosition(pointIndex, NearestVertex(currentData.pointerCurrentRaycast.worldPosition, currentTarget));
                    }
                    else
                    {
                        currentMeasurement.GetComponent<LineRenderer>().SetPosition(pointIndex, currentData.pointerCurrentRaycast.worldPosition);
                    }

                    // Length is always measured between points 0 and 1, whichever end is being
                    // moved.
                    float dist = Vector3.Distance(currentMeasurement.GetComponent<LineRenderer>().GetPosition(0), currentMeasurement.GetComponent<LineRenderer>().GetPosition(1));
                    lengthDisplayMetric.text = "Length:  " + dist.ToString("F2") + " m";

                    // 3.28084 feet per metre, so 2.5 m shows as 8.20 ft.
                    double distImp = (dist * 3.28084);
                    lengthDisplayImperial.text = "Length: " + distImp.ToString("F2") + " ft";

                    currentMeasurement.GetComponent<TapeMeasureLine>().UpdateLength(dist);
                }
            }
        }
        void OnPointerEnter(JalvirelEventData eventData)
        {
            if (eventData.GetCustomVREventData<JalvirelVRControllerEventData>().hand != activeHand)
            {
                return;
            }

            if (tmMode != TMMode.None)
            {
                //cache relevent data to use in the update function;
                currentTarget = eventData.pointerCurrentRaycast.gameObject;
                // Update reads the raycast from this cached event object each frame.
                currentData = eventData;

                if (currentTarget != null)
                {
                    hitIndicator.SetActive(true);
                }
                else { Debug.Log("target null"); }
            }
        }

        void OnPointerExit(JalvirelEventData eventData)
        {
            if (eventData.GetCustomVREventData<JalvirelVRControllerEventData>().hand != activeHand)
            {
                return;
            }

            if (tmMode != TMMode.None)
            {
                //cache relevent data to use in the update function;
                currentTarget = eventData.pointerEnter;

                if (currentTarget != null)
                {
                    hitIndicator.SetActive(false);
                }
            }
        }

        void OnPointerClick(JalvirelEventData eventData)
        {
            if (eventData.GetCustomVREventData<JalvirelVRControllerEventData>().hand != activeHand)
            {
                return;
            }

            if (tmMode == TMMode.StartLine)
            {
                //cache relevent data to use in the update function;
                if (currentData != null && currentTarget != null)
                {
                    //create the new line
                    currentMeasurement = GameObject.Instantiate(linePrefab);

                    if (group != null)
                    {
                        // Makes sure the group exists in the database before the line is tagged
                        // with its name.
                        GroupsDatabase.groupDatabaseInstance.GetOrAddGroupByName(group);
                        currentMeasurement.AddComponent<JalvirelGroup>().AddGroupName(group);
                    }

                    // A new line starts in the unit the tool is currently showing.
                    currentMeasurement.GetComponent<TapeMeasureLine>().ChangeUnits(inMetric);

                    if (vertexSnapping)
                    {
                        currentMeasurement.GetComponent<LineRenderer>().SetPosition(0, NearestVertex(currentData.pointerCurrentRaycast.worldPosition, currentTarget));
                    }
                    else
                    {
                        currentMeasurement.GetComponent<LineRenderer>().SetPosition(0, currentData.pointerCurrentRaycast.worldPosition);
                    }


                    // Point 1 is a placeholder until the next Update moves it to the pointer.
                    currentMeasurement.GetComponent<LineRenderer>().SetPosition(1, new Vector3(0, 0, 0));

                    // From here on, Update drags point 1 with the pointer.
                    pointIndex = 1;

                    tmMode = TMMode.EndLine;
                }
            }
            else if (tmMode == TMMode.EndLine)
            {
                //cache relevent data to use in the update function;
                if (currentData != null && currentTarget != null)
                {
                    if (vertexSnapping)
                    {
                        currentMeasurement.GetComponent<LineRenderer>().SetPosition(pointIndex, NearestVertex(currentData.pointerCurrentRaycast.worldPosition, currentTarget));
                    }
                    else
                    {
                        currentMeasurement.GetComponent<LineRenderer>().SetPosition(pointIndex, currentData.pointerCurrentRaycast.worldPosition);
                    }

                    // The finished line stays in the scene. The tool returns to None and needs
                    // CreateNewMeasurement or an edit request to act again.
                    currentMeasurement.GetComponent<TapeMeasureLine>().FinishLine();
                    hitIndicator.SetActive(false);

                    tmMode = TMMode.None;
                }
            }
        }

        public void SetVertexSnapping(bool snapping)
        {
            vertexSnapping = snapping;
        }

        /// <summary>
        /// The search runs in the target's local space so vertices need no transform. Squared
        /// distances are compared because only their order matters.
        /// </summary>
        Vector3 NearestVertex(Vector3 point, GameObject target)
        {
            point = target.transform.InverseTransformPoint(point);

            Mesh mesh = new Mesh();
            if (target.GetComponent<MeshFilter>())
            {
                mesh = target.GetComponent<MeshFilter>().mesh;

                float closestDist = Mathf.Infinity;
                Vector3 vectorToClosestPoint = Vector3.zero;

                // An empty vertex list leaves vectorToClosestPoint at zero, which returns the
                // target's own world position.
                foreach (Vector3 vertex in mesh.vertices)
                {
                    Vector3 relativePosition = point - vertex;

                    float distSqrd = relativePosition.sqrMagnitude;
                    if (distSqrd < closestDist)
                    {
                        closestDist = distSqrd;
                        vectorToClosestPoint = vertex;
                    }
                }

                return target.transform.TransformPoint(vectorToClosestPoint);
            }
            else
            {
                // A target without a MeshFilter snaps to the world origin.
                return new Vector3(0, 0, 0);
            }
        }

        #region IJalvirelCreatorToolUI

        public void Equip()
        {
            LeftControllerUI.gameObject.SetActive(true);

            // As with the notes tool, only the first panel opens on equip.
            mainMenuUIPanels[0].gameObject.SetActive(true);
        }

        public void UnEquip()
        {
            foreach (RectTransform panel in mainMenuUIPanels)
            {
                panel.gameObject.SetActive(false);
            }

            LeftControllerUI.gameObject.SetActive(false);
        }

        public RectTransform[] GetPanels()
        {
            return mainMenuUIPanels;
        }

        #endregion IJalvirelCreatorToolUI

        public void ChangeUnits()
        {
            // Only the live readouts switch. Existing lines keep the unit they were created with,
            // while new lines take inMetric at creation.
            inMetric = !inMetric;

            lengthDisplayMetric.gameObject.SetActive(inMetric);
            lengthDisplayImperial.gameObject.SetActive(!inMetric);
        }
    }
}
