/*
 * Keeps a LineRenderer's two end points on target transforms every LateUpdate, in edit mode as
 * well. If none exists, it creates a two-point, world-space renderer with the default material.
 */
using UnityEngine;

namespace Jalvirel.Widgets {
[ExecuteInEditMode]
public class JalvirelConnectorLine : JalvirelComponent {
	public enum Mode { FromThisToTarget, BetweenTwoTargets }

	public Mode mode;
	public Transform target1;
	public Transform target2;
	public Material defaultMaterial;

	LineRenderer _lineRenderer;
	LineRenderer lineRenderer {
		get {
			if (_lineRenderer == null) {
				// Reuses an existing LineRenderer; the setup below applies only to one that this
				// class adds.
				if ( (_lineRenderer = GetComponent<LineRenderer>() ) == null) {
					_lineRenderer = gameObject.AddComponent<LineRenderer>();
					_lineRenderer.numPositions = 2;
					_lineRenderer.startWidth = _lineRenderer.endWidth = 0.1f;
					_lineRenderer.SetPosition(0, Vector3.zero);
					_lineRenderer.SetPosition(1, Vector3.zero);
					_lineRenderer.useWorldSpace = true;
					_lineRenderer.material = defaultMaterial;
				}
			}
			return _lineRenderer;
		}
	}

	public void LateUpdate() {
		// The start point falls back to this object's position when target1 is null.
		if (target1 != null) {
			lineRenderer.SetPosition(0, target1.position);
		} else {
			lineRenderer.SetPosition(0, transform.position);
		}
		// In BetweenTwoTargets mode with no target2, the end point keeps its last position.
		if (mode == Mode.BetweenTwoTargets && target2 != null) {
			lineRenderer.SetPosition(1, target2.position);
		} else if (mode == Mode.FromThisToTarget) {
			lineRenderer.SetPosition(1, transform.position);
		}
	}
}
}
