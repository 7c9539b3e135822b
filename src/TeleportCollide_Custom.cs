/*
 * Plays a one-shot sequence when a collider enters the trigger. It hides the labels, plays tank1's
 * "Take 001" clip and toggles otherstuff, while OnSelectedNext toggles otherstuff2 on its own
 * timer. switcher is set for the whole run, so entries during it are ignored.
 */
using UnityEngine;
using System.Collections;

public class TeleportCollide_Custom : TeleportCollideRoot
{
    
    public GameObject tank1;
    public GameObject otherstuff;
    public GameObject otherstuff2;
    public GameObject labels;
    public float timeUntilActivate = 0;
    public float animationtime;
    public float otherstuffstarts;
    public float otherstuffstops;
    public float otherstuff2starts;
    public float otherstuff2stops;
    public bool switcher = false;

    private float countDown;

    private bool focused = false;

    private bool teleporting = false;

    private float timeLookedAt;

    private GameObject player;
    void OnTriggerEnter(Collider other)
    {
        // Because switcher is public, setting it true in the inspector blocks the trigger until a
        // run clears it.
        if (!switcher)
        {
            StartCoroutine(OnSelected());
        }
        
    }

    public override IEnumerator OnSelected()
    {
        switcher = true;
        labels.gameObject.SetActive(false);
        StartCoroutine(OnSelectedNext());
        tank1.GetComponent<Animation>().Play("Take 001");
        otherstuff.gameObject.SetActive(true);
        Debug.Log("attheend");
        yield return new WaitForSeconds(otherstuffstops);
        labels.gameObject.SetActive(true);
        otherstuff.gameObject.SetActive(false);
        yield return new WaitForSeconds(0);
        otherstuff.gameObject.SetActive(true);
        yield return new WaitForSeconds(0);
        // OnSelectedNext also writes otherstuff2, so whichever coroutine acts last decides its
        // state. With otherstuffstops=3, otherstuff2starts=1 and otherstuff2stops=4, this turns it
        // on at about 3 s, and OnSelectedNext turns it off at 5 s.
        otherstuff2.gameObject.SetActive(true);
        yield return new WaitForSeconds(5);
        otherstuff.gameObject.SetActive(false);
        yield return new WaitForSeconds(0);
        otherstuff.gameObject.SetActive(true);
        // This is reached about 5 s after otherstuffstops, and from then on the trigger works
        // again.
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
