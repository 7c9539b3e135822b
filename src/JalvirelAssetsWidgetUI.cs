/*
 * Shows and hides the asset widget's item, group, store and tab panels. Equip shows all but the
 * store and UnEquip hides all four. The store and inventory methods swap the item and group panels
 * with the store, leaving the tab panel as it is.
 */
using UnityEngine;

public class JalvirelAssetsWidgetUI : MonoBehaviour
{
    public RectTransform Item_Panel;
    public RectTransform Group_Panel;
    public RectTransform Store_Panel;
    public RectTransform Tab_Panel;

    /// <summary>
    /// The store panel is initialised once here, whether or not it is visible.
    /// </summary>
    void Start()
    {
        Store_Panel.GetComponent<AssetWidgetStorePanel>().Init();
    }

    public void UnEquipPanels()
    {
        Item_Panel.gameObject.SetActive( false );
        Group_Panel.gameObject.SetActive( false );
        Store_Panel.gameObject.SetActive( false );
        Tab_Panel.gameObject.SetActive( false );
    }

    public void EquipPanels()
    {
        Item_Panel.gameObject.SetActive( true );
        Group_Panel.gameObject.SetActive( true );
        Store_Panel.gameObject.SetActive( false );
        Tab_Panel.gameObject.SetActive( true );
    }

    public void OpenStorePanel()
    {
        Item_Panel.gameObject.SetActive( false );
        Group_Panel.gameObject.SetActive( false );
        Store_Panel.gameObject.SetActive( true );
    }

    public void OpenInventoryPanel()
    {
        Item_Panel.gameObject.SetActive( true );
        Group_Panel.gameObject.SetActive( true );
        Store_Panel.gameObject.SetActive( false );
    }
}
