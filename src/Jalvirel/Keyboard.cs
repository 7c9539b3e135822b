using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Jalvirel {
    /// <summary>
    /// This is the static keyboard component. You can attach it to a GameObject and drag and drop in the UI as needed (very similar
    /// structure to Jalvirel configurator)
    /// </summary>
    public class Keyboard : MonoBehaviour {

        public Text userInputText;
        public Text infoText;

        public bool SnapKeyboardToController = true; //if true, the keyboard will parent itself to the vive controller and appear in front of it
        public Vector3 keyboardPosition = new Vector3(0.2f, 0.15f, 0f);
        public Vector3 keyboardRotation = new Vector3(45, 0, 0);

        private Text targetText;

        [System.Serializable]
        public class KeyboardEvent : UnityEvent { }

		public KeyboardEvent OnKeyboardOn;
        public KeyboardEvent OnKeyboardOff;
        public KeyboardEvent OnKeyboardSubmit;

        private void OnEnable()
        {
            // Both events fire on every enable and disable, including the SetActive calls in
            // OpenKeyboard and SubmitEntry.
            OnKeyboardOn.Invoke();
        }

        private void OnDisable()
        {
            OnKeyboardOff.Invoke();
        }

        /// <summary>
        /// This attaches the keyboard to the left vive controller to make it easier to use in VR
        /// </summary>
        private void ParentToViveController() {
            // Attaches at keyboardPosition with keyboardRotation as Euler angles relative to the
            // left controller.
            Jalvirel.VR.JalvirelVRUtils.AttachToVRController(
                this.transform,
				VRControllerHand.Left,
                keyboardPosition,
                Quaternion.Euler(keyboardRotation));
        }

        public void OpenKeyboard() {
            // Opening without a target clears any earlier target so typing only edits the
            // keyboard's own text.
            targetText = null;
            userInputText.text = string.Empty;
            this.gameObject.SetActive(true);
            if (SnapKeyboardToController) {
                ParentToViveController();
            }
        }

        public void OpenKeyboard(Text target) {
            targetText = target;
            // Starts from the target's current text so editing continues rather than replacing it.
            userInputText.text = targetText.text;
            this.gameObject.SetActive(true);
            if (SnapKeyboardToController) {
                ParentToViveController();
            }
        }

        //"Num" is short for "number", but usually it's actually for any character (letter) input
        public void CharEntry (string num) {
            // Every key press is mirrored into the target at once, so there is no undo on cancel.
            userInputText.text += num;
            UpdateTarget();
        }

        public void Delete() {
            // Empty text is left alone, as removing a character from it would throw.
            if (userInputText.text.Length > 0) {
                // Remove last character
                userInputText.text = userInputText.text.Remove(userInputText.text.Length - 1);
                UpdateTarget();
            }
        }

        public void SubmitEntry() {
            Debug.Log("Submit Entry " + userInputText.text);
            // The target already holds the typed text, so it is released before clearing the
            // keyboard, leaving the target unchanged.
            targetText = null;
            userInputText.text = string.Empty;
            // Listeners run before the keyboard is deactivated, so OnKeyboardOff follows
            // OnKeyboardSubmit.
            OnKeyboardSubmit.Invoke();
            this.gameObject.SetActive(false);
        }

        public void ClearAll()
        {
            Debug.Log("Reset Entry");
            userInputText.text = string.Empty;
            UpdateTarget();
        }

        private void UpdateTarget()
        {
            // Uses Unity's object check, so a destroyed target is skipped as well as a null one.
            if (targetText) {
                targetText.text = userInputText.text;
            }
        }
    }
}
