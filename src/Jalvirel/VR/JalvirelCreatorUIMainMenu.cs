/*
 * Drives a main menu made of nine tool panels, each with an animator and a selected and unselected
 * button object, plus a shared full bottom panel and a collapsed panel. Each Open method first
 * closes every panel, then sets its own animator's PanelOpen bool, swaps its button pair, shows
 * the full bottom panel and reports its tool through OnMenuItemSelected. Each Close method
 * reverses those steps for one panel and reports Tool.Selector. Because opening goes through all
 * nine closes, listeners see nine Tool.Selector values and then the chosen tool, so the last value
 * reported matches the open panel.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvirel.VR;
using Jalvirel.VR.Tools;

namespace Jalvirel.VR
{
	public class JalvirelCreatorUIMainMenu : MonoBehaviour
	{
		/// <summary>
		/// Receives the resulting tool on every open and close, including once per panel when Start
		/// closes them all.
		/// </summary>
		public MenuItemSelectedHandler OnMenuItemSelected;
		/// <summary>
		/// Shown only while a panel is open: every Close hides it, and every Open shows it again
		/// after its closes.
		/// </summary>
		[Header("Fully Expanded Menu")]
		public Image        JalvirelCreatorUIMainMenuFullPanelBottom;
		/// <summary>
		/// The inverse of the full bottom panel: every Close shows it and every Open hides it.
		/// </summary>
		[Header("Collapsed Menu")]
		public Image        JalvirelCreatorUIMainMenuCollapsedPanel;
		[Space(15)]
		[Header("Menus")]
		public GameObject   JalvirelCreatorUIMainMenuSelectorPanel;
		public GameObject   JalvirelCreatorUIMainMenuLinesPanel;
		public GameObject   JalvirelCreatorUIMainMenuShapesPanel;
		public GameObject   JalvirelCreatorUIMainMenuTagsPanel;
		public GameObject   JalvirelCreatorUIMainMenuAssetsPanel;
		public GameObject   JalvirelCreatorUIMainMenuMaterialsPanel;
		public GameObject   JalvirelCreatorUIMainMenuSaverPanel;
		public GameObject   JalvirelCreatorUIMainMenuMultiplayerPanel;
		public GameObject   JalvirelCreatorUIMainMenuUtilitiesPanel;
		public GameObject   JalvirelCreatorUIMainMenuSettingsPanel;
		[Space(15)]
		[Header("Main Menu Button GameObjects")]
		public GameObject   JalvirelCreatorUIMainMenuButtonLinesSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonLinesUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonShapesSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonShapesUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonTagsSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonTagsUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonAssetsSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonAssetsUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonMaterialsSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonMaterialsUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonSaverSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonSaverUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonMultiplayerSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonMultiplayerUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonUtilitiesSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonUtilitiesUnSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonSettingsSelected;
		public GameObject   JalvirelCreatorUIMainMenuButtonSettingsUnSelected;
		[Space(15)]
		[Header("Main Menu Button Animators")]
		public Animator     JalvirelCreatorUILinesPanelAnimator;
		public Animator     JalvirelCreatorUIShapesPanelAnimator;
		public Animator     JalvirelCreatorUITagsPanelAnimator;
		public Animator     JalvirelCreatorUIAssetsPanelAnimator;
		public Animator     JalvirelCreatorUIMaterialsPanelAnimator;
		public Animator     JalvirelCreatorUISaverPanelAnimator;
		public Animator     JalvirelCreatorUIMultiplayerPanelAnimator;
		public Animator     JalvirelCreatorUIUtilitiesPanelAnimator;
		public Animator     JalvirelCreatorUISettingsPanelAnimator;

		/// <summary>
		/// Puts every panel in its closed state at startup, which also sends Tool.Selector to
		/// OnMenuItemSelected nine times.
		/// </summary>
		void Start ()
		{
			CloseMainMenuPanels ();
		}

		/// <summary>
		/// After these nine calls the shared panels are collapsed and the last event sent is
		/// Tool.Selector; an Open method that called this then overrides both.
		/// </summary>
		void CloseMainMenuPanels ()
		{
			
			CloseMainMenuLinesPanel ();
			CloseMainMenuShapesPanel ();
			CloseMainMenuTagsPanel ();
			CloseMainMenuAssetsPanel ();
			CloseMainMenuMaterialsPanel ();
			CloseMainMenuSaverPanel();
			CloseMainMenuMultiplayerPanel ();
			CloseMainMenuUtilitiesPanel ();
			CloseMainMenuSettingsPanel ();
		}

		/// <summary>
		/// CloseMainMenuPanels must come first: in the other order the closes would hide the full
		/// bottom panel again and leave Tool.Selector, not Tool.Lines, as the last event.
		/// </summary>
		public void OpenMainMenuLinesPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUILinesPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonLinesSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonLinesUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Lines);
		}

		/// <summary>
		/// Called directly, this collapses the shared panels and reports Tool.Selector even when a
		/// different panel is the one left open.
		/// </summary>
		public void CloseMainMenuLinesPanel ()
		{
			JalvirelCreatorUILinesPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonLinesSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonLinesUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Same sequence as the Lines panel, ending with Tool.Shapes after the nine Tool.Selector
		/// events from the closes.
		/// </summary>
		public void OpenMainMenuShapesPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUIShapesPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonShapesSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonShapesUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Shapes);
		}

		/// <summary>
		/// Resets only the Shapes animator and buttons, along with the shared full and collapsed
		/// panels.
		/// </summary>
		public void CloseMainMenuShapesPanel ()
		{
			JalvirelCreatorUIShapesPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonShapesSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonShapesUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Leaves Tags Selected active and Tags UnSelected inactive, and reports Tool.Tags last.
		/// </summary>
		public void OpenMainMenuTagsPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUITagsPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonTagsSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonTagsUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Tags);
		}

		/// <summary>
		/// Reporting Tool.Selector returns the tool choice to selection when Tags closes.
		/// </summary>
		public void CloseMainMenuTagsPanel ()
		{
			JalvirelCreatorUITagsPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonTagsSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonTagsUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Opens Assets after closing all panels, so no other panel animator is left with PanelOpen
		/// set.
		/// </summary>
		public void OpenMainMenuAssetsPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUIAssetsPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonAssetsSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonAssetsUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Assets);
		}

		/// <summary>
		/// Also called once from CloseMainMenuPanels by every Open method, so this runs even when
		/// Assets was never open.
		/// </summary>
		public void CloseMainMenuAssetsPanel ()
		{
			JalvirelCreatorUIAssetsPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonAssetsSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonAssetsUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Opens Materials and reports Tool.Materials as the final value.
		/// </summary>
		public void OpenMainMenuMaterialsPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUIMaterialsPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonMaterialsSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonMaterialsUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Materials);
		}

		/// <summary>
		/// Switches the Materials buttons back to the unselected object and collapses the shared
		/// panels.
		/// </summary>
		public void CloseMainMenuMaterialsPanel ()
		{
			JalvirelCreatorUIMaterialsPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonMaterialsSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonMaterialsUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Opens Multiplayer and reports Tool.Multiplayer after the closes.
		/// </summary>
		public void OpenMainMenuMultiplayerPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUIMultiplayerPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonMultiplayerSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonMultiplayerUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Multiplayer);
		}

		/// <summary>
		/// Sets the Multiplayer animator's PanelOpen to false and reports Tool.Selector.
		/// </summary>
		public void CloseMainMenuMultiplayerPanel ()
		{
			JalvirelCreatorUIMultiplayerPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonMultiplayerSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonMultiplayerUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Opens Utilities and reports Tool.Utilities after the closes.
		/// </summary>
		public void OpenMainMenuUtilitiesPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUIUtilitiesPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonUtilitiesSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonUtilitiesUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Utilities);
		}

		/// <summary>
		/// Collapses the menu and restores the Utilities unselected button.
		/// </summary>
		public void CloseMainMenuUtilitiesPanel ()
		{
			JalvirelCreatorUIUtilitiesPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonUtilitiesSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonUtilitiesUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Opens Settings and reports Tool.Settings after the closes.
		/// </summary>
		public void OpenMainMenuSettingsPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUISettingsPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonSettingsSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonSettingsUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Settings);
		}

		/// <summary>
		/// Sets the Settings animator's PanelOpen to false, swaps its buttons back and reports
		/// Tool.Selector.
		/// </summary>
		public void CloseMainMenuSettingsPanel ()
		{
			JalvirelCreatorUISettingsPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonSettingsSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonSettingsUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}

		/// <summary>
		/// Opens Saver and reports Tool.Saver; Saver is closed sixth in CloseMainMenuPanels, which
		/// changes only the order of the Tool.Selector events.
		/// </summary>
		public void OpenMainMenuSaverPanel ()
		{
			CloseMainMenuPanels();
			JalvirelCreatorUISaverPanelAnimator.SetBool ("PanelOpen", true);
			JalvirelCreatorUIMainMenuButtonSaverSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuButtonSaverUnSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (false);
			OnMenuItemSelected.Invoke(Tool.Saver);
		}

		/// <summary>
		/// Restores the Saver unselected button, collapses the shared panels and reports
		/// Tool.Selector.
		/// </summary>
		public void CloseMainMenuSaverPanel ()
		{
			JalvirelCreatorUISaverPanelAnimator.SetBool ("PanelOpen", false);
			JalvirelCreatorUIMainMenuButtonSaverSelected.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuButtonSaverUnSelected.gameObject.SetActive (true);
			JalvirelCreatorUIMainMenuFullPanelBottom.gameObject.SetActive (false);
			JalvirelCreatorUIMainMenuCollapsedPanel.gameObject.SetActive (true);
			OnMenuItemSelected.Invoke(Tool.Selector);
		}
	}
}
