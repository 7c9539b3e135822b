/*
 * Runs a timed multi-stage show when a collider enters the trigger, with switcher blocking
 * re-entry until it ends. An intro shows otherstuff and then blockers. Four stages (otherstuff2 to
 * otherstuff5, each with its paint object) follow, each replacing the previous one every 13 s.
 * VictorySound runs alongside and restarts the victory audio. A cleanup phase then plays the
 * completion audio.
 */
using UnityEngine;
using System.Collections;

public class TeleportCollide_Custom2 : TeleportCollideRoot
{
    
    public GameObject otherparts;
    public GameObject otherstuff;
    public GameObject otherstuff2;
    public GameObject otherstuff2paint;
    public GameObject otherstuff3;
    public GameObject otherstuff3paint;
    public GameObject otherstuff4;
    public GameObject otherstuff4paint;
    public GameObject otherstuff5;
    public GameObject otherstuff5paint;
    public GameObject blocker1;
    public GameObject blocker2;
    public GameObject blocker3;
    public GameObject CustomTankAudio;
    public GameObject CompleteAudio;
    public GameObject VictoryAudio;
    public GameObject labels;
    public float timeUntilActivate = 0;
    public float animationtime;
    public float otherstuffstarts;
    public float otherstuffstops;
    public float otherstuff2starts;
    public float otherstuff2stops;
    public float otherstuff3starts;
    public float otherstuff3stops;
    public float otherstuff4starts;
    public float otherstuff4stops;
    public float otherstuff5starts;
    public float otherstuff5stops;
    public bool switcher = false;

    private float countDown;

    private bool focused = false;

    private bool teleporting = false;

    private float timeLookedAt;

    private GameObject player;
    void OnTriggerEnter(Collider other)
    {
        // A full run takes 3+2.5+4+13*4+3+6.5 = 71 seconds, and entries during that time are
        // ignored.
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
        
        otherstuff.gameObject.SetActive(true);
        CustomTankAudio.gameObject.SetActive(true);
        // The timeline from entry is: blocker1 at 3 s, then the swap to blocker3 and otherparts at
        // 5.5 s, and the first stage at 9.5 s.
        yield return new WaitForSeconds(3f);
        blocker1.gameObject.SetActive(true);
        yield return new WaitForSeconds(2.5f);
        otherstuff.gameObject.SetActive(false);
        blocker1.gameObject.SetActive(false);
        blocker3.gameObject.SetActive(true);
        otherparts.gameObject.SetActive(true);
        yield return new WaitForSeconds(4f);
        // Each stage start launches its own VictorySound, which fires 13 s later as that stage is
        // replaced. Stages begin at 9.5, 22.5, 35.5 and 48.5 s, so the sound plays at 22.5, 35.5,
        // 48.5 and 61.5 s.
        StartCoroutine(VictorySound());
        otherstuff2.gameObject.SetActive(true);
        otherstuff2paint.gameObject.SetActive(true);
        yield return new WaitForSeconds(13f);
        StartCoroutine(VictorySound());
        otherstuff3.gameObject.SetActive(true);
        otherstuff3paint.gameObject.SetActive(true);
        otherstuff2paint.gameObject.SetActive(false);
        otherstuff2.gameObject.SetActive(false);
        yield return new WaitForSeconds(13f);
        StartCoroutine(VictorySound());
        otherstuff4.gameObject.SetActive(true);
        otherstuff4paint.gameObject.SetActive(true);
        otherstuff3paint.gameObject.SetActive(false);
        otherstuff3.gameObject.SetActive(false);
        yield return new WaitForSeconds(13f);
        StartCoroutine(VictorySound());
        otherstuff5.gameObject.SetActive(true);
        otherstuff5paint.gameObject.SetActive(true);
        otherstuff4.gameObject.SetActive(false);
        otherstuff4paint.gameObject.SetActive(false);
        yield return new WaitForSeconds(13f);
        // At 61.5 s the cleanup begins: the stage objects go away, blocker2 replaces blocker3 for
        // 3 s, and the tank audio is swapped for the completion audio.
        otherparts.gameObject.SetActive(false);
        otherstuff5.gameObject.SetActive(false);
        blocker2.gameObject.SetActive(true);
        blocker3.gameObject.SetActive(false);
        CustomTankAudio.gameObject.SetActive(false);
        CompleteAudio.gameObject.SetActive(true);
        yield return new WaitForSeconds(3f);
        blocker2.gameObject.SetActive(false);
        yield return new WaitForSeconds(6.5f);
        CompleteAudio.gameObject.SetActive(false);
        // This is cleared at 71 s.
        switcher = false;
    }

    public IEnumerator OnSelectedNext()
    {
        Debug.Log("triggered");

        // This only logs and waits and has no other effect on the scene.
        yield return new WaitForSeconds(otherstuff2starts);

    }
    public IEnumerator VictorySound()
    {
        yield return new WaitForSeconds(13f);
        // Deactivating and reactivating the object makes it go through enable again. This works
        // even if it is still active from the previous stage.
        VictoryAudio.gameObject.SetActive(false);
        VictoryAudio.gameObject.SetActive(true);
    }


}
