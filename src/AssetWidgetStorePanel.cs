/*
 * Builds the store list from asset bundle assortments. Init subscribes RefreshStorePanelItems to
 * the bundle manager's update event, so it must run before updates arrive. Each update destroys
 * the current rows and instantiates one item per assortment under the scroll content, with the
 * Standard pack always first.
 */
using Jalvirel;
using System.Collections.Generic;
using UnityEngine;

public class AssetWidgetStorePanel : MonoBehaviour
{
    public Transform ScrollViewContentRoot;
    public GameObject AssetStoreBundlePackItem_Prefab;
    public AssetWidgetUIConfirmPanel ConfirmPanel;

    // Use this for initialization
    public void Init()
    {
        FindObjectOfType<ICAssetBundleManager>().OnUpdatedAssetBundleAssortments += RefreshStorePanelItems;
    }

    private void RefreshStorePanelItems(List<AssetBundleAssortment> AssetBundleAssortments)
    {
        Debug.Log("Refreshing Store Panel");
        ClearStorePanel();

        // Make the StandardPack Buy-able (but aquired already because it will be default)
        GameObject StandardPackItem_GO = GameObject.Instantiate(AssetStoreBundlePackItem_Prefab, ScrollViewContentRoot, false);
        AssetWidgetStoreBundlePackItem StandardPackItem = StandardPackItem_GO.GetComponent<AssetWidgetStoreBundlePackItem>();
        // Setting the flag before Init makes the item take its owned branch, so it shows "Aquired"
        // with no click handler.
        PlayerPrefs.SetString("Standard", "Aquired");
        StandardPackItem.Init("Standard", "Sample set of Assets.", "26", "Aquired", ConfirmPanel);

        foreach (AssetBundleAssortment bundlePack in AssetBundleAssortments)
        {
            // These three assortments never get a row.
            if(bundlePack.name == "PlatformManifest" || bundlePack.name == "StandardPlus" || bundlePack.name == "StandardPlus2")
            {
                continue;
            }
            GameObject bundlePackItem_GO = GameObject.Instantiate(AssetStoreBundlePackItem_Prefab, ScrollViewContentRoot, false);
            AssetWidgetStoreBundlePackItem bundlePackItem = bundlePackItem_GO.GetComponent<AssetWidgetStoreBundlePackItem>();
            // Every listed pack gets the "GET" price, which SetPriceText shows without a dollar
            // sign.
            string Price = "GET";
            bundlePackItem.Init(bundlePack.name, bundlePack.notes, bundlePack.Amount, Price, ConfirmPanel);

        }
    }

    private void ClearStorePanel()
    {
        foreach (Transform child in ScrollViewContentRoot.transform)
        {
            // Destroy is deferred to the end of the frame, so the loop can walk the children while
            // removing them.
            GameObject.Destroy(child.gameObject);
        }
    }
}
