/*
 * Draws a hover outline around each MeshRenderer under this object using an enlarged, inside-out
 * copy of its mesh. On Awake each mesh is copied into a child object whose vertices are pushed out
 * along their normals by outlineWidth. The copy's winding and normals are flipped, and it is
 * rendered with outlineMaterial. All copies start inactive; pointer enter activates them and
 * pointer exit hides them again.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

using System.Collections.Generic;

namespace Jalvirel.Widgets
{
	public class JalvirelOutline : JalvirelComponent, IPointerEnterHandler, IPointerExitHandler {
	
		public Material outlineMaterial;

		[Range(0f, 0.1f)]
		public float outlineWidth = .015f;
		
		private List<GameObject> outlines = new List<GameObject>();
		
		void Awake() {
			BuildOutlines();
		}
		
		void BuildOutlines() {
				
			// The renderer list is taken before any outline exists, so outline objects are never
			// outlined in turn.
			foreach (var renderer in GetComponentsInChildren<MeshRenderer>()) {
				CreateOutlineRenderer(renderer);
			};
			
			outlines.ForEach(o => o.SetActive(false));
			
		}
		
		void CreateOutlineRenderer(MeshRenderer renderer) {

			GameObject outlineObject = new GameObject(renderer.gameObject.name + " (Outline)");
			outlines.Add(outlineObject);
            outlineObject.transform.position = renderer.transform.position;
            outlineObject.transform.rotation = renderer.transform.rotation;
            outlineObject.transform.parent = renderer.transform;
            outlineObject.transform.localScale = Vector3.one;

            var mf = renderer.GetComponent<MeshFilter>();
            // Unity returns copies of these arrays, so editing them leaves the shared mesh
            // unchanged.
            var originalMesh = mf.sharedMesh;
            var vertices = originalMesh.vertices;
            var triangles = originalMesh.triangles;
            var normals = originalMesh.normals;

            var mesh = new Mesh();
            
            for (var i = 0; i < vertices.Length; i++) {
                // The offset is in the renderer's local space, so a width of 0.015 under a scale
                // of 2 shows as about 0.03 in the world.
                vertices[i] += normals[i] * outlineWidth;
            }

            // Swapping the first and third index of each triangle reverses its winding. With
            // back-face culling, only the inside of the enlarged shell then shows around the
            // original.
            for (var i = 0; i < triangles.Length; i += 3) {
                var t = triangles[i];
                triangles[i] = triangles[i + 2];
                triangles[i + 2] = t;
            }

            for (var i = 0; i < normals.Length; i++) {
                normals[i] = -normals[i];
            }

            // Vertices are set before triangles because Unity checks triangle indices against the
            // vertex count.
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.triangles = triangles;

            mesh.RecalculateBounds();

            var outlineMf = outlineObject.AddComponent<MeshFilter>();
            outlineMf.mesh = mesh;
            var outlineMr = outlineObject.AddComponent<MeshRenderer>();
            outlineMr.material = outlineMaterial;
		}
		
		public void OnPointerEnter(PointerEventData eventData) {
			outlines.ForEach(o => o.SetActive(true));
		}
		
		public void OnPointerExit(PointerEventData eventData) {
			outlines.ForEach(o => o.SetActive(false));
		}

	}
}
