/*
 * Holds inspector-assigned prefab references for UI, avatars and the laser, plus the height for
 * name displays; several fields are hidden from the Inspector.
 */
using UnityEngine;

public class MSSceneControllerStub : MonoBehaviour 
{
	public GameObject dk2UIPrefab;
	[HideInInspector]
	public GameObject voiceConfigPrefab;
	[HideInInspector]
	public GameObject personalHUDPrefab;
	public GameObject configPanelPrefab;
	public GameObject avatarColorPalettePrefab;
	[HideInInspector]
	public GameObject statsHUDPrefab;

	[HideInInspector]
	public GameObject[] avatarPrefabs;

	public GameObject avatarNameDisplay;

	public LaserPoint laserPrefab;

	public float nameDisplayHeight = 1.9f;
}
