using System.Collections.Generic;
using UnityEngine;

namespace Jalvirel
{
	namespace VR
	{ 
		namespace Tools
		{
			public class TaggerMarkupLineCollider : MonoBehaviour
			{
				// array of 3D vertices in object space (x,y,z)
				private Vector3[] vertices;

				// array of triangles, each triangle is 3 indices into vertex array... order determines normal direction
				// ex. front facing default unity 1x1 quad (0,1,2) (2,1,3)
				private int[] triangles;

				// our mesh
				private Mesh mesh;

				/// <summary>
				/// Builds a thin triangle strip from the line points. Each point gets a slightly
				/// offset copy, and a triangle joins point i, its copy and point i+1. Example: 3
				/// points give 5 vertices and 6 indices. An empty list gives a negative array size
				/// and throws.
				/// </summary>
				public void CreateMesh(List<Vector3> points)
				{
					mesh = new Mesh();
					mesh.vertices = vertices;
					mesh.triangles = triangles;
					vertices = new Vector3[points.Count * 2 - 1];
					triangles = new int[(points.Count - 1) * 3];
					for (int i = 0; i < points.Count - 1; i++)
					{
						vertices[i * 2] = points[i];
						vertices[i * 2 + 1] = new Vector3(points[i].x + 0.001f, points[i].y + 0.001f, points[i].z + 0.005f);
						triangles[i * 3] = i * 2;
						triangles[i * 3 + 1] = i * 2 + 1;
						triangles[i * 3 + 2] = i * 2 + 2;
					}
					// The last point has no copy and fills the final slot.
					vertices[vertices.Length - 1] = points[points.Count - 1];
					mesh.vertices = vertices;
					mesh.triangles = triangles;
					// Setting null first makes the collider take the new mesh.
					GetComponent<MeshCollider>().sharedMesh = null;
					GetComponent<MeshCollider>().sharedMesh = mesh;
				}
			}
		}
	}
}
