/*
 * Static hub between scene code and a networking layer that is plugged in at runtime through
 * public delegate fields and ControllerInterface. Wrapper methods forward to those delegates when
 * they are assigned; otherwise they queue, defer, log or do nothing. Prefab registrations wait in
 * a list until registerPrefab is set, and every designator produced here is appended to
 * NewObjectQueue. Custom objects whose client callback yields nothing are parked per sceneId until
 * CustomGOCreated resolves them. Avatar, colour, material and mic features are public callback
 * slots that the Request and Set methods fill.
 */
using MS_Interfaces;
using System.Collections.Generic;
using UnityEngine;

public class MSNetwork
{
	#region Additional classes and delegates
	/// <summary>
	/// Pairs a prefab with its alias while it waits in registerWhenReady for registerPrefab to be
	/// assigned.
	/// </summary>
	public class RegistrationObject
	{
		public GameObject go;
		public string alias;
	
		public RegistrationObject(string alias, GameObject go)
		{
			this.alias = alias;
			this.go = go;
		}
	}
	public delegate void RegisterPrefabDelegate(GameObject prefab, string prefabAlias);

	public delegate MSNetworkDesignator InstantiateDelegate(string prefabAlias, Vector3 pos, Quaternion rot, string sceneId = null);
	public delegate GameObject InstantiateCustomDelegate(string definition, Vector3 pos, Quaternion rot, string sceneId);

	/// <summary>
	/// Snapshot of a custom instantiation request; networkId is -1 when InstantiateCustom queues
	/// it, while CustomInstantiate stores the id it was given.
	/// </summary>
	public class CustomObjectDescriptor
	{
		public string definition;
		public Vector3 position;
		public Quaternion rotation;
		public string sceneId;
		public int networkId;
		public MSNetworkDesignator.TickUpdatePriority updatePriority;
	}

	public delegate void CreateLineDelegate(string lineName, Vector3[] points, Color color);
	public delegate void DeleteLineByNameDelegate(string lineName);
	public delegate void DeleteLineDelegate(int lineId);
	public delegate void LineUpdateDelegate(int lineId, string lineName, Vector3[] points, Color color);

	public delegate void OVRPacketDataReceivedDelegate(byte[] b, ulong oculusId);

	public delegate void BodiesDelegate(GameObject[] bodies, int currentIndex);
	public delegate void ColorsDelegate(Color[] colors, int currentIndex);
	public delegate void MaterialsDelegate(Material[] materials, int currentIndex);

	public delegate void MicStatusDelegate(bool status);
	#endregion

	// List of registration requests that have not yet been handled.
	private static List<RegistrationObject> registerWhenReady = new List<RegistrationObject>();

	// App (scene) API Functions
	public static RegisterPrefabDelegate registerPrefab;
	/// <summary>
	/// While this is null, Instantiate returns null and queues nothing.
	/// </summary>
	public static InstantiateDelegate instantiate;

	/// <summary>
	/// Private, so it can only be set through RegisterInstantiateCustomObjectCallback, and each
	/// call replaces the previous callback.
	/// </summary>
	private static InstantiateCustomDelegate customInstantiate;

	/// <summary>
	/// Set only through RegisterForLineUpdates and read only by NotifyLineAdded.
	/// </summary>
	private static LineUpdateDelegate lineUpdate;
	public static CreateLineDelegate createLine;
	public static DeleteLineDelegate deleteLine;
	public static DeleteLineByNameDelegate deleteLineByName;

	public static OVRPacketDataReceivedDelegate ovrPacketDataReceived;

