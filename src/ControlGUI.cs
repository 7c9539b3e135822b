/*
 * Builds an on-screen "Commands" window for the scene. Start gathers the lights tagged "light",
 * the camera names and the crosshair once. Each OnGUI pass then draws the window, and its
 * DoControls callback runs the light toggle and the camera picker. While the crosshair holds a
 * selection, it also offers a texture panel. The panel's open state is kept across frames in
 * switchTexture2, while switchTexture1 records only this pass's button press.
 */
using UnityEngine;

public class ControlGUI : MonoBehaviour {
	public GameObject[] cameras;
	public Texture[] textures;
	
	private Crosshair crosshair;
	private GameObject[] lights;
	
	private Rect windowRect = new Rect(20, 20, 75, 50);
	private int camSelect = -1;
	private string[] camNames;
	private Vector2 camScroll = Vector2.zero;
	public float cameraScrollboxHeight = 60f;
	public float cameraScrollboxWidth = 200f;
	public float cameraButtonHeight = 40f;
	public float cameraButtonWidth = 190f;
	private string[] texNames;
	private bool switchTexture1;
	private bool switchTexture2;
	private Vector2 textureScroll = Vector2.zero;
	public float textureScrollboxHeight = 100f;
	public float textureScrollboxWidth = 200f;
	public float textureButtonHeight = 290f;
	public float textureButtonWidth = 100f;
	private int textureSelect;

	// Use this for initialization
	void Start () {
		lights = GameObject.FindGameObjectsWithTag("light");
		camNames = new string[cameras.Length];
		texNames = new string[textures.Length];
		for(int i = 0; i < cameras.Length; i++)
		{
			camNames[i] = cameras[i].name;
		}
		for(int i = 0; i < textures.Length; i++)
		{
			texNames[i] = textures[i].name;
		}
		crosshair = GameObject.FindGameObjectWithTag("crosshair").GetComponent<Crosshair>();
	}
	
	// Update is called once per frame
	void Update () {
		
	}
	
	void OnGUI()
	{
		/*** Window Creation Stuff ***/ 
		windowRect = GUILayout.Window(
			0, 
			windowRect, 
			DoControls, 
			"Commands"
			);
		
		// Keeps the dragged window fully on screen; with an 800-pixel-wide screen and a 75-wide
		// window, x stays between 0 and 725.
		windowRect.x = Mathf.Clamp(windowRect.x, 0, Screen.width - windowRect.width);
		windowRect.y = Mathf.Clamp(windowRect.y, 0, Screen.height - windowRect.height);
	}
	
	void DoControls(int windowID)
	{
		/*** Dragable window ***/
		GUI.DragWindow(new Rect(0, 0, float.MaxValue, 20));

		lightSwitchControls();
		cameraSwitchControls();
		
		if(crosshair.Selected)
			switchTexture1 = GUILayout.Button("Change Texture");
		
		// A button returns true only on the pass that handles its click, so each click flips the
		// panel once.
		if(switchTexture1)
			switchTexture2 = !switchTexture2;

		if(switchTexture2)
			textureSwitchControls();
	}
	
	void lightSwitchControls()
	{
		if (GUILayout.Button("Light Switch")) {
			foreach(GameObject _lightGameObject in lights)
			{
				Light _light = _lightGameObject.GetComponent<Light>();
				_light.enabled = !_light.enabled;
			}
		}
	}

	void cameraSwitchControls()
	{
		camScroll= GUILayout.BeginScrollView(
			camScroll, 
			GUILayout.Height(
				cameraScrollboxHeight), 
			GUILayout.MinWidth(
				cameraScrollboxWidth)
			);
		camSelect = GUILayout.SelectionGrid(
			camSelect, 
			camNames, 
			1, 
			GUILayout.MinHeight(
				cameraButtonHeight), 
			GUILayout.MinWidth(
				cameraButtonWidth)
			);
		
		// Picking index 1 of three cameras activates camera 1 and tags it MainCamera, while
		// cameras 0 and 2 are disabled and untagged. Resetting camSelect to -1 makes the switch
		// run once per click and leaves no button highlighted.
		if (camSelect != -1)
		{
			for(int i = 0; i < cameras.Length; i++)
			{
				if (i == camSelect)
				{
					cameras[camSelect].gameObject.SetActive(true);
					cameras[camSelect].tag = "MainCamera";
				}
				else
				{
					cameras[i].gameObject.SetActive(false);
					cameras[i].tag = "Untagged";
				}
			}
			camSelect = -1;
		}
		GUILayout.EndScrollView();
	}

	void textureSwitchControls()
	{
		textureScroll= GUILayout.BeginScrollView(
			textureScroll, 
			GUILayout.Height(
				textureScrollboxHeight), 
			GUILayout.Width(
				textureScrollboxWidth)
			);
		textureSelect = GUILayout.SelectionGrid(
			textureSelect, 
			textures, 
			1, 
            GUILayout.MinHeight(
				textureButtonHeight), 
			GUILayout.MinWidth(
				textureButtonWidth)
			);

		// While the panel is shown, the chosen texture is written to the selected object's main
		// texture on every GUI pass. It is index 0 until another is picked.
		if (crosshair.Selected)
			crosshair.Selected.GetComponent<Renderer>().material.SetTexture("_MainTex",
				textures[textureSelect]);
		GUILayout.EndScrollView();
		if (GUILayout.Button("Done"))
		{
			switchTexture2 = false;
			// The window grew to hold the texture list, so its height is cut back once the list is
			// hidden.
			windowRect.height -= 150;
		}
	}
	

}
