/// <summary>
/// Forwards Jalvirel UI clicks to the scripted button actions and tracks which menu was hidden.
/// </summary>
public class JalvirelButtonBridge : MSButtonActionsStub
{
    Jalvirel.JalvirelUIButton uiButton;
    /// <summary>
    /// This field is static, so every bridge shares it: DestroyGameObject on any bridge reactivates
    /// the menu hidden by the latest click on any bridge. The field is never cleared, so repeated
    /// calls reactivate the same menu.
    /// </summary>
    static Jalvirel.JalvirelMenu lastDeactivatedMenu;

    void Start()
    {
        uiButton = this.gameObject.GetComponent<Jalvirel.JalvirelUIButton>();
        if (uiButton != null)
        {
            uiButton.RegisterForClickEvent(OnRIFButtonClick);
        }
    }

    public void OnRIFButtonClick(int buttonId)
    {
        UnityEngine.Debug.Log("Re-broadcasting RIF button click to " + this.gameObject.name, this.gameObject);
        this.gameObject.SendMessage("ButtonClicked");
        
        // CLOSE_PARENT_PANEL only toggles the parent menu off and is not recorded.
        // SWITCH_TO_THIS_PANEL does nothing further here. Every other action hides the parent
        // menu's GameObject and records it for DestroyGameObject.
        if (buttonAction == Actions.CLOSE_PARENT_PANEL)
            this.transform.GetComponentInParent<Jalvirel.JalvirelMenu>().Toggle(false);
        else if (buttonAction != Actions.SWITCH_TO_THIS_PANEL)
        {
            lastDeactivatedMenu = this.transform.GetComponentInParent<Jalvirel.JalvirelMenu>();
            if(lastDeactivatedMenu != null)
                lastDeactivatedMenu.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// The go argument is not read. The method restores the recorded menu, if there is one, and
    /// then sends PanelClosed to this object.
    /// </summary>
    public void DestroyGameObject(UnityEngine.GameObject go)
    {
        if(lastDeactivatedMenu!=null)
        {
            UnityEngine.Debug.Log("Re-activate last deactivated menu " + lastDeactivatedMenu.name, lastDeactivatedMenu.gameObject);
            lastDeactivatedMenu.gameObject.SetActive(true);
            lastDeactivatedMenu.Toggle(true);
        }
        else
        {
            UnityEngine.Debug.LogWarning("rootmenu is null, not reactivating it", gameObject);
        }

        UnityEngine.Debug.Log("Close panel", gameObject);
        gameObject.SendMessage("PanelClosed");
    }
}
