/*
 * Center-of-view picker for the main camera. Each frame while the cursor is locked, it casts a ray
 * from the middle of the viewport and marks the hit object with eight translucent corner reticles.
 * On E or left click it either cycles that object's textures or selects it. Selecting copies the
 * hover reticles into opaque ones kept under a separate parent, and clearing hover or selection
 * destroys the matching reticles. Doors under the crosshair open or close on hover alone. Update,
 * CursorHit, Highlight and Select all share the hovered and selected fields, and Update runs
 * CursorHit first so that door and click handling act on this frame's hit.
 */
using UnityEngine;
using Jalvirel.VR;

public class Crosshair : MonoBehaviour {

    /// <summary>
    /// Set by Select and cleared by DeSelect; the Selected property reads and writes it directly.
    /// </summary>
    public GameObject selected;
    /// <summary>
    /// Object under the crosshair this frame. It is null when nothing is hit or when the hit object
    /// is the current selection.
    /// </summary>
    public GameObject hovered;

    public Material highlightMaterial;

	/// <summary>
	/// Maximum raycast length in world units.
	/// </summary>
	public float rayDistance = 3f;
    /// <summary>
    /// Prefab that Highlight clones once per bounds corner.
    /// </summary>
    public GameObject reticle;
    private GameObject hoverReticleParent;
    private GameObject selectReticleParent;
    /// <summary>
    /// One slot per corner of the highlighted bounds, in the same order as the directions array in
    /// Highlight.
    /// </summary>
    private GameObject[] hoverReticles = new GameObject[8];
    private GameObject[] selectReticles = new GameObject[8];
    /// <summary>
    /// Objects with these tags get no reticles and cannot be switched or selected; clicking one
    /// deselects instead.
    /// </summary>
    public string[] tagsToIgnore;

    /// <summary>
    /// Only colliders on these layers can be hit by the center ray.
    /// </summary>
    public LayerMask selectableLayer;

    Bounds combinedBounds;

    // The object hovered at the end of the previous frame, so a door is only closed when a
    // hover begins.
    private GameObject doorHovered;

    public GameObject Hovered
    {
        get
        {
            return hovered;
        }

        set
        {
            hovered = value;
        }
    }

    public GameObject Selected
    {
        get
        {
            return selected;
        }

        set
        {
            selected = value;
        }
    }

    void Awake()
    {

    }

    // Use this for initialization
    void Start()
    {
        Screen.lockCursor = true;
        // Empty containers that group the reticle clones, so that all their renderers can be found
        // with one GetComponentsInChildren call.
        hoverReticleParent = new GameObject("Hover Reticles");
        selectReticleParent = new GameObject("Selection Reticles");
    }

    // Update is called once per frame
    void Update()
    {

        // L or right click toggles the cursor lock, which turns crosshair picking on and off.
        if (Input.GetKeyDown(KeyCode.L) || Input.GetMouseButtonDown(1))
        {
            Screen.lockCursor = !Screen.lockCursor;
        }


        if (Screen.lockCursor)
        {
            CursorHit();
            if (hovered != null)
            {
                // Doors react to hover alone, with no click. A closed door that is not animating
                // opens, and an open door that doesn't auto-close and isn't already closing is
                // closed. Doors that don't auto-close only react when the hover begins.
                var bd = hovered.GetComponent<BaseDoor>();
                if (bd != null)
                {
                    if (!bd.Opened && !bd.OpenAnimation && (bd.autoClose || hovered != doorHovered)) { bd.Open(); }
                    else if (!bd.autoClose && bd.Opened && !bd.CloseAnimation && hovered != doorHovered) { bd.Close(); }
                }
            }
            if (Input.GetKeyDown(KeyCode.E) || Input.GetMouseButtonDown(0))
            {


              

                if (hovered != null && !IgnoreTag(hovered.tag))
                {

                    // Objects with a TextureSwitcher cycle their textures on click instead of
                    // being selected.
                    TextureSwitcher tx = hovered.GetComponent<TextureSwitcher>();

                    if (tx != null)
                    {
                        tx.Switch();
                    }
                    else
                    {
                        Select(hovered);
                    }
                }else
                {
                    // Clicking empty space or an ignored object clears the selection.
                    DeSelect();

                }



            }
        }
        else
        {
            // While the cursor is free, the hover reticles are dropped but the selection is kept.
            if (hovered)
            {
                UnHighlight(hovered);
            }
        }
        // Saved last, so that next frame's door check compares against this frame's final hover.
        doorHovered = hovered;
    }

