using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
    public class TaggerNote : MonoBehaviour
    {
        public Text noteTitle;
        public string NoteText { get; set; }
        public Vector3 globalScale = new Vector3(1f, 1f, 1f);

        public delegate void TaggerNoteAction(GameObject note);
        public static event TaggerNoteAction OnNoteClicked;

        /// <summary>
        /// A 20-character text keeps its first 11 characters plus "...", 14 in all. Texts of 12
        /// characters or fewer are shown unchanged.
        /// </summary>
        int titleLength = 12;

        void Awake()
        {
            // Every note starts empty, so noteTitle must be assigned before Awake.
            SetNoteText(string.Empty);
        }

        void Update()
        {
            //maintain a global scale for the Note
            if (transform.lossyScale != globalScale)
            {
                // With no parent, localScale equals world scale. Reparenting with SetParent's
                // default keeps that world size by adjusting the local scale.
                Transform parent = gameObject.transform.parent;
                gameObject.transform.SetParent(null);
                transform.localScale = globalScale;
                gameObject.transform.SetParent(parent);
            }
        }

        /// <summary>
        /// Called by trigger play mode events to call the edit mode of the note.
        /// </summary>
        public void SelectNote()
        {
            // With no subscribers the click is dropped.
            if (OnNoteClicked != null)
            {
                OnNoteClicked(gameObject);
            }
        }

        /// <summary>
        /// Set the note display text on a string
        /// </summary>
        /// <param name="txt">string to set</param>
        public void SetNoteText(string txt)
        {
            //now we take that value and make a title out of it;
            NoteText = txt;

            string tempText = txt;

            if (tempText.Length > titleLength)
            {
                tempText = txt.Substring(0, titleLength - 1);
                tempText += "...";
            }

            noteTitle.text = tempText;
        }

    }
}
