using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

namespace Jalvirel
{
	/// <summary>
	///   <para>A message box canvas.</para>
	/// </summary>
	class JalvirelDialogBox : JalvirelComponent
	{
		/// <summary>
		///   <para>Text of the user message.</para>
		/// </summary>
		public Text DialogText;

		/// <summary>
		///   <para>Prefabto instantiate when you want to display a new button.</para>
		/// </summary>
		public GameObject DialogButtonPrefab;

		/// <summary>
		///   <para>Root object of all buttons.</para>
		/// </summary>
		public Transform DialogButtonsRoot;
		/// <summary>
		/// Must be set through Setup before any dialog call, or the first Instantiate has no
		/// prefab.
		/// </summary>
		static GameObject DialogBoxPrefab = null;
		static JalvirelDialogBox _instance;
		List<GameObject> instantiatedButtons;

		/// <summary>
		///   <para>Gets instantiating script object type.</para>
		/// </summary>
		static JalvirelDialogBox instance
		{
			get
			{
				if (_instance == null)
				{
					// Created on first use and re-created if destroyed, e.g. when a scene unloads.
					var obj = GameObject.Instantiate(DialogBoxPrefab, Vector3.zero, Quaternion.identity);
					_instance = obj.GetComponent<JalvirelDialogBox>();
				}
				return _instance;
			}
		}

		/// <summary>
		///   <para>Setup object prefab.</para>
		/// </summary>
		public static void Setup(GameObject prefab)
		{
			DialogBoxPrefab = prefab;
		}

		/// <summary>
		///   <para>Shows a message.</para>
		/// </summary>
		public static void ShowPopup(string message)
		{
			ShowDialogWithOptions(message);
		}

		/// <summary>
		///   <para>Shows a message with an OK button.</para>
		/// </summary>
		public static void ShowOkDialog(string message, GenericCallbackHolder onOkClicked)
		{
			ShowDialogWithOptions(message, new DialogButton { callback = onOkClicked, buttonText = "OK" });
		}

		public static void ShowOkCancelDialog(string message, GenericCallbackHolder onOkClicked, GenericCallbackHolder onCancelClicked = null)
		{
			ShowDialogWithOptions(message, new DialogButton { callback = onOkClicked, buttonText = "OK" },
				new DialogButton { callback = onCancelClicked, buttonText = "Cancel" });
		}

		/// <summary>
		/// With no buttons, as in ShowPopup, the box has nothing to click, so only Close hides it.
		/// </summary>
		public static void ShowDialogWithOptions(string message, params DialogButton[] buttons)
		{
			instance.DialogText.text = message;
			// The buttons of a dialog that is still open are removed before the new ones are added.
			if (instance.instantiatedButtons != null)
				Close();
			instance.gameObject.SetActive(true);
			instance.instantiatedButtons = new List<GameObject>(buttons.Length);
			foreach (var button in buttons)
			{
				var btn = GameObject.Instantiate(instance.DialogButtonPrefab);
				btn.transform.SetParent(instance.DialogButtonsRoot, false);
				instance.instantiatedButtons.Add(btn);
				var clickInfo = btn.GetComponent<Button>();
				clickInfo.onClick.AddListener(() =>
				{
					instance.btnClick(button.callback);
				});
				// The button prefab must have a Text on its root object, not only on a child.
				btn.GetComponent<Text>().text = button.buttonText;
			}
		}

		public static void Close()
		{
			// Destroy takes effect at the end of the frame, so the buttons vanish together with
			// the hidden box.
			instance.gameObject.SetActive(false);
			foreach (var btn in instance.instantiatedButtons)
			{
				GameObject.Destroy(btn);
			}
			instance.instantiatedButtons.Clear();
		}

		public void btnClick(GenericCallbackHolder callback)
		{
			// Closes before the callback runs, so a callback that opens a new dialog keeps it open.
			Close();
			GenericCallbackHolder.DoCallback(callback);
		}

		/// <summary>
		///   <para>A button of the messagebox.</para>
		/// </summary>
		public class DialogButton
		{
			/// <summary>
			///   <para>To call after user has pressed this button.</para>
			/// </summary>
			public GenericCallbackHolder callback;

			/// <summary>
			///   <para>Text of the button.</para>
			/// </summary>
			public string buttonText;
		}
	}
}
