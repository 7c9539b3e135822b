/*
 * Creator tool contract: a tool is equipped and unequipped, and raises events carrying the
 * GameObject that was selected or unselected. The other delegates pass a GameObject, a
 * ShapableObject or nothing.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
    public delegate void ItemInstantiatedEventHandler(GameObject go);
    public delegate void SelectedEventHandler(ShapableObject piece);
    public delegate void ObjectSelectedEventHandler(GameObject go);
    public delegate void ObjectUnSelectedEventHandler(GameObject go);

    public delegate void GizmoInteractionHandler();

    public interface IJalvirelCreatorTool
    {
        event ObjectSelectedEventHandler OnObjectSelected;
        event ObjectUnSelectedEventHandler OnObjectUnSelected;

        void Equip();
        void UnEquip();
    }
}