	/// <summary>
	/// Designators from Instantiate, CustomInstantiate and CustomGOCreated are appended here, and
	/// this class never removes entries.
	/// </summary>
	public static List<MSNetworkDesignator> NewObjectQueue = new List<MSNetworkDesignator>();
	/// <summary>
	/// MSNetworkDesignator.OnDestroy adds the sceneId of each designator destroyed outside
	/// application quit or a reset.
	/// </summary>
	public static List<string> recentlyDestroyedSceneIds = new List<string>();
	public static List<CustomObjectDescriptor> NewCustomObjectQueue = new List<CustomObjectDescriptor>();
	/// <summary>
	/// Keyed by sceneId, it holds requests whose client callback returned no GameObject until
	/// CustomGOCreated receives the object.
	/// </summary>
	private static Dictionary<string, CustomObjectDescriptor> deferredRegistration = new Dictionary<string, CustomObjectDescriptor>();

	/// <summary>
	/// Appended to by AddOVRAvatarPacket; this class never reads or clears it.
	/// </summary>
	public static List<byte[]> ovrPacketBuffer = new List<byte[]>();

	public static MSControllerInterface ControllerInterface { get; set; }

	public static bool IsOnline
	{
		get
		{
			// Null-safe: stays false until a controller interface is assigned.
			return ControllerInterface != null && ControllerInterface.IsOnline;
		}
	}
	public static bool IsAuthenticated
	{
		get
		{
			return ControllerInterface != null && ControllerInterface.IsAuthenticated;
		}
	}

	/// <summary>
	/// Gets the registration queue.
	/// </summary>
	/// <value>The registration queue.</value>
	public static List<RegistrationObject> RegistrationQueue
	{
		get
		{
			// Returns the live list itself, so removing entries through it changes what remains
			// queued.
			return registerWhenReady;
		}
	}

	/// <summary>
	/// Registers at once when the delegate exists; otherwise the request is kept in
	/// RegistrationQueue instead of being dropped.
	/// </summary>
	public static void RegisterPrefab(GameObject prefab, string prefabAlias)
	{
		if (registerPrefab != null)
		{
			registerPrefab(prefab, prefabAlias);
		}
		else
		{
			registerWhenReady.Add(new RegistrationObject(prefabAlias, prefab));
		}
	}

	/// <summary>
	/// Returns null without queuing when instantiate is unassigned; when it is assigned, the
	/// delegate's result is queued even if that result is null.
	/// </summary>
	public static MSNetworkDesignator Instantiate(string prefabAlias, Vector3 pos, Quaternion rot, string sceneId = null)
	{
		if (instantiate != null)
		{
			var result = instantiate(prefabAlias, pos, rot, sceneId);
			NewObjectQueue.Add(result);
			return result;
		}
		else
		{
			return null;
		}
	}

	/// <summary>
	/// Only queues a descriptor with networkId -1 and creates nothing itself; this class never
	/// reads NewCustomObjectQueue back.
	/// </summary>
	public static void InstantiateCustom(string objectDefinition, Vector3 pos, Quaternion rot, string sceneId, MSNetworkDesignator.TickUpdatePriority updatePriority = MSNetworkDesignator.TickUpdatePriority.Medium)
	{
		NewCustomObjectQueue.Add(new CustomObjectDescriptor { definition = objectDefinition, position = pos, rotation = rot, sceneId = sceneId, networkId = -1, updatePriority = updatePriority });
	}

	public static void RegisterInstantiateCustomObjectCallback(InstantiateCustomDelegate custom)
	{
		customInstantiate = custom;
	}

	/// <summary>
	/// Asks the client callback for a GameObject, makes sure it carries an MSNetworkDesignator,
	/// stamps the sceneId and priority on it, and queues it. If the callback is missing or returns
	/// null, the request is parked in deferredRegistration for CustomGOCreated.
	/// </summary>
	public static MSNetworkDesignator CustomInstantiate(string definition, Vector3 pos, Quaternion rot, string sceneId, int networkId, MSNetworkDesignator.TickUpdatePriority priority)
	{
		Debug.Log("Client callback...");

		var result = customInstantiate != null ? customInstantiate(definition, pos, rot, sceneId) : null;
		if (result != null)
		{
			Debug.Log("Client GO received");
			var designator = result.GetComponent<MSNetworkDesignator>();
			if (designator == null)
			{
				designator = result.AddComponent<MSNetworkDesignator>();
			}
			designator.sceneId = sceneId;
			designator.tickRate = priority;
			NewObjectQueue.Add(designator);
			return designator;
		}
		else
		{
			Debug.Log("Deferring client GO registration...");
			// Dictionary.Add throws if this sceneId is already waiting or is null, so each sceneId
			// can be deferred only once at a time.
			deferredRegistration.Add(sceneId, new CustomObjectDescriptor() { updatePriority = priority, sceneId = sceneId, position = pos, rotation = rot, networkId = networkId, definition = definition });
			return null;
		}
	}

