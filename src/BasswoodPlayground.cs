/*
 * An empty MonoBehaviour; it declares no fields or methods.
 */
using UnityEngine;
using UnityEngine.Networking;

using Jalvirel;
using Jalvirel.VR.Tools;

public class BasswoodPlayground : MonoBehaviour {
}
