/*
 * Container event delegates. Four take no arguments; the selection ones carry a container id
 * string and a clearSelection flag, or just the flag.
 */
using Jalvirel.VR.Tools;
using UnityEngine;

namespace Jalvirel.VR
{
    public delegate void AddContainerHandler();
    public delegate void RemoveContainerHandler();
    public delegate void DuplicateContainerHandler();
    public delegate void ContainerDuplicatedHandler();

    public delegate void SelectContainerHandler(string containerId, bool clearSelection);

    public delegate void ContainerSelectedHandler(string containerId, bool clearSelection);
    public delegate void SelectedContainerChangedHandler(bool clearSelection);
}
