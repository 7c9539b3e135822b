using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR.Tools
{
    /// <summary>
    /// A prefab to drop into the scene that gives users the ability to create Notes.
    /// </summary>
    public class JalvirelTagsWidget : JalvirelComponent, IImerseCreatorToolUI
    {
        public GameObject LeftControllerUI;

        public GameObject MainMenuUI;
        public GameObject TagsHUD;

        public JalvirelUIButton createButton;

        public RectTransform[] mainMenuUIPanels = new RectTransform[1];

        void Start()
        {
            Setup();
        }

        void Setup()
        {
            // All three UI roots follow the left controller at its origin with no offset, so each
            // field must be assigned before Start runs.
            JalvirelVRUtils.AttachToVRController(LeftControllerUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity);

            JalvirelVRUtils.AttachToVRController(MainMenuUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity);
            JalvirelVRUtils.AttachToVRController(TagsHUD.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity);
        }

        #region IJalvirelCreatorToolUI

        public void Equip()
        {
            if (LeftControllerUI != null)
            {
                LeftControllerUI.SetActive(true);
            }

            // Only the first panel opens on equip, and it must be assigned because nothing checks
            // it for null.
            mainMenuUIPanels[0].gameObject.SetActive(true);
        }

        public void Unequip()
        {
            if (LeftControllerUI != null)
            {
                LeftControllerUI.SetActive(false);
            }

            // Closing the note writes the HUD text back into the current note, so edits are kept
            // when the tool is put away.
            TagsHUD.GetComponent<TaggerHUD>().CloseNote();

            //set all ui panels to false, so if others were activated we don't need to know about it for deactivating this.
            foreach (RectTransform panel in mainMenuUIPanels)
            {
                panel.gameObject.SetActive(false);
            }
        }

        public RectTransform[] GetPanels()
        {
            return mainMenuUIPanels;
        }

        public void UpdateParentContainer(Transform container)
        {
            //Update the create button so Notes created from it are set to the root container prefab.
            if (createButton != null)
            {
                foreach (JalvirelAction action in createButton.GetActions())
                {
                    // Each action gets the new parent, so Notes created after this call are placed
                    // under container.
                    action.GetActionData<JalvirelAction.CreateOrDestroy>().parentTransform = container;
                }
            }
        }

        #endregion IJalvirelCreatorToolUI
    }
}
