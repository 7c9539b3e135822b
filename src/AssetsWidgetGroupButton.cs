/*
 * Tree-menu group button whose highlight is a red normal color plus a visible arrow. SetName must
 * run first, since it caches the button's ColorBlock that both color methods edit and write back.
 */
using Jalvirel;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class AssetsWidgetGroupButton : MonoBehaviour, IGroupButton {
	public Text buttonText;
	public Button button;
	public AssetsWidgetGroupButton parentButton;
	public GameObject arrow;

	private ColorBlock colorBlock;

	public void SetName(string name) {
		buttonText.text = name;
		this.gameObject.name = name;
		colorBlock = this.button.colors;
	}

	public void AddListener(UnityAction listener) {
		button.onClick.AddListener(listener);
	}

	public void SetButtonColor() {
		colorBlock.normalColor = Color.red;
		this.button.colors = colorBlock;
		arrow.SetActive(true);
	}

	public void SetButtonColorToDefault() {
		arrow.SetActive(false);
		colorBlock.normalColor = Color.white;
		// Light pink highlight: full red, with green and blue at three quarters.
		colorBlock.highlightedColor = new Color(1.0f, .75f, .75f );
		button.colors = colorBlock;
	}
}
