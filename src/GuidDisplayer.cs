using UnityEngine;
using UnityEngine.UI;
using Jalvirel.Serialization;

public class GuidDisplayer : MonoBehaviour {

    public Text text;

    UniqueId id;
	// Use this for initialization
	void Start () {
        id = GetComponent<UniqueId>();
	}
	
	// Update is called once per frame
	void Update () {
        // Copied every frame, so a later change to the GUID still shows up.
        text.text = id.GUID;
	}
}
