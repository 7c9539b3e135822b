/*
 * Switches a save/load menu between its panels. Every public open method first hides all panels
 * through CloseAllPanels, then shows only the ones for the requested view. The online flag decides
 * whether the offline or online load panel and save button set are shown, and it can be read and
 * written through the Online property. The flag is read at each call, so a change applies to the
 * next panel opened. The other properties give read-only access to the file-name text and to the
 * two roots that hold load buttons.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConfigurationSaverUI : MonoBehaviour
{
    [HideInInspector]
    public Text SaveFileNameField
    {
        get { return saveFileNameField; }
    }

    public Text saveFileNameField;

    [HideInInspector]
    public Transform LoadFileButtonsRoot
    {
        get { return loadFileButtonsRoot; }
    }
    public Transform loadFileButtonsRoot;

    [HideInInspector]
    public Transform LoadFileButtonsRoot_Online
    {
        get { return loadFileButtonsRoot_Online; }
    }
    public Transform loadFileButtonsRoot_Online;

    public GameObject LoadPanel_Offline;
    public GameObject LoadPanel_Online;
    public GameObject SavePanel;
    public GameObject ButtonViewPanel_Offline;
    public GameObject ButtonViewPanel_Online;
    public GameObject MainPanel;

    public GameObject SaveButtons_Offline;
    public GameObject SaveButtons_Online;

    [HideInInspector]
    public bool Online
    {
        get { return online; }
        set { online = value; }
    }
    public bool online;
    public bool is2D;

    void OnEnable()
    {
        
    }

    /// <summary>
    /// The online view also turns on the offline button view, so both sets of load buttons are
    /// visible together.
    /// </summary>
    public void OpenLoadPanel()
    {
        CloseAllPanels();
        if (!online)
        {
            LoadPanel_Offline.SetActive(true);
            ButtonViewPanel_Offline.SetActive(true);
        }
        else
        {
            LoadPanel_Online.SetActive(true);
            ButtonViewPanel_Offline.SetActive(true);
            ButtonViewPanel_Online.SetActive(true);
        }
    }

    public void OpenSavePanel()
    {
        CloseAllPanels();
        SavePanel.SetActive(true);
        if (!online)
        {
            SaveButtons_Offline.SetActive(true);
        }
        else
        {
            SaveButtons_Online.SetActive(true);
        }
    }

    public void ClosePanelBackToMain()
    {
        CloseAllPanels();
        MainPanel.SetActive(true);
    }

    /// <summary>
    /// Hides every panel field, MainPanel included, so each open method starts with nothing showing
    /// and turns on only what it needs.
    /// </summary>
    void CloseAllPanels()
    {
        LoadPanel_Offline.SetActive(false);
        LoadPanel_Online.SetActive(false);
        SavePanel.SetActive(false);
        ButtonViewPanel_Offline.SetActive(false);
        ButtonViewPanel_Online.SetActive(false);
        MainPanel.SetActive(false);
        SaveButtons_Offline.SetActive(false);
        SaveButtons_Online.SetActive(false);
    }
}
