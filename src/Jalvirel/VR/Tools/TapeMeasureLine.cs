using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
    /// <summary>
    /// A library component used for controlling the tape measure utility use in the scene.
    /// </summary>
    public class TapeMeasureLine : MonoBehaviour
    {
        //struct for communicating edit data
        public struct EditData
        {
            /// <summary>
            /// The LineRenderer point to move: 0 is the start and 1 is the end.
            /// </summary>
            public int index;               //the index
            public GameObject gameObject;   //the game object
        }

        public GameObject measurementUI;                                        //UI that shows us the measurement
        public Text lengthTextMetric;                                           //label for length metric
        public Text lengthTextImperial;                                         //label for length imperial
        public LineRenderer rend;                                               //line renderer

        public GameObject startPointIndicator, endPointIndicator;               //visual representations of the end points of the line.

        public delegate void EditAction(EditData editData);//action that is called when the points are updated.
        public static event EditAction OnMesurementEdit;                        //event that is fired when we want to edit the line.

        void Start()
        {
            startPointIndicator.SetActive(false);
            endPointIndicator.SetActive(false);
        }

        //grabbing the end of the line to change it.
        public void BeginMeasurementEdit(int index)
        {
            EditData data = new EditData();
            data.index = index;
            data.gameObject = this.gameObject;

            // Indicators stay hidden while an end is dragged, and FinishLine shows them again at
            // the new positions.
            startPointIndicator.SetActive(false);
            endPointIndicator.SetActive(false);

            // With no subscribers the edit request is dropped.
            if (OnMesurementEdit != null)
            {
                OnMesurementEdit(data);
            }
        }

        //update the display of the line length
        public void UpdateLength(float length)
        {
            lengthTextMetric.text = length.ToString("F2") + "m";

            double distImp = (length * 3.28084);
            lengthTextImperial.text = distImp.ToString("F2") + " ft";

            // (p0 - p1) / 2 + p1 is the midpoint. For example, points (0,0,0) and (2,0,4) put the
            // label at (1,0,2).
            measurementUI.transform.position = (rend.GetPosition(0) - rend.GetPosition(1)) * 0.5f + rend.GetPosition(1);
        }

        //mark the line as complete, show the indicators
        public void FinishLine()
        {
            // rend is read here while the utility writes through GetComponent<LineRenderer>. Both
            // must be the same renderer for the indicators and label to line up.
            startPointIndicator.transform.position = rend.GetPosition(0);
            endPointIndicator.transform.position = rend.GetPosition(1);

            startPointIndicator.SetActive(true);
            endPointIndicator.SetActive(true);
        }

        public void ChangeUnits(bool inMetric)
        {
            lengthTextMetric.gameObject.SetActive(inMetric);
            lengthTextImperial.gameObject.SetActive(!inMetric);
        }
    }
}
