/*
 * Shows and hides a tour panel from a keyboard shortcut or the controller's auxiliary button, with
 * a one-second debounce. Awake hides the panel and puts each mapped scene button into a disabled
 * "Checking status..." state, saving its label first. The first show is delayed half a second and
 * may parent the panel to a static hand transform, while later presses just flip its active state.
 * The controller and hand fields are static and shared by all instances.
 */
using UnityEngine;
using UnityEngine.UI;
using MS_Interfaces;

public class TourDispatcher : MonoBehaviour 
{
	[System.Serializable]
	public class ButtonToSceneMap
	{
		public GameObject buttonGO;
		public MSSceneConfiguration sceneConfig;

		[HideInInspector]
		public string originalButtonText;
		[HideInInspector]
		public Button button;
		[HideInInspector]
		public Text text;
	}

	public KeyCode tourPanelShortcutKey = KeyCode.L;

	public static MSControllerInterface controller;
	public GameObject tourPanel;
	public Button toggleCurrentRoomButton;

	public ButtonToSceneMap[] toggleableLoadSceneButtons;

	public static bool attachToHandController = false;
	public static Transform handController;
	private float actionTimeout = 0;

	private void Awake()
	{
		if (tourPanel != null)
		{
			tourPanel.SetActive(false);
		}
		foreach (var loadSceneButtonAssign in toggleableLoadSceneButtons)
		{
			if (loadSceneButtonAssign.buttonGO != null)
			{
				// Requires both a Button and a Text somewhere under buttonGO, because a missing
				// one throws here.
				loadSceneButtonAssign.button = loadSceneButtonAssign.buttonGO.GetComponentInChildren<Button>();
				loadSceneButtonAssign.button.enabled = false;
				loadSceneButtonAssign.text = loadSceneButtonAssign.buttonGO.GetComponentInChildren<Text>();
				loadSceneButtonAssign.originalButtonText = loadSceneButtonAssign.text.text;
				loadSceneButtonAssign.text.text = "Checking status...";
			}
			else
			{
				Debug.LogWarning("Tour button GO is null", gameObject);
			}
		}
	}

	public static void SetController(MSControllerInterface c)
	{
		controller = c;
	}

	bool firstActivate = true;
	/// <summary>
	/// Called only through Invoke by its name string, so renaming it stops the first activation
	/// from happening.
	/// </summary>
	private void FirstSetup()
	{
		if (tourPanel != null)
		{
			tourPanel.SetActive(true);
			if (attachToHandController && handController != null)
			{
				tourPanel.transform.SetParent(handController);
				// Lays the panel flat relative to the hand and lifts it 0.025 units along the
				// hand's local up axis.
				tourPanel.transform.localEulerAngles = new Vector3(90, 0, 0);
				tourPanel.transform.localPosition = Vector3.up * 0.025f;
			}
			else if(attachToHandController)
			{
				Debug.LogWarning("Activate tour interface, but no hand to attach it to");
			}
			else
			{
				Debug.Log("No hand controller, but don't think I'm using it...");
			}
		}
	}

	public void ToggleCurrentRoomState()
	{
		if (controller != null)
			controller.ToggleRoomButtonEvent();
	}

	private void Update()
	{
		if(tourPanel == null)
		{
			return;
		}
		if (Time.time <= actionTimeout)
		{
			// Current action hasn't timed out, don't trigger
			return;
		}

		if (Input.GetKeyDown(tourPanelShortcutKey) || (controller != null && controller.GetInputButton(MSInterfaceTypes.Buttons.Auxiliary)))
		{
			// Guests who are not admins can neither open nor close the panel, and this return
			// skips the debounce, so the next frame checks input again.
			if (controller != null && !controller.UserIsAdmin() && controller.UserIsGuest())
			{
				return;
			}
			Debug.LogWarning("TOGGLE TOURPANEL");
			if (!tourPanel.activeSelf)
			{
				Debug.LogWarning("NOT ACTIVE");
				if (firstActivate)
				{
					Debug.LogWarning("FIRST");
					firstActivate = false;
					// The one-second debounce outlasts this half-second delay, so the next
					// accepted press finds the panel already shown by FirstSetup and hides it.
					Invoke("FirstSetup", 0.5f);
				}
				else
				{
					tourPanel.SetActive(true);
				}
			}
			else
			{
				Debug.LogWarning("TURN OFF");
				tourPanel.SetActive(false);
			}
			// Giving the user a 1 second debounce... It's a bit annoying to dismiss / show it quickly;
			actionTimeout = Time.time + 1;
		}
	}
}
