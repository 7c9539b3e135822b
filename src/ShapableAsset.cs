/*
 * Lets any instance report its GameObject through a static OnSelect event that all instances
 * share; nothing is raised when no one is subscribed.
 */
using UnityEngine;

public class ShapableAsset : MonoBehaviour
{
    public delegate void ShapableObjectAction(GameObject obj);

    public ShapableAsset()
    {
    }

    public static event ShapableObjectAction OnSelect;

    public void SelectObject()
    {
        if (OnSelect != null)
        {
            OnSelect(this.gameObject);
        }
    }
}