	/// <summary>
	/// Finishes a deferred request once the client has built the object. The stored priority
	/// applies only when a designator has to be added, with Medium used when no deferral exists; an
	/// existing designator keeps its own sceneId and tickRate. The object is queued either way.
	/// </summary>
	public static void CustomGOCreated(string sceneId, GameObject go)
	{
		// ContainsKey throws on a null sceneId.
		var registration = deferredRegistration.ContainsKey(sceneId) ? deferredRegistration[sceneId] : null;
		var mnd = go.GetComponent<MSNetworkDesignator>();
		if (mnd == null)
		{
			mnd = go.AddComponent<MSNetworkDesignator>();
			mnd.sceneId = sceneId;
			mnd.tickRate = registration != null ? registration.updatePriority : MSNetworkDesignator.TickUpdatePriority.Medium;
		}
		NewObjectQueue.Add(mnd);
		if (registration == null)
		{
			Debug.LogWarning("Deferred object created, but has not been registered");
		}
		else
		{
			deferredRegistration.Remove(sceneId);
		}
	}

	/// <summary>
	/// Registers for line updates. This message is intended for the application layer system.
	/// </summary>
	/// <param name="updater">Updater.</param>
	public static void RegisterForLineUpdates(LineUpdateDelegate updater)
	{
		lineUpdate = updater;
	}

	/// <summary>
	/// Does nothing at all when no updater is registered.
	/// </summary>
	public static void NotifyLineAdded(int lineId, string lineName, Vector3[] points, Color color)
	{
		if (lineUpdate != null)
		{
			lineUpdate(lineId, lineName, points, color);
		}
	}

	/// <summary>
	/// Requests the creation of a networked line
	/// </summary>
	/// <returns>False if the line API has not been initialized.</returns>
	public static bool CreateLine(string lineName, Vector3[] points, Color color)
	{
		if (createLine != null)
		{
			createLine(lineName, points, color);
			return true;
		}
		else
		{
			Debug.LogWarning("Request to create networked line object before line API has been initialized");
			return false;
		}
	}

	/// <summary>
	/// Same pattern as CreateLine: forwards to the delegate and returns true, or logs and returns
	/// false when it is unassigned.
	/// </summary>
	public static bool DeleteLine(int lineId)
	{
		if (deleteLine != null)
		{
			deleteLine(lineId);
			return true;
		}
		else
		{
			Debug.LogWarning("Request to delete networked line object before line API has been initialized");
			return false;
		}
	}

	public static bool DeleteLineByName(string lineName)
	{
		if (deleteLineByName != null)
		{
			deleteLineByName(lineName);
			return true;
		}
		else
		{
			Debug.LogWarning("Request to delete networked line object before line API has been initialized");
			return false;
		}
	}

	/// <summary>
	/// Requests switching to the next avatar.
	/// </summary>
	public static void IncrementAvatarIndex()
	{
		// Needs ControllerInterface assigned first, because there is no null check here, unlike
		// RequestAssetBundleDetails.
		ControllerInterface.RelayMessage("inc_avatar", null, null);
	}

	/// <summary>
	/// Requests switching to the previous avatar.
	/// </summary>
	public static void DecrementAvatarIndex()
	{
		ControllerInterface.RelayMessage("dec_avatar", null, null);
	}

