/*
 * Abstract base for creator tools: subclasses supply selection events and Equip/UnEquip, with
 * ToolEquipped defaulting to false.
 */
using UnityEngine;

namespace Jalvirel.VR.Tools
{
    
    public abstract class JalvirelCreatorTool : JalvirelComponent, IJalvirelCreatorTool
    {
        public abstract event ObjectSelectedEventHandler OnObjectSelected;
        public abstract event ObjectUnSelectedEventHandler OnObjectUnSelected;
        public bool ToolEquipped = false;
        public abstract void Equip();
        public abstract void UnEquip();
    }
    
}
