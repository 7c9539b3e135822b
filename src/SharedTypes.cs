/*
 * Small shared contracts: avatar parts, group buttons with listeners, and two image formats.
 */
using UnityEngine.Events;

public interface IAvatarPart
{
    void OnAssetsLoaded();
}

public interface IGroupButton
{
    void SetName(string name);
    void AddListener(UnityAction listener);
}

public enum IMGFormat
{
    Tga,
    Jpg
}
