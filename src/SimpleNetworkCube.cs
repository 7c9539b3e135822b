using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jalvirel.Serialization;

/// <summary>
/// Demo networked object: scale rides in customFloats[0], color in a "color" data channel, and
/// ownership toggles between local and remote.
/// </summary>
public class SimpleNetworkCube : MonoBehaviour {

	public enum InstantiateMethod { PREFAB, CUSTOM }

	public KeyCode toggleLocalControl = KeyCode.O;
	public KeyCode instantiateTestObject;
	public KeyCode destroyTestObject;
	public KeyCode changeColor; 


	public InstantiateMethod instantiateMethod = InstantiateMethod.CUSTOM;
	public GameObject testObjectPrefab;
	public string testObjectPrefabAlias = "TestObject";


	float yr, yp;
	bool doAnimationIfLocal = true;

	Vector3 pos;
	bool controlledLocally = true;

	MSNetworkDesignator netDesignator;

	void Awake() {
		netDesignator = GetComponent<MSNetworkDesignator>();
		if( netDesignator==null )
			netDesignator = gameObject.AddComponent<MSNetworkDesignator>();

		// Only holds until the first Update, which sets the scale from customFloats[0], so the
		// cube shows at scale 1.
		transform.localScale = 3f * Vector3.one;
		netDesignator.customFloats = new float[1]; netDesignator.customFloats[0] = 1f;

		netDesignator.updateDataChannel += DataChannelUpdate;
		// If this has already connected and done initialization, send this message in setup otherwise as soon as it is required
		if( netDesignator.sceneId==null || netDesignator.sceneId==string.Empty ) {
			UniqueId uniqueId = GetComponent<UniqueId>();
			if( uniqueId!=null ) {
				netDesignator.sceneId = uniqueId.GUID;
			} else {
				Debug.LogWarning("Unique Id not set up yet.  This may be because the object is remote (then its OK)");
			}
		}
		if( netDesignator.sceneId!=null && netDesignator.sceneId!= string.Empty ) {
			Debug.Log ("Registering new net object with scene id: '"+ netDesignator.sceneId +"'");
		} else {
			Debug.LogWarning ("No scene ID for network designator");
		}

		// Toggle this object between remote and local control on demand
		netDesignator.RegisterLocalToggle( ToggleLocalControl ); 

		pos = transform.position;

		// Explicitly register some prefabs... normally you would put them in a prefabs directory and the automatic system would handle this for you
		if( testObjectPrefab!=null ) {
			Debug.LogWarning("Register TestObject prefab");
			MSNetwork.RegisterPrefab( testObjectPrefab, "TestObject" );
		}
		// Register for the custom instantiate callback so that we can handle this ourselves
		MSNetwork.RegisterInstantiateCustomObjectCallback( CustomInstantiate );
	}

	/// <summary>
	/// Reads values written by Color.ToString on the sender, e.g. "RGBA(1.000, 0.500, 0.000,
	/// 1.000)"; the text between "RGBA(" and the last ')' splits into four floats.
	/// </summary>
	void DataChannelUpdate( string channel, List<string> data ) {
		Debug.Log ("Data update for channel: "+ channel );
		foreach( string val in data ) {
			if( val.StartsWith("RGBA(") ) {
				string strvals = val.Substring( 5, val.LastIndexOf(')')-5 );
				string[] parts = strvals.Split(',');
				Color col = new Color( float.Parse(parts[0].Trim()), float.Parse(parts[1].Trim()), float.Parse(parts[2].Trim()), float.Parse(parts[3].Trim()) );
				gameObject.GetComponent<Renderer>().material.color = col;
			}
		}
	}

	IEnumerator InstantiateTestObject() {
		if( instantiateMethod == InstantiateMethod.PREFAB ) {
			// Network instantiate a prefab for us to test...
			MSNetworkDesignator testObject = MSNetwork.Instantiate("TestObject", new Vector3(0f, transform.position.y, transform.position.z), Quaternion.identity );

			// NOTE: the following wait is only necessary if we immediately want to set the sceneId of the object.  Instead, we could just add the most common child components and they will be set automatically in the awake of the network designator
			while( testObject.GetComponent<UniqueId>()==null ) {
				Debug.Log("Waiting for unique id component", testObject);
				testObject.gameObject.AddComponent<UniqueId>();
				yield return new WaitForSeconds(0.5f);
			}
			Debug.LogWarning ("GOT ID"+ testObject.GetComponent<UniqueId>().GUID);
			testObject.sceneId = testObject.GetComponent<UniqueId>().GUID;
		}
		// Instantiate a custom object all ourselves
		else if( instantiateMethod == InstantiateMethod.CUSTOM ) {
			// The definition can contain any information about how to construct the object on the client, either a reference to an existing prefab and then some set up instructions, or a list of every component with serialized properties that need to change to make the object the same on each client
			// The id is something that both the constructor and the instantiater must agree on, and is how to find the same object both on the sending and receive ends 
			// (eg. if we pick up the cube on our end and drop it on top of a red target, the interaction will occur on another client, so we should send a message with the scene id and a reference to the red target id, and then it can do whatever it needs to do, maybe move cube1234 to target5678 and lock it into place)
			MSNetwork.InstantiateCustom ("test object definition (this is just a placeholder definition)", transform.position - Vector3.right + Vector3.up*2f, Quaternion.identity, "test object id" );
		}
	}

