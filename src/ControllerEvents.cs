/*
 * Argument structs and delegate signatures for controller click, gaze and pointer events. Each
 * handler receives the sender and a copy of the struct.
 */
using UnityEngine;

public struct ClickedEventArgs
{
    public uint controllerIndex;
    public uint flags;
    public float padX;
    public float padY;
}

public delegate void ClickedEventHandler(object sender, ClickedEventArgs e);

public delegate void ControlTakenEventHandler();

public struct GazeEventArgs
{
    public float distance;
}

public delegate void GazeEventHandler(object sender, GazeEventArgs e);

public struct PointerEventArgs
{
    public uint controllerIndex;
    public uint flags;
    public float distance;
    /// <summary>
    /// Transform under the pointer. It is left null in a default-initialized struct.
    /// </summary>
    public Transform target;
}

public delegate void PointerEventHandler(object sender, PointerEventArgs e);
