// Stand-in for the SteamVR plugin's SteamVR_ControllerManager: holds the left and right controllers and gives them device indices.
// Each frame a SteamVR_TrackedObject on left or right whose index is None gets the stand-in's fixed one: left Device1,
// right Device2 (so SteamVR_Controller.SetState(1, …) drives the left controller and SetState(2, …) the right).
using UnityEngine;

public class SteamVR_ControllerManager : MonoBehaviour
{
    public GameObject left;
    public GameObject right;

    void Awake() { AssignIndices(); }

    void Update() { AssignIndices(); }

    private void AssignIndices()
    {
        Assign(left, SteamVR_TrackedObject.EIndex.Device1);
        Assign(right, SteamVR_TrackedObject.EIndex.Device2);
    }

    private static void Assign(GameObject controller, SteamVR_TrackedObject.EIndex index)
    {
        if (controller == null)
            return;
        var tracked = controller.GetComponent<SteamVR_TrackedObject>();
        if (tracked != null && tracked.index == SteamVR_TrackedObject.EIndex.None)
            tracked.index = index;
    }
}
