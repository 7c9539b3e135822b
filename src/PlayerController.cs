/*
 * Switches between three player modes (first-person, animated tour and video) by choosing which
 * player object is active. Each mode restarts the tour animator in its waiting state and sets its
 * FPC Mode flag. The door objects swap only in the first-person and animated modes. The
 * first-person player's starting pose is captured once and restored whenever the animated mode is
 * chosen.
 */
using UnityEngine;

public class PlayerController : MonoBehaviour {

    public GameObject FPCPlayer;
    public GameObject AnimationPlayer;
    public GameObject VideoPlayer;
    public Animator TourAnimation;
    public GameObject AnimatedDoor;
    public GameObject NonAnimatedDoor;

    private Vector3 startFPCPosition;
    private Quaternion startFPCRotation;

    private void Awake()
    {
        // The pose is captured in Awake, before any mode switch can move the player, so
        // ToAnimatedPlayer can put it back here.
        startFPCPosition = FPCPlayer.transform.position;
        startFPCRotation = FPCPlayer.transform.rotation;

    }


    public void ToFPC()
    {
        FPCPlayer.SetActive(true);
        AnimationPlayer.SetActive(false);
        VideoPlayer.SetActive(false);
        AnimatedDoor.SetActive(false);
        NonAnimatedDoor.SetActive(true);
        TourAnimation.Play("Waiting at Beginning");
        TourAnimation.SetBool("FPC Mode", true);
            
    }
	
	public void ToVideo () {
        FPCPlayer.SetActive(false);
        AnimationPlayer.SetActive(false);
        VideoPlayer.SetActive(true);
        // Video mode leaves both door objects as the previous mode set them.
        TourAnimation.Play("Waiting at Beginning");
        TourAnimation.SetBool("FPC Mode", true);
    }

    public void ToAnimatedPlayer()
    {
        FPCPlayer.SetActive(false);
        AnimationPlayer.SetActive(true);
        VideoPlayer.SetActive(false);
        AnimatedDoor.SetActive(true);
        NonAnimatedDoor.SetActive(false);
        TourAnimation.Play("Waiting at Beginning");
        TourAnimation.SetBool("FPC Mode", false);
        FPCPlayer.transform.position = startFPCPosition;
        FPCPlayer.transform.rotation = startFPCRotation;
    }
}
