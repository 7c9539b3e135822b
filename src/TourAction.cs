/*
 * Component that tags an object with an integer id, defaulting to -1, and forwards
 * SendRemoteAction to its assigned TourRemoteInterface, logging a warning when none is set.
 */
using System.Collections.Generic;
using UnityEngine;
using MS_Interfaces;

public class TourAction : MonoBehaviour
{
	public static Dictionary<int, TourAction> actionDict = new Dictionary<int, TourAction>();

	[HideInInspector]
	public int tourActionID = -1;

	public TourRemoteInterface tourRemote;

	public int TourActionID
	{
		get
		{
			return tourActionID;
		}
		set
		{
			tourActionID = value;
		}
	}

	public void SendRemoteAction()
	{
		if (tourRemote != null)
		{
			tourRemote.SendAction();
		}
		else
		{
			Debug.LogWarning("I have no remote tour action to interface with...");
		}
	}
}
