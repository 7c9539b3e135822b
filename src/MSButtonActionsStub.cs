/*
 * Holds a selectable button action and a coroutine for hooking a listener onto a UnityEvent. After
 * one frame it stores the event in eventStub and adds the listener. One frame later it logs and
 * invokes the event.
 */
using System.Collections;
using UnityEngine.Events;
using UnityEngine.UI;

public class MSButtonActionsStub : UnityEngine.MonoBehaviour
{
	public enum Actions { GeneralConfigPanel, VoiceConfigPanel, FPSToggle, PingToggle, AvatarColorPicker, ChooseAvatarColor, InstantiateRemoteObject, CLOSE_PARENT_PANEL, SWITCH_TO_THIS_PANEL }
	public Actions buttonAction;

	public IEnumerator AddCallback(UnityEvent evt, UnityAction call)
	{
        UnityEngine.Debug.Log("AddCallback...");
		// When the coroutine is run through StartCoroutine, each yield return null waits one
		// frame.
		yield return null;
        UnityEngine.Debug.Log("...setup");
        eventStub = evt;
		eventStub.AddListener(call);

		yield return null;
		if (eventStub != null)
        {
            UnityEngine.Debug.Log("Event stub not null...", this.gameObject);
        }
        else
        {
            UnityEngine.Debug.LogWarning("NULL EVENT STUB...", this.gameObject);
        }
        eventStub.Invoke();
	}
    public UnityEvent eventStub;
}
