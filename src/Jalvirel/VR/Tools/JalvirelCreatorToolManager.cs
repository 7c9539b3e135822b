using Jalvirel;
using Jalvirel.VR.Tools;
using Jalvirel.Widgets;
using UnityEngine;

namespace Jalvirel.VR.Tools
{
    /// <summary>
    /// Manager for Jalvirel Creator Tools/Widgets
    /// </summary>
    public class JalvirelCreatorToolManager : MonoBehaviour
    {
	    /// <summary>
	    /// Tool Equipped
	    /// </summary>
	    private Tool  equippedTool;
	    
        public JalvirelSelectorWidget SelectorTool;
        public JalvirelLinesWidget LinesTool;
        public JalvirelShapesWidget ShapesTool;
        public JalvirelTagsWidget TagsTool;
        public JalvirelAssetsWidget AssetsTool;
        public JalvirelMaterialsPainterWidget MaterialsTool;
        public JalvirelMultiplayerWidget MultiplayerTool;
        public JalvirelTapeMeasureUtility UtilitiesTool;
        public JalvirelConfigurationSaverWidget SaverTool;

        /// <summary>
        /// Unequip all tools
        /// </summary>
        public void Init()
        {
            // Unequips every tool regardless of equippedTool, leaving equippedTool unchanged.
            MultiplayerTool.UnEquip();
            SelectorTool.UnEquip();
            LinesTool.Unequip();
            ShapesTool.UnEquip();
            TagsTool.Unequip();
            AssetsTool.UnEquip();
            MaterialsTool.UnEquip();
            MultiplayerTool.UnEquip();
            UtilitiesTool.UnEquip();
            SaverTool.UnEquip();
        }
	    
	    /// <summary>
	    /// Unequip all tools, just unequips the currently equipped tool
	    /// </summary>
	    public void UnEquip()
	    {
		    // Only the tool recorded as equipped is unequipped.
		    switch(equippedTool)
		    {
				case Tool.None:
					break;
			    case  Tool.Selector:
				    SelectorTool.UnEquip();
					break;
			    case Tool.Lines:
				    LinesTool.Unequip();
					break;
				case  Tool.Shapes:
					ShapesTool.UnEquip();
					break;
				case  Tool.Tags:
					TagsTool.Unequip();
					break;
				case  Tool.Assets:
					AssetsTool.UnEquip();
					break;
				case  Tool.Materials:
					MaterialsTool.UnEquip();
					break;
				case  Tool.Multiplayer:
					MultiplayerTool.UnEquip();
					break;
				case  Tool.Utilities:
					UtilitiesTool.UnEquip();
					break;
				case  Tool.Saver:
					SaverTool.UnEquip();
					break;			    
			}
			// Reset after the switch so the state reads None even for a tool that was already off.
			equippedTool = Tool.None;  // reset to none no matter what happens.
	    }

        /// <summary>
        /// Equip Selection Tool
        /// </summary>
        public void EquipSelector()
        {
	        // Each Equip method does nothing when its tool is already the equipped one.
	        if (equippedTool != Tool.Selector)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (SelectorTool)
		        {
			        SelectorTool.Equip();
			        equippedTool = Tool.Selector;
			        
		        }
		        else
		        {
			        // When the tool is not assigned, the state stays None.
			        equippedTool = Tool.None;
		        }
	        }
        }
        /// <summary>
        /// Equip Lines Tool
        /// </summary>
        public void EquipLines()
        {
	        if (equippedTool != Tool.Lines)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (LinesTool)
		        {
			        LinesTool.Equip();
			        equippedTool = Tool.Lines;
		        }
		        else
		        {
			        // When the tool is not assigned, the state stays None.
			        equippedTool = Tool.None;
		        }
	        }
        }
        /// <summary>
        /// Equip Shapes Tool
        /// </summary>
        public void EquipShapes()
        {
	        if (equippedTool != Tool.Shapes)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (ShapesTool)
		        {
			        ShapesTool.Equip();
			        equippedTool = Tool.Shapes;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }
        }
        /// <summary>
        /// Equip Tags Tool
        /// </summary>
        public void EquipTags()
        {
	        if (equippedTool != Tool.Tags)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (TagsTool)
		        {
			        TagsTool.Equip();
			        equippedTool = Tool.Tags;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }	        
        }
        /// <summary>
        /// Equip Assets Tool
        /// </summary>
        public void EquipAssets()
        {
	        if (equippedTool != Tool.Assets)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (AssetsTool)
		        {
			        AssetsTool.Equip();
			        equippedTool = Tool.Assets;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }	        
        }
        /// <summary>
        /// Equip Materials Tool
        /// </summary>
        public void EquipMaterials()
        {
	        if (equippedTool != Tool.Materials)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (MaterialsTool)
		        {
			        MaterialsTool.Equip();
			        equippedTool = Tool.Materials;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }	        
        }
        /// <summary>
        /// Equips Multiplayer Tool
        /// </summary>
        public void EquipMultiplayer()
        {
	        if (equippedTool != Tool.Multiplayer)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (MultiplayerTool)
		        {
			        MultiplayerTool.Equip();
			        equippedTool = Tool.Multiplayer;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }
        }
        /// <summary>
        /// Equips Utilities Tool
        /// </summary>
        public void EquipUtilities()
        {
	        if (equippedTool != Tool.Utilities)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (UtilitiesTool)
		        {
			        UtilitiesTool.Equip();
			        equippedTool = Tool.Utilities;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }	        
        }
        /// <summary>
        /// Equips Configuration Saver Tool
        /// </summary>
        public void EquipSaver()
        {
	        if (equippedTool != Tool.Saver)//if we're currently in use, no action required
	        {
		        UnEquip();//unequip the current tool before switching
		        if (SaverTool)
		        {
			        SaverTool.Equip();
			        equippedTool = Tool.Saver;
		        }
		        else
		        {
			        equippedTool = Tool.None;
		        }
	        }	        
        }
    }
}
