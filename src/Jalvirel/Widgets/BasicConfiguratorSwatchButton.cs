/*
 * Configures a swatch button by appending an action to the JalvirelUIButton's action collection
 * and setting colour, texture or material on the RawImage, both on the same GameObject.
 */
using UnityEngine;

namespace Jalvirel.Widgets
{
	public class BasicConfiguratorSwatchButton : MonoBehaviour , IConfiguratorSwatchButton {

		
		public void SetActionToTakeWhenSwatchButtonIsClicked (JalvirelBaseActionType actionData)
		{
			JalvirelAction tempAct = new JalvirelAction(actionData.GetType(), actionData);
			JalvirelUIButton tempUIAct = GetComponent<JalvirelUIButton>();
			// Each call adds another action and never clears earlier ones, so calling twice leaves
			// both in the collection.
			tempUIAct.actionCollection.Add(tempAct);
		}
		public void SetSwatchColor (Color color)
		{
			var img = GetComponent<UnityEngine.UI.RawImage>();
			img.color = color;
		}
		public void SetSwatchTexture (Texture texture)
		{
			var img = GetComponent<UnityEngine.UI.RawImage>(); 
			img.texture = texture;
		}
		public void SetSwatchMaterial (Material material)
		{
			var img = GetComponent<UnityEngine.UI.RawImage>();		
			img.material = material;
		}
	}
}