	public static void AddOVRAvatarPacket(byte[] b)
	{ 
		// Stores the array reference, and the buffer grows with every call.
		ovrPacketBuffer.Add(b);
	}

	public static void OVRPacketDataReceived(byte[] b, ulong oculusId)
	{
		if (ovrPacketDataReceived != null)
		{
			ovrPacketDataReceived(b, oculusId);
		}
	}

	public enum DesiredMicStatus { DontCare, Muted, Unmuted };
	/// <summary>
	/// RequestMicStatus resets this to DontCare, and SetMicStatus sets it explicitly.
	/// </summary>
	public static DesiredMicStatus micShouldBeMuted = DesiredMicStatus.DontCare;

	/// <summary>
	/// Requests the avatar bodies.
	/// </summary>
	/// <param name="b">The callback that receives the avatar bodies.</param>
	public static BodiesDelegate DeliverAvatarBodies;
	/// <summary>
	/// Only stores the callback, replacing any earlier one; nothing is requested from the network
	/// here.
	/// </summary>
	public static void RequestAvatarBodies(BodiesDelegate b)
	{
		DeliverAvatarBodies = b;
	}

	/// <summary>
	/// Same store-only pattern as RequestAvatarBodies, as is RequestAvatarFinishOptions below.
	/// </summary>
	public static ColorsDelegate DeliverColorChoices;
	public static void RequestAvatarColorChoices(ColorsDelegate c)
	{
		DeliverColorChoices = c;
	}

	public static MaterialsDelegate DeliverMaterialChoices;
	public static void RequestAvatarFinishOptions(MaterialsDelegate m)
	{
		DeliverMaterialChoices = m;
	}

	public static MicStatusDelegate DeliverMicStatus;
	/// <summary>
	/// Clears any pending mute request before storing the callback, whereas SetMicStatus records
	/// one.
	/// </summary>
	public static void RequestMicStatus(MicStatusDelegate s)
	{
		micShouldBeMuted = DesiredMicStatus.DontCare;
		DeliverMicStatus = s;
	}
	public static void SetMicStatus(DesiredMicStatus muted, MicStatusDelegate c)
	{
		micShouldBeMuted = muted;
		DeliverMicStatus = c;
	}

	/// <summary>
	/// LocalAvatar scans this list, so it must be assigned before that lookup has to search.
	/// </summary>
	public static List<MSAvatarInterface> avatarList;
	static MSAvatarInterface localAvatar;

	/// <summary>
	/// Gets the local avatar.
	/// </summary>
	/// <value>The local avatar.</value>
	public static MSAvatarInterface LocalAvatar
	{
		get
		{
			// Searches avatarList only when a cached avatar exists but no longer reports IsLocal,
			// and the first non-null local entry replaces it. For example, if cached A is not
			// local and the list is [null, B] with B local, B is cached and returned. If nothing
			// was cached, or no local entry is found, the cached value is returned unchanged.
			var safety = localAvatar;
			if(safety!=null && !safety.IsLocal)
			{
				foreach (var avatar in avatarList)
				{
					if (avatar != null && avatar.IsLocal)
					{
						localAvatar = avatar;
						break;
					}
				}
			}
			return localAvatar;
		}
	}

	public static void SetLocalAvatar(MSAvatarInterface avatar)
	{
		localAvatar = avatar;
	}

	public static bool DisableAvatarNames { get; set; }

	/// <summary>
	/// Without a controller interface it logs a warning, and the callback is never called.
	/// </summary>
	public static void RequestAssetBundleDetails(System.Action<string> bundleDetailsCallback)
	{
		if (ControllerInterface != null)
		{
			ControllerInterface.RequestAssetBundleDetails(bundleDetailsCallback);
		}
		else
		{
			Debug.LogWarning("Verify that MSNetwork.IsAuthenticated is set before requesting asset bundle details");
		}
	}
}
