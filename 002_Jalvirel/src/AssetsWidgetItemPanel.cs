using UnityEngine;
using UnityEngine.Events;
using static Utils;
/// <summary>
/// Holds the transform that item buttons are parented under.
/// </summary>
public class AssetsWidgetItemPanel : MonoBehaviour
{
    public GameObject rootPanel;
}
