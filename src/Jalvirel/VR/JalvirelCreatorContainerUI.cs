using Jalvirel.VR.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR
{
/// <summary>
/// UI for creator container
/// </summary>
public class JalvirelCreatorContainerUI : MonoBehaviour
{
	public event ContainerSelectedHandler OnContainerSelected;
	public string ContainerId;
	public Text ContainerLabelText;
	public JalvirelSceneButton ContainerButton;
	public GameObject Selector;

	/// <summary>
	/// Select this container
	/// </summary>
	/// <param name="clearSelection"></param>
	public void SelectContainer(bool clearSelection)
	{
		// Throws if nothing has subscribed to OnContainerSelected.
		OnContainerSelected(ContainerId, clearSelection);
	}
}
}
