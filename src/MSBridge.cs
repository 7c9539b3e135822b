/*
 * Relays fade_started on the frame the static Jalvirel fade flag turns true and fade_stopped on
 * the frame it turns false, through the controller interface on MSBootstrap.instance. DoFade waits
 * out any running fade before fading to the named scene over 2 seconds.
 */
using UnityEngine;
using System.Collections;
using MS_Interfaces;

/// <summary>
/// Keeps alive across scene loads and tells the network layer when an Jalvirel screen fade starts
/// and stops.
/// </summary>
public class MSBridge : MonoBehaviour 
{
    /// <summary>
    /// Last fade state that was reported, so each start or stop is relayed once rather than every
    /// frame.
    /// </summary>
    private bool wasFading = false;
    
	void Start () 
    {
        DontDestroyOnLoad(gameObject);
	}

	void Update () 
    {
        // Before the bootstrap sets instance, wasFading stays unchanged, so a fade already running
        // is reported once instance exists.
        if (!MS_Client.MSBootstrap.instance)
            return;

	    if(Jalvirel.JalvirelScreenFadeManager.isFading && !wasFading)
	    {
	        wasFading = true;
	        MSControllerInterface cont = MS_Client.MSBootstrap.instance.GetComponent<MSControllerInterface>();
	        cont.RelayMessage("fade_started", null, null);
	    }
 
	    if (!Jalvirel.JalvirelScreenFadeManager.isFading && wasFading)
	    {
	        wasFading = false;
	        MSControllerInterface cont = MS_Client.MSBootstrap.instance.GetComponent<MSControllerInterface>();
	        cont.RelayMessage("fade_stopped", null, null);
	    }
	}


    void FadeAndLoadScene(string sceneName)
    {
        Debug.Log("Start fade and load..."+sceneName);

        StartCoroutine(DoFade(sceneName));
    }

    IEnumerator DoFade(string sceneName)
    {
        Debug.Log("DoFade");
        while(Jalvirel.JalvirelScreenFadeManager.isFading)
        {
            yield return 0;
        }
        Jalvirel.JalvirelScreenFadeManager.FadeToScene(sceneName, 2.0f);
    }

    void SetupCameraFader(GameObject camGO)
    {
        camGO.AddComponent<Jalvirel.JalvirelCameraFader>();
        Debug.Log("Camera fader attached", camGO);
    }

}
