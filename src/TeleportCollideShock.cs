/*
 * Any collider entering the trigger starts a fixed timeline. The timeline hides the labels, plays
 * tank1's "Take 001" clip and runs OnSelectedNext alongside to time otherstuff2. Nothing guards
 * against re-entry, so each new entry starts another overlapping timeline on the same objects.
 */
using UnityEngine;
using System.Collections;

public class TeleportCollideShock : TeleportCollideRoot
{
    
    public GameObject tank1;
    public GameObject otherstuff;
    public GameObject otherstuff2;
    public GameObject labels;
    public float animationtime;
    public float otherstuffstarts;
    public float otherstuffstops;
    public float otherstuff2starts;
    public float otherstuff2stops;
    public float timeUntilActivate = 5;

    private float countDown;

    private bool focused = false;

    private bool teleporting = false;

    private float timeLookedAt;

    private GameObject player;
    void OnTriggerEnter(Collider other)
    {
        StartCoroutine(OnSelected());
    }

    public override IEnumerator OnSelected()
    {
        labels.gameObject.SetActive(false);
        StartCoroutine(OnSelectedNext());
        tank1.GetComponent<Animation>().Play("Take 001");
        otherstuff.gameObject.SetActive(true);
        Debug.Log("attheend");
        // After otherstuffstops seconds the labels return and otherstuff blinks: off for 16 s, on
        // for 6 s, off for 23 s, then it stays on.
        yield return new WaitForSeconds(otherstuffstops);
        labels.gameObject.SetActive(true);
        otherstuff.gameObject.SetActive(false);
        yield return new WaitForSeconds(16);
        otherstuff.gameObject.SetActive(true);
        yield return new WaitForSeconds(6);
        otherstuff.gameObject.SetActive(false);
        yield return new WaitForSeconds(23);
        otherstuff.gameObject.SetActive(true);

    }

    public IEnumerator OnSelectedNext()
    {
        Debug.Log("triggered");

        yield return new WaitForSeconds(otherstuff2starts);
        otherstuff2.gameObject.SetActive(true);
        // This delay counts from when otherstuff2 turned on, not from the trigger. With starts=2
        // and stops=5, it is on from 2 s to 7 s.
        yield return new WaitForSeconds(otherstuff2stops);
        otherstuff2.gameObject.SetActive(false);

    }


}
