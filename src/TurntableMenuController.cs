/*
 * Runs a wrap-around turntable menu: each left or right move shifts the current index by one, sets
 * which items are clickable and how their targets are scaled and shown, then turns the turntable
 * center 45 degrees by lerping it toward a rotated target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TurntableMenuController : MonoBehaviour
{
    public LerpableObject[] menuItems;
    public Transform[] targets;
    public Transform turntableCenterTarget;
    public LerpableObject turntableCenter;
    private int currentIndex;
    public LineRenderer[] lines;
    public Transform lineEmissionPoint;

    void Start()
    {
        SetUpMenu();
    }

    private void SetUpMenu()
    {
        // At start, have all objects in order
        SetUiAtIndex(currentIndex);
    }

    // On left side input, lower indexes
    public void MoveLeft()
    {
        SetUiAtIndex(currentIndex - 1);
        currentIndex -= 1;

        StartCoroutine(RotateLeft());
    }

    // On right side input, raise indexes
    public void MoveRight()
    {
        SetUiAtIndex(currentIndex + 1);
        currentIndex += 1;

        StartCoroutine(RotateRight());
    }

    IEnumerator RotateRight()
    {
        // Detaching first stops the center, which a finished lerp parents to the target, from
        // snapping when the target rotates.
        turntableCenter.transform.SetParent(null);
        yield return new WaitForEndOfFrame();

        // Rotations accumulate: each step adds 45 degrees about y, so two right moves from 0 give
        // 90.
        turntableCenterTarget.localEulerAngles = turntableCenterTarget.localEulerAngles + new Vector3(0, 45, 0);

        turntableCenter.LerpTowardsAndParent(turntableCenterTarget);
    }

    IEnumerator RotateLeft()
    {
        turntableCenter.transform.SetParent(null);
        yield return new WaitForEndOfFrame();

        turntableCenterTarget.localEulerAngles = turntableCenterTarget.localEulerAngles - new Vector3(0, 45, 0);

        turntableCenter.LerpTowardsAndParent(turntableCenterTarget);
    }

    /// <summary>
    /// Only the items at offsets -1, 0 and +1 stay clickable; the ones two steps away are disabled.
    /// </summary>
    private void SetUiAtIndex(int index)
    {
        // Toggling pickup script enabled to avoid issue with clicking backwards options
        for (int i = -2; i < 3; i++)
        {
            if (menuItems[GetCircularIndex(index + i)].GetComponent<VRClickableObject>() != null)
                menuItems[GetCircularIndex(index + i)].GetComponent<VRClickableObject>().enabled = !(i > 1 || i < -1);
        }

        // Scales by distance: 1.1 at the center, 0.5 one step away, 0.2 two steps away.
        targets[GetCircularIndex(index)].transform.localScale = new Vector3(1.1f, 1.1f, 1.1f);
        targets[GetCircularIndex(index - 1)].localScale = new Vector3(0.5f, 0.5f, 0.5f);
        targets[GetCircularIndex(index + 1)].localScale = new Vector3(0.5f, 0.5f, 0.5f);
        targets[GetCircularIndex(index - 2)].localScale = new Vector3(0.2f, 0.2f, 0.2f);
        targets[GetCircularIndex(index + 2)].localScale = new Vector3(0.2f, 0.2f, 0.2f);

        // Only targets at offsets -1 to 1 stay active; those two to four steps away are hidden, so
        // with 8 items at index 0, targets 7, 0 and 1 show.
        for (int i = -4; i < 5; i++)
        {
            if (i > 1 || i < -1)
                targets[GetCircularIndex(index + i)].gameObject.SetActive(false);
            else
                targets[GetCircularIndex(index + i)].gameObject.SetActive(true);
        }
    }

    // Circular index allows wrapping
    private int GetCircularIndex(int index)
    {
        return mod(index, menuItems.Length);
    }

    private int mod(int x, int m)
    {
        // Adding m before the second modulo keeps results non-negative for negative x, so x = -1,
        // m = 5 gives (-1 + 5) % 5 = 4.
        return (x % m + m) % m;
    }

    public void RefreshMenuItems()
    {
        menuItems[GetCircularIndex(currentIndex)].ResetTransform();
        menuItems[GetCircularIndex(currentIndex - 1)].ResetTransform();
        menuItems[GetCircularIndex(currentIndex + 1)].ResetTransform();
    }

}
