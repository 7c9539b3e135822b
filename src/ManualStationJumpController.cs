/*
 * Each frame, reads keys to move the player through StationTeleportPositions, wrapping around at
 * both ends, and teleports with a JumpToTarget action that Start sets to fade for 0.5 seconds
 * first. Before each jump it switches to first-person mode through PlayerController if FPC is
 * inactive. CurrentStation starts at -1, meaning no station has been visited yet.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ManualStationJumpController : MonoBehaviour {

    public GameObject FPC;
    public Transform[] StationTeleportPositions;
    public int CurrentStation = -1;
    public PlayerController playerController;

    public KeyCode[] NextStation;
    public KeyCode[] PreviousStation;

    private Jalvirel.JalvirelAction.JumpToTarget jumpAction = new Jalvirel.JalvirelAction.JumpToTarget();

	// Use this for initialization
	void Start () {
        jumpAction.fadeBeforeJump = true;
        jumpAction.fadeTimeBeforeJump = 0.5f;
        jumpAction.jumpType = Jalvirel.JalvirelAction.JumpToTarget.JumpType.MoveAndRotateCurrentPlayer;
    }
	
	// Update is called once per frame
	void Update () {

        if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Tab))
        {
            // This only resets the index and does not jump, so a following next-key press lands on
            // station 1 and a previous-key press wraps to the last station.
            CurrentStation = 0; //Let's All go back to the start
        }

        // This is true when any listed key went down this frame; an empty array never triggers.
        if (NextStation.Any(Input.GetKeyDown))
        {
            MoveToNextStation();
            
        }

        if (PreviousStation.Any(Input.GetKeyDown))
        {
            MoveToPreviousStation();
        }

	}

    IEnumerator waitThenMove(Jalvirel.GenericDelegate method)
    {
        yield return new WaitForSeconds(0.5f);
        method.Invoke();
    }

    void MoveToNextStation()
    {
        checkToActivateFPC();

        if (CurrentStation == -1)
        {
            // From -1, the first next press lands on index 3; if the array has three or fewer
            // entries, the wrap check below sends it to 0 instead.
            CurrentStation = 3; //Jump from the start straight to the fourth station
        }
        else
        {
            CurrentStation++;
        }
        if (CurrentStation >= StationTeleportPositions.Length)
        {
            CurrentStation = 0;
        }
        jumpAction.jumpTarget = this.StationTeleportPositions[CurrentStation];
        jumpAction.PerformAction();
    }

    void MoveToPreviousStation()
    {
        checkToActivateFPC();
        // From -1 or 0, this wraps to the last station.
        CurrentStation--;
        if (CurrentStation < 0)
        {
            CurrentStation = this.StationTeleportPositions.Length - 1;
        }
        jumpAction.jumpTarget = this.StationTeleportPositions[CurrentStation];
        jumpAction.PerformAction();
    }

    void checkToActivateFPC()
    {
        if (!FPC.activeSelf)
        {
            playerController.ToFPC();
        }
    }
}
