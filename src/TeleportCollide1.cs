/*
 * On trigger entry or Play, plays the audio if one is assigned and the tank's Take 001 animation.
 * After timeUntilActivate it shows the blue arrows, and the red arrows if assigned, then hides
 * them after two further waits. Clearing switcher at the end lets the sequence run again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportCollide1 : TeleportCollideRoot
{
    public float timeUntilActivate;
    public GameObject tank1;
    public GameObject bluearrows;
    public GameObject redarrows;
    public AudioSource audioSource;
    public float bluearrowsstart;
    public float bluearrowsstop;
    public float redarrowsstart;
    public float redarrowsstop;
    public bool switcher = false;
    float countDown = 0.0f;
    
    bool focused = false;
    
    bool teleporting = false;

    float timeLookedAt = 0f;

    private GameObject player;

    void OnTriggerEnter(Collider other)
    {
        Play();
    }

    public void Play()
    {
        if (!switcher)
        {
            StartCoroutine(OnSelected());
        }
    }

    public override IEnumerator OnSelected()
    {
        switcher = true;
        if (this.audioSource != null)
        {
            this.audioSource.Play();
        }
        tank1.GetComponent<Animation>().Play("Take 001");
        yield return new WaitForSeconds(timeUntilActivate);
        bluearrows.gameObject.SetActive(true);

        if (this.redarrows != null)
        {
            this.redarrows.gameObject.SetActive(true);
        }
        // The two waits run back to back, so with 4 and 6 the arrows stay visible for 10 seconds.
        yield return new WaitForSeconds(bluearrowsstart);


        yield return new WaitForSeconds(redarrowsstart);
        bluearrows.gameObject.SetActive(false);

        if (this.redarrows != null)
        {
            this.redarrows.gameObject.SetActive(false);
        }

        switcher = false;
    }
}
