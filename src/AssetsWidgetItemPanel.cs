/*
 * Exposes the container object that the item panel controller fills with item buttons.
 */
using UnityEngine;
using UnityEngine.Events;
using static Jalvirel.Utils;
public class AssetsWidgetItemPanel : MonoBehaviour
{
    public GameObject rootPanel;
}
