/*
 * Shows a keypad canvas for a room passcode, relays requests to a controller interface on the
 * bootstrap object, and handles every reply in one callback. PasscodeForRoom first asks whether
 * the scene needs a passcode and keeps the canvas hidden until a "passcode_required" reply
 * arrives. ModifyPasscodeForRoom shows the canvas at once so a new code can be set. SubmitPasscode
 * sends a validate or a modify request, depending on which of the two entry methods ran last, and
 * the callback updates the status, clears the entry or starts the scene load.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvirel.VR;

public class PasscodeEntry : MonoBehaviour {

	public Text passcode;
	public Text statusText;

	string sceneToCheck;
	Canvas canvas;

	bool modifyPasscode;

	/// <summary>
	/// The object starts inactive and is switched on only by the entry methods or a
	/// "passcode_required" reply.
	/// </summary>
	void Awake() {
		this.gameObject.SetActive( false );
	}

	/// <summary>
	/// Reparents only when VR is on and a left-hand controller exists, placing the keypad 0.2
	/// forward and 0.15 up with a 45 degree tilt.
	/// </summary>
	void ParentToViveController() {
		if( UnityEngine.VR.VRSettings.enabled && JalvirelVRControllerInputModule.Instance!=null && JalvirelVRControllerInputModule.Instance.LeftHandController!=null ) {
			this.transform.SetParent( JalvirelVRControllerInputModule.Instance.LeftHandController.Transform );
			this.transform.localPosition = Vector3.forward*0.2f + Vector3.up*0.15f;
			this.transform.localEulerAngles = new Vector3( 45f, 0f, 0f );
		}
	}

	public void PasscodeForRoom( string sceneName ) {
		modifyPasscode = false;
		this.gameObject.SetActive( true );
		
		canvas = this.gameObject.GetComponentInChildren<Canvas>();
		canvas.enabled = false;
		
		sceneToCheck = sceneName;
		
		// The admin name skips the server check and shows the keypad right away; a submit still
		// sends a validate request with this name.
		if( sceneName == "--admin--" ) {
			Debug.Log("Check admin elevation privilege on submit");
			canvas.enabled = true;
		} else {
			MS_Interfaces.MSControllerInterface controller = MS_Client.MSBootstrap.instance.GetComponent<MS_Interfaces.MSControllerInterface>();
			if( controller!=null ) {
				controller.RelayMessage( "verify_passcode_required", new string[] {sceneToCheck}, ValidationCallback );
			} else {
				Debug.LogError("Can't find controller!");
			}
		}
	}

	public void ModifyPasscodeForRoom( string sceneName ) {
		modifyPasscode = true;
		this.gameObject.SetActive( true );
		canvas = this.gameObject.GetComponentInChildren<Canvas>();
		if( canvas!=null ) {
			canvas.enabled = true;
		}
		sceneToCheck = sceneName;

		if( statusText!=null ) {
			statusText.text = "Enter and submit new passcode (or reset to remove)";
		}
	}

	public void SubmitPasscode() {
		Debug.Log("Submit passcode "+ passcode.text );

		if( modifyPasscode ) {
			if( statusText!=null ) {
				statusText.text = "Setting passcode...";
			}
			MS_Interfaces.MSControllerInterface controller = MS_Client.MSBootstrap.instance.GetComponent<MS_Interfaces.MSControllerInterface>();
			controller.RelayMessage( "modify_passcode", new string[] {passcode.text, sceneToCheck}, ValidationCallback );
		} else {
			if( statusText!=null ) {
				statusText.text = "Validating passcode...";
			}
			MS_Interfaces.MSControllerInterface controller = MS_Client.MSBootstrap.instance.GetComponent<MS_Interfaces.MSControllerInterface>();
			controller.RelayMessage( "validate_passcode", new string[] {passcode.text, sceneToCheck}, ValidationCallback );
		}
	}

	public void ResetPasscode() {
		Debug.Log("Reset passcode");
		passcode.text = string.Empty;
	}

	public void NumberEntry( string num ) {
		// Entry is capped at seven characters, and further digits are dropped.
		if( passcode.text.Length<7 ) {
			Debug.Log( passcode.text +" + "+num );
			passcode.text += num;
		}
	}

	void ValidationCallback( string[] response ) {
		if( response.Length<1 ) {
			Debug.LogWarning("Invalid response during passcode validation");
			return;
		}

		switch( response[0] ) {
		case "valid":
			// Passcode valid, send the command to load the scene
			Debug.Log("Passcode validated");
			// A two-element reply names the scene to load and also triggers a relay of the entered
			// code; a one-element reply only hides the keypad.
			if( response.Length==2 ) {
				MSBridge jalvirelMultiSkyBridge = GameObject.FindObjectOfType<MSBridge>();
				if( jalvirelMultiSkyBridge!=null ) {
					jalvirelMultiSkyBridge.SendMessage( "FadeAndLoadScene", response[1] );
					// Pass to other entities on the network to populate their passcode entries
					MS_Interfaces.MSControllerInterface controller = MS_Client.MSBootstrap.instance.GetComponent<MS_Interfaces.MSControllerInterface>();
					if( controller!=null ) {
						controller.RelayMessage( "set_room_passcode", new string[] {passcode.text}, ValidationCallback );
					}
				}
			} else {
				this.gameObject.SetActive(false);
			}
			break;
		case "invalid":
			// Passcode invalid, ask for a new one
			Debug.LogWarning("Passcode invalid");
			statusText.text = "Invalid passcode, please try again";
			passcode.text = string.Empty;
			break;
		case "passcode_required":
			// Passcode required to load the scene, enable for the next entry
			Debug.Log("Passcode required for this scene to load");
			if( response.Length==2 ) {
				this.gameObject.SetActive(true);
				if( canvas!=null ) {
					canvas.enabled = true;
				}
				sceneToCheck = response[1];
			}
			break;
		case "passcode_modified":
			// This case reads a second element, and null there means the passcode requirement was
			// removed.
			if( response[1]==null ) {
				Debug.Log("Passcode requirement removed");
				statusText.text = "Passcode removed";
			} else {
				Debug.Log("Passcode modified to "+ response[1]);
				statusText.text = "Passcode updated to "+ response[1];
			}
			break;
		case "modify_failed":
			Debug.LogWarning("Failed to modify passcode");
			statusText.text = "Passcode modify failed";
			break;
		default:
			Debug.LogWarning("Unknown response: "+ response[0]);
			statusText.text = "Unknown response: "+ response[0];
			break;
		}
	}
}
