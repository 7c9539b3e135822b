/*
 * Lists inspector-configured text displays, each pairing a Text with two hidden string lists, a
 * line count, a per-character delay and a busy flag.
 */
using UnityEngine.UI;
using System.Collections.Generic;

public class MSSceneDescriptor : UnityEngine.MonoBehaviour
{
	[System.Serializable]
	public class InfoDescriptor
	{
		public Text infoStatusDisplay;

		[UnityEngine.HideInInspector]
		public List<string> addQueue = new List<string>();
		[UnityEngine.HideInInspector]
		public List<string> displayBuffer = new List<string>();

		public int infoStatusLines = 1;
		public float interCharDelayInSeconds = 0.05f;

		public bool busy { get; set; }
	}
	public InfoDescriptor[] infoDescriptors;
}