	// We have to do the instantiation OURSELVES
	GameObject CustomInstantiate( string definition, Vector3 pos, Quaternion rot, string sceneId ) {
		// NOTE: again this is a placeholder for using the definition... of course you can not use it and make this instantiation whatever you want, but presumably you would want to save redundant transmission of data by using the definition against already transmitted listings of prefabs as long as they remain the same
		Debug.LogWarning ("Instantiate custom object for scene id: "+ sceneId );
		GameObject go = GameObject.CreatePrimitive(PrimitiveType.Sphere);
		// Update finds this object by this exact name to destroy it, so both must stay the same.
		go.name = "Custom Instantiated Object";
		go.transform.position = pos;
		go.transform.rotation = rot;
		// ... perform all necessary instantiation work, adding network designator and possibly other components
		StartCoroutine( LateRegisterCustomObject( sceneId, go ) );
		// Returning null leaves registration to LateRegisterCustomObject, which reports the object
		// through CustomGOCreated.
		return null;
	}

	// Example of registering an object instatiated like this, but with some delay so we can test added registration
	IEnumerator LateRegisterCustomObject( string sceneId, GameObject go ) {
		// Give the object 'time' to set up, then add in the MSNetworkDesignator so that it gets registered correctly and added to the scene ids
		yield return new WaitForSeconds(0.5f);
		Debug.LogWarning("Late registration for "+ sceneId, go );
		MSNetworkDesignator msd = go.AddComponent<MSNetworkDesignator>();
		msd.sceneId = sceneId;
		msd.tickRate = MSNetworkDesignator.TickUpdatePriority.High;
		msd.customFloats = new float[1]; msd.customFloats[0] = 5f;
		// Let the system know we are finishing this custom instantiate, and this is the object associated with the scene id.  This allows MSNetwork to push any messages that arrived before this object was made the correct scale, etc
		MSNetwork.CustomGOCreated( sceneId, go );
	}

	void Update() {

		if( Input.GetKeyDown(toggleLocalControl) ) {
			if( controlledLocally ) {
				// controlledLocally is not changed here; it only flips when the designator calls
				// ToggleLocalControl back.
				netDesignator.ResignControl();
			} else {
				netDesignator.RequestControl();
			}
		}

		// Simple local control over a custom float (the transform scale)
		if( controlledLocally && netDesignator.customFloats!=null && netDesignator.customFloats.Length>=1 ) {
			if( Input.GetKeyDown(KeyCode.KeypadPlus) ) {
				// Each press changes the synced scale by 1.
				netDesignator.customFloats[0] ++;
			}
			if( Input.GetKeyDown(KeyCode.KeypadMinus) ) {
				netDesignator.customFloats[0] --;
			}
		}

		// Toggle this with a keypress when locally controlled only
		if( controlledLocally && Input.GetKeyDown(KeyCode.KeypadEnter) ) {
			doAnimationIfLocal = !doAnimationIfLocal;
		}


		// If the spawn code is set in the inspector, setup a key or remove to prevent spawning objects
		if( (instantiateTestObject!=KeyCode.None && testObjectPrefab!=null) ||
			(testObjectPrefabAlias!=string.Empty && testObjectPrefabAlias!=null) ) {
			if( Input.GetKeyDown(instantiateTestObject)) {
				StartCoroutine( InstantiateTestObject() );
			}
		}

		// If the destroy code is set in the inspector, setup a key or remove to prevent destroying objects
		if( destroyTestObject!=KeyCode.None && Input.GetKeyDown(destroyTestObject) ) {
			if( instantiateMethod == InstantiateMethod.PREFAB ) {
				// Relies on Unity naming instances "<prefab name>(Clone)" and needs
				// testObjectPrefab assigned.
				GameObject go = GameObject.Find( testObjectPrefab.name +"(Clone)");
				if( go!=null ) {
					Debug.Log ("Destroy object "+ go.name );
					GameObject.Destroy(go);
				}
			} else {
				GameObject go = GameObject.Find( "Custom Instantiated Object" );
				if( go!=null ) {
					Debug.Log ("Destroy object "+ go.name );
					GameObject.Destroy(go);
				}
			}
		}

		if( changeColor!=KeyCode.None && Input.GetKeyDown(changeColor) ) {
			Color col = Random.ColorHSV();
			gameObject.GetComponent<Renderer>().material.color = col;
			// The local color is set directly; other clients get it through DataChannelUpdate.
			netDesignator.AddDataToChannel( "color", new List<string>() {col.ToString()} );
		}

		if( netDesignator.customFloats!=null && netDesignator.customFloats.Length>=1 ) {
			// Runs whoever owns the object, so remote copies follow the owner's scale.
			transform.localScale = new Vector3( netDesignator.customFloats[0], netDesignator.customFloats[0], netDesignator.customFloats[0] );
		}

		

		// Locally control the transform, but only if we have local control.
		// This is all optional, if we wanted to we could make this always run and constantly move the transform, but it would get overwritten by the net designator unless it has local ownership
		if( !controlledLocally || !doAnimationIfLocal ) return;

		// Spins 10 degrees per second.
		yr += Time.deltaTime*10f;
		transform.eulerAngles = new Vector3(0f, yr, 0f );
		// PingPong over [0,1] at a quarter of game time gives a 4 s rise from y 0 to 2 and a 4 s
		// fall; x and z keep the position saved in Awake.
		yp = Mathf.PingPong( Time.time * 0.25f, 1f );
		pos.y = Mathf.Lerp( 0f, 2f, yp );
		transform.position = pos;
	}

	void ToggleLocalControl( bool l ) {
		Debug.LogWarning("LOCAL CONTROL "+ l );
		controlledLocally = l;
	}
}
