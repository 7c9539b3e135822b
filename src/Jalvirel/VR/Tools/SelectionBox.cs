/*
 * Draws an outline around the selected transform. Select parents Outline to the child, UnSelect
 * parents it back to this object and hides it, and Update re-fits it every frame while a child is
 * set.
 */
using UnityEngine;

namespace Jalvirel.VR.Tools
{
    public class SelectionBox : MonoBehaviour
    {
        Transform localTransform;

        public Transform Outline, ScalingObject, Child;

        public Vector3 Scale;

        // Use this for initialization
        void Awake()
        {
            localTransform = transform;

            Outline.gameObject.SetActive(false);
        }

        // Update is called once per frame
        void Update()
        {
			if (ScalingObject) {
				Scale = ScalingObject.transform.localScale;
			}

			if (Child) {
				UpdateSelection ();
			}
        }

        public void Select(Transform selectedObject)
        {
			if (Outline != null)
				Outline.gameObject.SetActive(true);

            Child = selectedObject;

            UpdateSelection();
        }

        public void UnSelect()
        {
            Child = null;

            UpdateSelection();

            Outline.gameObject.SetActive(false);
        }

        /// <summary>
        /// The outline sits at its parent's origin and takes the child's rotation. It is scaled
        /// 1.01 relative to its parent, so it draws slightly larger than the child.
        /// </summary>
        public void UpdateSelection()
        {
			if (Outline != null) {
				if (Child) {
					Outline.SetParent (Child);
					Outline.rotation = Child.rotation;
				} else {
					Outline.SetParent (localTransform);
					Outline.rotation = Quaternion.identity;
				}
					
				Outline.localPosition = Vector3.zero;
				Outline.localScale = Vector3.one * 1.01f;
			}
        }
    }
}
