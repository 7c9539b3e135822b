/*
 * When a collider enters the trigger and no run is in progress, plays the tank animation and the
 * three swirl animations. After timeUntilActivate it reveals four arrow groups on a schedule,
 * hides them all together, and clears switcher. Apart from timeUntilActivate, every wait is a
 * literal in the coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportCollide2 : TeleportCollideRoot
{
    public float timeUntilActivate;
    public GameObject tank1;
    public GameObject coldswirl;
    public GameObject hotswirl;
    public GameObject mixswirl;
    public GameObject bluearrows;
    public GameObject bluearrows2;
    public GameObject redarrows;
    public GameObject redarrows2;
    public float bluearrowsstart;
    public float bluearrowsstop;
    public float bluearrows2start;
    public float bluearrows2stop;
    public float redarrowsstart;
    public float redarrowsstop;
    public float redarrows2start;
    public float redarrows2stop;
    public bool switcher = false;
    float countDown = 0.0f;
    
    bool focused = false;
    
    bool teleporting = false;

    float timeLookedAt = 0f;

    private GameObject player;

    void OnTriggerEnter(Collider other)
    {
        // This class has no Play method, so besides this trigger only PlayAnimations starts the
        // sequence, and that call skips the switcher check.
        if (!switcher)
        {
            StartCoroutine(OnSelected());
        }
    }

    public override IEnumerator OnSelected()
    {
        switcher = true;
        tank1.GetComponent<Animation>().Play("Take 001");
        coldswirl.GetComponent<Animation>().Play("Cold_Arrow");
        hotswirl.GetComponent<Animation>().Play("Hot_Arrow");
        mixswirl.GetComponent<Animation>().Play("Mix_Arrow");
        Debug.Log("triggered");
        // Calling timeUntilActivate T: both blue groups appear at T, the first red group at T+6,
        // the second at T+13, and all four hide at T+28.
        yield return new WaitForSeconds(timeUntilActivate);
        bluearrows.gameObject.SetActive(true);
        // A zero wait still yields, so bluearrows2 appears a frame after bluearrows.
        yield return new WaitForSeconds(0);
        bluearrows2.gameObject.SetActive(true);
        yield return new WaitForSeconds(6);
        redarrows.gameObject.SetActive(true);
        yield return new WaitForSeconds(7);
        redarrows2.gameObject.SetActive(true);
       
        yield return new WaitForSeconds(15);
        bluearrows.gameObject.SetActive(false);
        redarrows.gameObject.SetActive(false);
        bluearrows2.gameObject.SetActive(false);
        redarrows2.gameObject.SetActive(false);

        switcher = false;
    }

}
