/*
 * Swatch button contract: it is given the action to run when clicked, and it shows a color,
 * texture or material.
 */
using UnityEngine;

namespace Jalvirel.Widgets
{
    public delegate void ConfigurationLoadedEventHandler();

    public interface IConfiguratorSwatchButton
    {
        void SetActionToTakeWhenSwatchButtonIsClicked(JalvirelBaseActionType actionData);
        void SetSwatchColor(Color color);
        void SetSwatchTexture(Texture texture);
        void SetSwatchMaterial(Material material);
    }
}
