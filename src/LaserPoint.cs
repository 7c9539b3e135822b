/*
 * Draws a two-point laser line with the attached LineRenderer. When Remote is set, it shows
 * whatever endPoints holds. Otherwise it raycasts along this object's forward axis each frame and
 * writes the start and end it computes back into endPoints.
 */
using UnityEngine;

[RequireComponent(typeof(LineRenderer))]
public class LaserPoint : MonoBehaviour
{
	public Vector3[] endPoints = new Vector3[2];
	public bool Remote { get; set; }

	public Vector3 PositionOffset { get; set; }

	Color laserColor;
	public Color color
	{
		get
		{
			return laserColor;
		}
		set
		{
			laserColor = value;
			// Start may not have run yet, so the colour is only stored here, and Start applies it
			// once line exists.
			if (line != null)
			{
				line.SetColors(value, value);
			}
		}
	}
	LineRenderer line;

	void Start()
	{
		line = GetComponent<LineRenderer>();
		line.SetVertexCount(2);
		line.SetColors(laserColor, laserColor);
	}

	void Update()
	{
		if (Remote)
		{
			line.SetPosition(0, endPoints[0]);
			line.SetPosition(1, endPoints[1]);
		}
		else
		{
			endPoints[0] = this.transform.position + PositionOffset;
			line.SetPosition(0, endPoints[0]);
					Debug.DrawRay(transform.position, transform.forward);
			RaycastHit hit;
			if (Physics.Raycast(transform.position, transform.forward, out hit))
			{
				endPoints[1] = hit.point;
				line.SetPosition(1, endPoints[1]);
			}
			else
			{
				endPoints[1] = transform.forward*10000;
				line.SetPosition(1, endPoints[1]);
			}
		}
	}
}
