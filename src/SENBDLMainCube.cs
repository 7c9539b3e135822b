using UnityEngine;

/// <summary>
/// The demo's main cube: its glow colour is what the orbiting cubes pulse against, and it makes
/// itself SENBDLGlobal.mainCube so they can find it.
/// </summary>
public class SENBDLMainCube : MonoBehaviour
{
	public Color glowColor;

	void Awake()
	{
		SENBDLGlobal.mainCube = this;
	}
}
