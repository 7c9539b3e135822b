using UnityEngine;

namespace Jalvirel.VR
{
    /// <summary>
    /// UI for the Jalvirel Creator
    /// </summary>
    public class JalvirelCreatorUI : MonoBehaviour
    {
        /// <summary>
        /// References to the creator's UI panels.
        /// </summary>
        public JalvirelCreatorUIMainMenu MainMenu;
        public JalvirelCreatorUIContainers Containers;
        public JalvirelCreatorUISelectedObject SelectedObject;
    }
}
