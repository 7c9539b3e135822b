/*
 * Runs a fixed-schedule sequence on trigger entry or Play. It plays the tank animation, activates
 * an audio object, then turns on arrow, water and swirl objects in stages. Later it swaps the cold
 * and hot swirls for the mixed ones, and after a final hold it switches everything off and clears
 * switcher. The timing comes entirely from literal waits in the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportCollide3 : TeleportCollideRoot
{
    public float timeUntilActivate;
    public GameObject tank1;
    public GameObject coldswirl;
    public GameObject hotswirl;
    public GameObject mixswirl;
    public GameObject bluearrows;
    public GameObject coldarrowsbottom;
    public GameObject waterpouring;
    public GameObject redarrowstop;
    public GameObject waterfrombottom;
    public GameObject waterbigswirls;
    public GameObject mixsarrowsbottom;
    public GameObject TXAaudio;
    public float bluearrowsstart;
    public float bluearrowsstop;
    public float bluearrows2start;
    public float bluearrows2stop;
    public float redarrowsstart;
    public float redarrowsstop;
    public float redarrows2start;
    public float redarrows2stop;
    public float redarrows3start;
    public float redarrow32stop;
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
        tank1.GetComponent<Animation>().Play("Take 001");
        TXAaudio.gameObject.SetActive(true);
        // Timeline from the start: blue arrows and pouring at 2 s, cold swirl and bottom arrows at
        // 5 s, top red arrows at 8 s, hot swirl and bottom water at 11 s, mix stage at 13 s,
        // everything off at 24 s.
        yield return new WaitForSeconds(2);

        bluearrows.gameObject.SetActive(true);
        waterpouring.gameObject.SetActive(true);
        yield return new WaitForSeconds(3);

        coldswirl.gameObject.SetActive(true);
        coldarrowsbottom.gameObject.SetActive(true);

        yield return new WaitForSeconds(3);

        redarrowstop.gameObject.SetActive(true);

        yield return new WaitForSeconds(3);

        hotswirl.gameObject.SetActive(true);
        waterfrombottom.gameObject.SetActive(true);

        yield return new WaitForSeconds(2);
        waterbigswirls.gameObject.SetActive(true);

        // The hot swirl is visible only from 11 s to 13 s, because the step that brings in the
        // mixed swirl also switches it off.
        coldswirl.gameObject.SetActive(false);
        hotswirl.gameObject.SetActive(false);
        coldarrowsbottom.gameObject.SetActive(false);
        mixswirl.gameObject.SetActive(true);
        mixsarrowsbottom.gameObject.SetActive(true);

        yield return new WaitForSeconds(11);


        bluearrows.gameObject.SetActive(false);
        redarrowstop.gameObject.SetActive(false);
        waterpouring.gameObject.SetActive(false);
        waterfrombottom.gameObject.SetActive(false);
        waterbigswirls.gameObject.SetActive(false);
        mixswirl.gameObject.SetActive(false);
        // The cold and hot swirls are already off here, but the shutdown list repeats them so it
        // covers every object the sequence turned on.
        coldswirl.gameObject.SetActive(false);
        hotswirl.gameObject.SetActive(false);
        TXAaudio.gameObject.SetActive(false);
        mixsarrowsbottom.gameObject.SetActive(false);

        switcher = false;
    }

}
