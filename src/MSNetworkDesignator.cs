/*
 * Tags a GameObject for MSNetwork with a sceneId, a tick priority and named string-list data
 * channels. It keeps itself in the static activeDesignators list while enabled. Control requests
 * go through a toggle callback set via RequestToggle. Destruction outside quit or reset adds the
 * sceneId to MSNetwork.recentlyDestroyedSceneIds.
 */
using UnityEngine;
using System.Collections.Generic;

public class MSNetworkDesignator : MonoBehaviour 
{ 
	public enum TickUpdatePriority { Lowest, Low, Medium, High, RealTIme, Max }

	public delegate void VoidBoolCallback(bool b);

	public delegate void DataChannelUpdates(string channel, List<string> data);

	public string sceneId;

	public bool[] customToggles;
	public float[] customFloats;

	public TickUpdatePriority tickRate = TickUpdatePriority.Medium;

	public DataChannelUpdates updateDataChannel;
	public Dictionary<string, List<string>> dataChannels = new Dictionary<string, List<string>>();

    public static List<MSNetworkDesignator> activeDesignators = new List<MSNetworkDesignator>();

	public string PrefabAlias
	{
		get;
		set;
	}

	/// <summary>
	/// Appends to an existing channel; a new channel gets a copy of data, so later edits to the
	/// caller's list don't reach it.
	/// </summary>
	public void AddDataToChannel(string channel, List<string> data)
	{
		if (dataChannels.ContainsKey(channel))
		{
			dataChannels[channel].AddRange(data);
		}
		else
		{
			dataChannels.Add(channel, new List<string>(data));
		}
	}

	public void ResetDataChannel(string channel)
	{
		Debug.LogError("Data channel reset not implemented");
	}

	public void RequestCompleteChannelHistory(string channel)
	{
		Debug.LogError("Data channel history not implemented");
	}

	/// <summary>
	/// Awake and OnEnable both add after a Contains check, so the first enable after Awake doesn't
	/// list the object twice.
	/// </summary>
	private void Awake()
	{
		if(!activeDesignators.Contains(this))
		{
			activeDesignators.Add(this);
		}
	}
	private void OnEnable()
	{
		if (!activeDesignators.Contains(this))
		{
			activeDesignators.Add(this);
		}
	}

	private void OnDisable()
	{
		activeDesignators.Remove(this);
	}

	public static bool resetting = false;
	bool quitting;
	private void OnDestroy()
	{
		// During quit or a reset the object stays in activeDesignators and its sceneId is not
		// reported.
		if (quitting || resetting)
		{
			// We don't care (and want to have a chance to process them later)
			return;
		}
        Debug.Log("Network Designator destroyed");
        activeDesignators.Remove(this);
		// It wasn't us, must have been the scene controller...
		if (sceneId != null && sceneId != "")
		{
			MSNetwork.recentlyDestroyedSceneIds.Add(sceneId);
		}
	}

	void OnApplicationQuit()
	{
		quitting = true;
	}

	VoidBoolCallback requestToggle;
	public VoidBoolCallback RequestToggle
	{
		set
		{
			requestToggle = value;
		}
	}

	/// <summary>
	/// Will reserve control of the synchronized object, meaning no one else can change it's state
	/// </summary>
	public void RequestControl()
	{
		if (requestToggle != null)
		{
			requestToggle(true);
		}
		else
		{
			Debug.LogWarning("Control request sent, but network control not established");
		}
	}

	/// <summary>
	/// Mirrors RequestControl, passing false to the same callback.
	/// </summary>
	public void ResignControl()
	{
		if (requestToggle != null)
		{
			requestToggle(false);
		}
		else
		{
			Debug.LogWarning("Resign control request sent, but network control not established");
		}
	}

	VoidBoolCallback localToggleCallback;
	public VoidBoolCallback LocalToggleCallback
	{
		get
		{
			return localToggleCallback;
		}
	}

	/// <summary>
	/// Replaces any earlier callback, which is then exposed read-only through LocalToggleCallback.
	/// </summary>
	public void RegisterLocalToggle(VoidBoolCallback c)
	{
		localToggleCallback = c;
	}
} 
