/*
 * UTILITIES/UI
 * 
 * A MonoBehaviour required to run select object UI 
 * 
 * 
*/

using UnityEngine;
using UnityEngine.UI;
using Jalvirel.Serialization;

namespace Jalvirel.VR
{
	public class JalvirelCreatorUISelectedObject : MonoBehaviour
	{
		
		/// <summary>
		/// Polled by Update and set through SelectObject, UnSelectObject or the inspector; a
		/// destroyed object counts as no selection, because Unity objects test false once
		/// destroyed.
		/// </summary>
		public  GameObject      SelectedObject;
		public  GameObject      SelectedObjectPanel;
		public  Text            SelectedObjectName;
		public  Text            SelectedObjectUniqueId;
		public  Text            SelectedObjectPositionX;
		public  Text            SelectedObjectPositionY;
		public  Text            SelectedObjectPositionZ;
		public  Text            SelectedObjectRotationX;
		public  Text            SelectedObjectRotationY;
		public  Text            SelectedObjectRotationZ;
		public  Text            SelectedObjectScaleX;
		public  Text            SelectedObjectScaleY;
		public  Text            SelectedObjectScaleZ;

		public delegate void SelectedObjectAction();
		/// <summary>
		/// Static, so every subscriber hears requests from any instance; the events carry no
		/// arguments, so handlers must find the selection themselves.
		/// </summary>
		public static event SelectedObjectAction OnDuplicate;
		public static event SelectedObjectAction OnDelete;

		// Update is called once per frame
		void Update ()
		{
			if(SelectedObject)
			{
				SelectedObjectPanel.SetActive(true);
				// Refreshes every field each frame, so changes made elsewhere show up without
				// extra calls.
				UpdateSelectedObjectUI();
			}else
			{
				SelectedObjectPanel.SetActive(false);
			}
		}

		public void SelectObject(GameObject go)
		{
			SelectedObject = go;
		}
		public void UnSelectObject()
		{
			SelectedObject = null;
		}
		public void UpdateSelectedObjectUI()
		{
			if(SelectedObject)
			{
				SelectedObjectName.text = SelectedObject.name;
				UniqueId serializationObject = SelectedObject.GetComponent<UniqueId>();
				if(serializationObject != null)
				{
					// Uses UniqueId's own ToString; an object without the component shows Not
					// Found instead.
					SelectedObjectUniqueId.text = serializationObject.ToString();
				}else
				{
					SelectedObjectUniqueId.text = "Not Found";
				}
				// Position is in world space and scale is local; the 0.000 format rounds to three
				// places, so 1.23456 shows as 1.235.
				SelectedObjectPositionX.text = SelectedObject.transform.position.x.ToString("0.000");
				SelectedObjectPositionY.text = SelectedObject.transform.position.y.ToString("0.000");
				SelectedObjectPositionZ.text = SelectedObject.transform.position.z.ToString("0.000");
				// These are the quaternion's x, y and z components, not Euler angles: a 90 degree
				// turn about Y shows Y as 0.707.
				SelectedObjectRotationX.text = SelectedObject.transform.rotation.x.ToString("0.000");
				SelectedObjectRotationY.text = SelectedObject.transform.rotation.y.ToString("0.000");
				SelectedObjectRotationZ.text = SelectedObject.transform.rotation.z.ToString("0.000");
				SelectedObjectScaleX.text = SelectedObject.transform.localScale.x.ToString("0.000");
				SelectedObjectScaleY.text = SelectedObject.transform.localScale.y.ToString("0.000");
				SelectedObjectScaleZ.text = SelectedObject.transform.localScale.z.ToString("0.000");
			}
		}

		public void DuplicateSelected()
		{
			// With no subscribers the request does nothing.
			if (OnDuplicate != null)
			{
				OnDuplicate ();
			}
		}

		public void DeleteSelected()
		{
			if (OnDelete != null)
			{
				OnDelete ();
			}
		}

	}
}