    void CursorHit()
    {
        // Viewport point (0.5, 0.5) is the screen center, so the ray goes straight through the
        // crosshair along the view.
        Ray ray = Camera.main.ViewportPointToRay(new Vector3(.5f, .5f, 0));

        Debug.DrawRay(Camera.main.transform.position, ray.direction, Color.red);

        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, rayDistance, selectableLayer))
        {
            if (selected)
            {
                // Looking at the current selection clears the previous hover, so the selected object
                // doesn't also get hover markers.
                if (hit.transform.gameObject == selected)
                {
                    if (hovered) UnHighlight(hovered);
                    return;
                }
            }
            // Reticles are rebuilt only when the hit object changes, not on every frame it stays
            // hovered.
            if (hit.transform.gameObject != hovered)
            {
                if (hovered)
                {
                    UnHighlight(hovered);
                }
                Highlight(hit.transform.gameObject);
            }
            hovered = hit.transform.gameObject;
        }
        else


        if (hovered)
        {
            // Nothing was hit; UnHighlight also sets hovered to null.
            UnHighlight(hovered);
        }
        else
        {
            hovered = null;
        }


    }

    /// <summary>
    /// Exact, case-sensitive comparison against each ignored tag.
    /// </summary>
    bool IgnoreTag(string tag)
    {
        foreach (string s in tagsToIgnore)
        {
            if (tag == s)
            {
                return true;
            }
        }
        return false;
    }

    void Highlight(GameObject h)
    {
        // CursorHit still stores an ignored object as hovered, but it gets no reticles.
        if (IgnoreTag(h.tag))
        {
            return;

        }

        // Bounds start from the object's own renderer, or from a zero-size box at its pivot when
        // it has none, so child bounds grow outward from there.
        if (h.GetComponent<Renderer>())
        {
            combinedBounds = h.GetComponent<Renderer>().bounds;
        }
        else
        {
            combinedBounds = new Bounds(h.transform.position, Vector3.zero);
        }

        foreach (GameObject g in hoverReticles)
        {
            Destroy(g);
        }

        // The result includes h's own renderer, which is skipped below because it is already in
        // the starting bounds.
        Renderer[] childRenderers = h.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in childRenderers)
        {
            if (h.GetComponent<Renderer>() != r)
            {
                combinedBounds.Encapsulate(r.bounds);
            }
        }

        Vector3 extents = combinedBounds.extents;

        // Corner offsets are center plus or minus each extent. With extents (1, 2, 3), the first
        // entry is (1, 2, -3). The first four corners use +x and the last four use -x.
        Vector3[] directions = new[]
        {
            new Vector3(extents.x, extents.y, extents.z*-1),
            new Vector3(extents.x, extents.y, extents.z),
            new Vector3(extents.x, extents.y*-1, extents.z*-1),
            new Vector3(extents.x, extents.y*-1, extents.z),

            new Vector3(extents.x*-1, extents.y, extents.z*-1),
            new Vector3(extents.x*-1, extents.y, extents.z),
            new Vector3(extents.x*-1, extents.y*-1, extents.z*-1),
            new Vector3(extents.x*-1, extents.y*-1, extents.z),

        };


        // Each rotation pairs by index with a corner offset above, so both arrays must keep the
        // same order.
        Quaternion[] rotations = new[]
        {
            Quaternion.Euler(90,270,0),
            Quaternion.Euler(90,180,0),
            Quaternion.Euler(0,270,0),
            Quaternion.Euler(0,180,0),
            Quaternion.Euler(90,00,0),
            Quaternion.Euler(90,90,0),
            Quaternion.Euler(00,00,0),
            Quaternion.Euler(00,90,0)
        };




        hoverReticles[0] = Instantiate(reticle, combinedBounds.center + directions[0], rotations[0]);
        hoverReticles[1] = Instantiate(reticle, combinedBounds.center + directions[1], rotations[1]);
        hoverReticles[2] = Instantiate(reticle, combinedBounds.center + directions[2], rotations[2]);
        hoverReticles[3] = Instantiate(reticle, combinedBounds.center + directions[3], rotations[3]);

        hoverReticles[4] = Instantiate(reticle, combinedBounds.center + directions[4], rotations[4]);
        hoverReticles[5] = Instantiate(reticle, combinedBounds.center + directions[5], rotations[5]);
        hoverReticles[6] = Instantiate(reticle, combinedBounds.center + directions[6], rotations[6]);
        hoverReticles[7] = Instantiate(reticle, combinedBounds.center + directions[7], rotations[7]);

        foreach (GameObject g in hoverReticles)
        {
            // Setting transform.parent keeps each reticle's world position.
            g.transform.parent = hoverReticleParent.transform;
        }

        // Accessing r.material gives each clone its own material instance, so setting alpha to 0.4
        // leaves the prefab's shared material unchanged.
        childRenderers = hoverReticleParent.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in childRenderers)
        {
            Color c = r.material.color;
            c.a = .4f;

            r.material.color = c;

        }
    }

    /// <summary>
    /// Destroys every remaining hover reticle, then clears hovered.
    /// </summary>
    void UnHighlight(GameObject gameObject)
    {
        if (hoverReticles != null)
        {

            foreach (GameObject g in hoverReticles)
            {
                if (g != null)
                {
                    Destroy(g);
                }

            }

        }

        hovered = null;
    }

    /// <summary>
    /// Clears the old selection first, then turns the current hover markers into selection markers.
    /// </summary>
    public void Select(GameObject s)
    {
        DeSelect();
        if (selected != s)
        {


            selected = s;


            // The copies must be made before UnHighlight destroys the hover reticles they come
            // from. Selecting an object that has no hover reticles leaves no markers.
            for (int i = 0; i < hoverReticles.Length; i++)
            {

                if (hoverReticles[i] != null)
                {
                    // Instantiate with one argument keeps the source reticle's position and
                    // rotation.
                    selectReticles[i] = Instantiate(hoverReticles[i]);
                    selectReticles[i].transform.parent = selectReticleParent.transform;
                }


            }
            UnHighlight(s);

            Renderer[] childRenderers = selectReticleParent.GetComponentsInChildren<Renderer>();

            foreach (Renderer r in childRenderers)
            {
                Color c = r.material.color;
                // Full alpha marks the selection, against 0.4 for hover.
                c.a = 1f;
                r.material.color = c;
            }

        }
    }

    /// <summary>
    /// Clears selected and destroys every selection reticle that still exists.
    /// </summary>
    public void DeSelect()
    {

        selected = null;

        if (selectReticles != null)
        {

            foreach (GameObject g in selectReticles)
            {
                if (g != null)
                {
                    Destroy(g);
                }

            }
        }
    }
}
