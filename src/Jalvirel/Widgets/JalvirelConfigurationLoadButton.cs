/*
 * Sets up one saved-configuration entry: shows its name and wires its load and delete buttons to
 * the saver widget. The onlineButton flag chooses LoadOnlineFile or Load and is also passed to the
 * delete dialog.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.Widgets
{
    public class JalvirelConfigurationLoadButton : MonoBehaviour
    {
        public Text LoadFileName;
        public Button button;
        public Button deleteButton;
        public bool onlineButton;

        /// <summary>
        /// Listeners are added, not replaced, so calling Setup again on the same entry makes one
        /// click run both sets.
        /// </summary>
        public void Setup(JalvirelConfigurationSaverWidget saverWidget, string name)
        {
            if (LoadFileName != null)
            {
                LoadFileName.text = name;
            }
            if (onlineButton)
            {
                button.onClick.AddListener(delegate { saverWidget.LoadOnlineFile(name); });
                deleteButton.onClick.AddListener(delegate { saverWidget.OpenDeleteDialog(name, true); });
            }
            else
            {
                button.onClick.AddListener(delegate { saverWidget.Load(name); });
                deleteButton.onClick.AddListener(delegate { saverWidget.OpenDeleteDialog(name, false); });
            }
        }

    }
}
