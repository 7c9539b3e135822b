/*
 * Paint-brush orb whose renderer is used as the brush, falling back to its own renderer; while
 * isParented stays false, every Update attaches it 0.02 units above the right controller.
 */
using UnityEngine;
using Jalvirel.VR;

public class JalvirelPaintBrushOrb : MonoBehaviour {
    public Renderer ren;
    bool isParented = false;

	void Start () {
		if(ren == null)
        {
            ren = GetComponent<Renderer>();
        }
	}
	
	void Update () {
        if (!isParented)
        {
            ParentToViveController();
        }
		
	}

    public void ParentToViveController()
    {
        JalvirelVRUtils.AttachToVRController(transform, VRControllerHand.Right, Vector3.up * 0.02f, null, null);
    }
}
