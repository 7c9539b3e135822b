using UnityEngine;
using UnityEngine.Networking;

using Jalvirel;
using Jalvirel.VR.Tools;
using Jalvirel.BackendSystem;

/// <summary>
/// Has no members, so adding it to a scene has no effect.
/// </summary>
public class BasswoodPlayground : MonoBehaviour {
}
