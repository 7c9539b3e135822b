/*
 * Runs a timed sequence when any collider enters the trigger or Play is called. It turns on an
 * audio object and hides the labels, then after a delay plays the tank animation and toggles two
 * effect objects on their own schedules, and finally restores the labels and turns the audio off.
 * The public switcher flag stays set for the whole run and blocks a restart, as does the tank
 * animation still playing. PlayAnimations, inherited from TeleportCollideRoot, starts the sequence
 * without either check.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportCollide : TeleportCollideRoot
{
    public string animationName = "Take 001";
    public float timeUntilActivate = 5.0f;
    public GameObject tank1;
    public GameObject otherstuff;
    public GameObject otherstuff2;
    public GameObject labels;
    public float animationtime;
    public float otherstuffstarts;
    public float otherstuffstops;
    public float otherstuff2starts;
    public float otherstuff2stops;
    public bool switcher = false;
    public GameObject AudioSourceGO;
    public float delayBetweenStartingAudioAndStartingAnimation;
    float countDown = 0.0f;

    bool focused = false;

    bool teleporting = false;

    float timeLookedAt = 0f;

    private GameObject player;
    public bool longDelay = true;

    public void OnTriggerEnter(Collider other)
    {
        Play();
    }

    public void Play()
    {
        if (!switcher && !tank1.GetComponent<Animation>().IsPlaying(animationName))
        {
            StartCoroutine(OnSelected());
        }
    }

    public override IEnumerator OnSelected()
    {
        switcher = true;
        this.AudioSourceGO.SetActive(true);
        labels.gameObject.SetActive(false);
        yield return new WaitForSeconds(delayBetweenStartingAudioAndStartingAnimation);
        // OnSelectedNext runs alongside this coroutine, and its two waits count from this point,
        // so with 2 and 4 otherstuff2 shows from 2 s to 6 s.
        StartCoroutine(OnSelectedNext());

        tank1.GetComponent<Animation>().Play(animationName);
        otherstuff.gameObject.SetActive(true);     
        Debug.Log("attheend");        
        yield return new WaitForSeconds(otherstuffstops);
        labels.gameObject.SetActive(true);
        otherstuff.gameObject.SetActive(false);

        // With longDelay, the run lasts 30 seconds longer and includes a 3-second flash of
        // otherstuff.
        if (this.longDelay)
        {
            yield return new WaitForSeconds(9);
            otherstuff.gameObject.SetActive(true);
            yield return new WaitForSeconds(3);
            otherstuff.gameObject.SetActive(false);
            yield return new WaitForSeconds(18);
        }
        // The sequence ends with otherstuff left active.
        otherstuff.gameObject.SetActive(true);
        this.AudioSourceGO.SetActive(false);
        switcher = false;

    }

    public IEnumerator OnSelectedNext()
    {
        Debug.Log("triggered");
        yield return new WaitForSeconds(otherstuff2starts);
        otherstuff2.gameObject.SetActive(true);
        yield return new WaitForSeconds(otherstuff2stops);
        otherstuff2.gameObject.SetActive(false);
    }
}
