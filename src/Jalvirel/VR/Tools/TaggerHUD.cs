/*
 * Shows one note's text on a canvas, opened when a TaggerNote raises its static click event.
 * SetCurrentNote remembers the note and moves the HUD to the main camera. CloseNote writes the
 * displayed text back into that note and records it before hiding the canvas, so edits made in
 * displayText reach the note.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvirel.Serialization;

namespace Jalvirel.VR.Tools
{
    public class TaggerHUD : MonoBehaviour
    {
        public Canvas noteCanvas;
        public Text displayText;
        public LineRenderer connectingLine;

        private GameObject currentNote;

        void Start()
        {
            // No note is current yet at this point, so this only hides the canvas.
            CloseNote();
        }

        void OnEnable()
        {
            //subscirbe to note click event for attachment of HUD
            TaggerNote.OnNoteClicked += SetCurrentNote;
        }

        void OnDisable()
        {
            TaggerNote.OnNoteClicked -= SetCurrentNote;
        }

        public void SetCurrentNote(GameObject note)
        {
            noteCanvas.gameObject.SetActive(true);
            currentNote = note;
            //tell the note data to get put on screen.
            displayText.text = currentNote.GetComponent<TaggerNote>().NoteText;

            GameObject mainCamera = JalvirelPlayerManager.MainCamera.gameObject;
            if (mainCamera != null)
            {
                // Parenting to the camera, zeroing the local pose and then unparenting leaves the
                // HUD at the camera's world position and rotation without following it afterwards.
                transform.SetParent(mainCamera.transform);
                transform.localPosition = Vector3.zero;
                transform.localRotation = Quaternion.identity;
                transform.SetParent(null);
            }
        }

        public void CloseNote()
        {
            // The note and the serialized state both take the displayed text, so any edits made in
            // the HUD are kept.
            if (currentNote != null)
            {
                currentNote.GetComponent<TaggerNote>().SetNoteText(displayText.text);
                SerializationUtils.RecordTextState(currentNote, currentNote.GetComponent<TaggerNote>().NoteText);
            }

            noteCanvas.gameObject.SetActive(false);
        }

        public void DeleteNote()
        {
            // Removes the current note through a destroy action, then CloseNote hides the canvas.
            new JalvirelAction.CreateOrDestroy { Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy,
                ToDestroyCollection = new GameObjectCollection { SingleObject = currentNote } }.PerformAction();
            CloseNote();
        }
    }
}
