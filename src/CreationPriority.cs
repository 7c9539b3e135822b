/*
 * Holds one integer priority as a component on a GameObject.
 */
using UnityEngine;

public class CreationPriority : MonoBehaviour
{
    public int priority;
}
