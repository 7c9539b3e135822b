/*
 * Shows one bundle pack in the store list and runs its purchase. Init fills the labels and checks
 * PlayerPrefs for an "Aquired" flag under the pack name. It then either shows the pack as owned or
 * wires the button to OpenConfirmPanel. The shared confirm panel's button then calls Purchase,
 * which downloads every bundle of the assortment, stores the flag and disables the button.
 */
using Jalvirel;
using Jalvirel.VR.Tools;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AssetWidgetStoreBundlePackItem : MonoBehaviour
{
	public Text packName_Text;
	public Text packAmount_Text;
	public Button aquirePack_Button;
	public Text price_Text;

	string packName;
	string notes;
	string amount;
	string price;
	AssetWidgetUIConfirmPanel confirmPanel;

	public void Init(string name, string notes, string amount, string price, AssetWidgetUIConfirmPanel confirmPanel)
	{
		packName_Text.text = packName = name;
		this.notes = notes;
		packAmount_Text.text = this.amount = amount;
		this.price = price;
		this.confirmPanel = confirmPanel;
		// Clearing first means a repeated Init leaves at most one click handler on the button.
		aquirePack_Button.onClick.RemoveAllListeners();
		// The flag is kept in PlayerPrefs under the pack name, so ownership persists between
		// sessions.
		if (PlayerPrefs.GetString(name) == "Aquired")
		{
			Debug.Log("This Pack has already been Aquired.");
			SetPriceText("Aquired");
		}
		else
		{
			confirmPanel = FindObjectOfType<AssetWidgetUIConfirmPanel>();
			aquirePack_Button.onClick.AddListener(() => { OpenConfirmPanel(); });
			SetPriceText(price);
		}
	}
	public void OpenConfirmPanel()
	{
		if (confirmPanel != null)
		{
			// The confirm panel is shared by all items, so its old handler is dropped and confirm
			// buys only the pack that opened it last.
			confirmPanel.confirmButton.onClick.RemoveAllListeners();
			confirmPanel.confirmButton.onClick.AddListener(() => { Purchase(packName); });
			confirmPanel.Init(packName, notes, price);
			confirmPanel.gameObject.SetActive(true);
		}
	}
	public void Purchase(string name)
	{
		JalvirelAssetsWidget jalvirelAssetsWidget = FindObjectOfType<JalvirelAssetsWidget>();
		ICAssetBundleManager abm = FindObjectOfType<ICAssetBundleManager>();
		if (abm != null)
		{
			// Each entry maps a bundle name to its URL. With no manager nothing downloads, but the
			// pack is still flagged as acquired below.
			Dictionary<string,string> namesToURLs = abm.GetNamesAndURLsFromAssortmentName(name);
			foreach(KeyValuePair<string,string> kvp in namesToURLs)
			{
				jalvirelAssetsWidget.DownloadAssetBundleSaveAndLoad(kvp.Value, kvp.Key);
			}
		}

		PlayerPrefs.SetString(name, "Aquired");
		SetPriceText("Aquired");
		aquirePack_Button.onClick.RemoveAllListeners();
		confirmPanel.gameObject.SetActive(false);
	}
	private void SetPriceText(string price)
	{
		// Only the three labels skip the dollar sign: "GET" shows as "GET", while "4.99" shows as
		// "$4.99".
		price_Text.text = ((price == "FREE" || price == "GET" || price == "Aquired") ? string.Empty : "$") + price;
	}
}
