using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// A five-slot carousel: the centre item and two on each side glide to fixed targets around the
/// current index.
/// </summary>
public class MenuController : MonoBehaviour
{
    public LerpableObject[] menuItems;
    /// <summary>
    /// Any integer works; GetCircularIndex wraps it into range.
    /// </summary>
    public int startingIndex;
    private int currentIndex;

    public Transform targetFarLeft, targetLeft, targetMain, targetRight, targetFarRight;

    // Called on scene load
    void Start()
    {
        SetUpMenu();
    }

    // All menu setup at start
    private void SetUpMenu()
    {
        currentIndex = startingIndex;
        // Needs at least one menu item, because mod by zero length throws DivideByZeroException.
        CenterToIndex(currentIndex);
    }

    // Called on left side input
    public void MoveLeft()
    {
        // The new layout is applied before the index changes, so both stay in step.
        CenterToIndex(currentIndex - 1);
        currentIndex -= 1;
    }

    // Called on right side input
    public void MoveRight()
    {
        CenterToIndex(currentIndex + 1);
        currentIndex += 1;
    }

    // Sets the 5 parent objects to their desired transform onscreen
    private void CenterToIndex(int index)
    {
        menuItems[GetCircularIndex(index - 2)].LerpTowardsAndParent(targetFarLeft);
        menuItems[GetCircularIndex(index - 1)].LerpTowardsAndParent(targetLeft);
        menuItems[GetCircularIndex(index)].LerpTowardsAndParent(targetMain);
        menuItems[GetCircularIndex(index + 1)].LerpTowardsAndParent(targetRight);
        menuItems[GetCircularIndex(index + 2)].LerpTowardsAndParent(targetFarRight);

        // Only the centre item (i == 0) stays clickable; the four side items are switched off.
        for (int i = -2; i < 3; i++)
        {
            if (menuItems[GetCircularIndex(index + i)].GetComponent<VRClickableObject>() != null)
                menuItems[GetCircularIndex(index + i)].GetComponent<VRClickableObject>().enabled = (i == 0);
        }
    }

    // Circular buffer:
    // Gets the circular index to allow the menu to go around in a circle
    // i.e. if you're on the first item (Item[0]) and 
    // try to go one more left, it will go to the last item, then the one before it
    // The same happens if you are moving right
    private int GetCircularIndex(int index)
    {
        Debug.Log("MOD: " + mod(index, menuItems.Length));
        return mod(index, menuItems.Length);
    }

    private int mod(int x, int m)
    {
        // The C# % operator keeps the sign of the left operand, so m is added back. Example: x =
        // -1, m = 5 gives (-1 + 5) % 5 = 4.
        return (x % m + m) % m;
    }
}
