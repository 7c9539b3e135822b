/*
 * Each press of ToggleKeyCode flips renderersEnabled and applies it to every listed renderer. The
 * renderers are only synced on the first press.
 */
using UnityEngine;

public class ToggleVisuals : MonoBehaviour
{

    public Renderer[] renderers;
    public KeyCode ToggleKeyCode;
    public bool renderersEnabled = true;

    void Update()
    {
        if (Input.GetKeyDown(ToggleKeyCode))
        {
            renderersEnabled = !renderersEnabled;
            foreach (Renderer r in renderers)
            {
                r.enabled = renderersEnabled;
            }
        }
    }
}
