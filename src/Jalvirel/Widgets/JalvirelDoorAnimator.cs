/*
 * Moves its transform, in local space, between a recorded closed pose and open pose over openTime
 * seconds. The two poses are captured from the current transform by SetStartPositionAsCurrent and
 * SetEndPositionAsCurrent. Open and Close each stop any running animation, then start a coroutine
 * that steps the shared openAmount toward 1 or 0.
 */
using System.Collections;
using UnityEngine;

namespace Jalvirel.Widgets {
public class JalvirelDoorAnimator : JalvirelComponent {

	[SerializeField] private Vector3 _openLocalPosition;
	public Vector3 openLocalPosition {
		get { return _openLocalPosition; }
		private set { _openLocalPosition = value; }
	}
	[SerializeField] private Quaternion _openLocalRotation;
	public Quaternion openLocalRotation {
		get { return _openLocalRotation; }
		private set { _openLocalRotation = value; }
	}

	[SerializeField] private Vector3 _closedLocalPosition;
	public Vector3 closedLocalPosition {
		get { return _closedLocalPosition; }
		private set { _closedLocalPosition = value; }
	}
	[SerializeField] private Quaternion _closedLocalRotation;
	public Quaternion closedLocalRotation {
		get { return _closedLocalRotation; }
		private set { _closedLocalRotation = value; }
	}

	public void SetStartPositionAsCurrent() {
		JalvirelDebug.LogVerbose("Setting start position", gameObject);
		closedLocalPosition = transform.localPosition;
		closedLocalRotation = transform.localRotation;
	}
	public void SetEndPositionAsCurrent() {
		openLocalPosition = transform.localPosition;
		openLocalRotation = transform.localRotation;
	}

	/// <summary>
	/// Progress from closed (0) to open (1), shared by both coroutines, so reversing partway
	/// continues from the current point instead of jumping.
	/// </summary>
	float openAmount;
	public float openTime = 1;
	/// <summary>
	/// Stopping all coroutines first keeps open and close from running together and fighting over
	/// openAmount.
	/// </summary>
	public void Open() {
		StopAllCoroutines();
		StartCoroutine(open());
	}
	public void Close() {
		StopAllCoroutines();
		StartCoroutine(close());
	}

	IEnumerator open() {
		// Each frame adds deltaTime/openTime, so with openTime 1 and 0.02 s frames about 50 steps
		// reach 1; leaving the loop snaps exactly to the open pose, discarding any overshoot. With
		// openTime 0 the step is infinite and the door snaps at once.
		while ((openAmount += Time.deltaTime/openTime) < 1) {
			transform.localPosition = Vector3.Lerp(closedLocalPosition, openLocalPosition, openAmount);
			transform.localRotation = Quaternion.Slerp(closedLocalRotation, openLocalRotation, openAmount);
			yield return null; //yield at the end so it first TRIES to achieve an openAmount of one
		}
		openAmount = 1;
		transform.localPosition = openLocalPosition;
		transform.localRotation = openLocalRotation;
	}
	IEnumerator close() {
		// Mirrors open: it subtracts each frame and snaps to the closed pose once openAmount
		// reaches 0 or below.
		while ((openAmount -= Time.deltaTime/openTime) > 0) {
			transform.localPosition = Vector3.Lerp(closedLocalPosition, openLocalPosition, openAmount);
			transform.localRotation = Quaternion.Slerp(closedLocalRotation, openLocalRotation, openAmount);
			yield return null; //yield at the end so it first TRIES to achieve an openAmount of zero
		}
		openAmount = 0;
		transform.localPosition = closedLocalPosition;
		transform.localRotation = closedLocalRotation;
	}
}
}
