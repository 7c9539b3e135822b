/*
 * Plain holder pairing a GameObject with a Material and a material index; it carries no logic.
 */
using UnityEngine;

namespace Jalvirel.VR.Tools
{
	public class UndoRedoData
	{
		public GameObject gameObject;
		public Material material;
		public int materialIndex;
	
		public UndoRedoData (GameObject gameObject, Material material, int materialIndex)
		{
			this.gameObject = gameObject;
			this.material = material;
			this.materialIndex = materialIndex;
		}
	}
}
