using UnityEngine;

namespace Jalvirel.Widgets {
[RequireComponent(typeof(Collider))]
public class JalvirelDoor : JalvirelTriggeredObject {

	[SerializeField] Transform rootForMovement;
	public Transform RootForMovement {
		// Moves the existing children under a new child root so the door can be animated around a
		// pivot other than its own.
		get {
			//by default the door will move around its pivot, which isn't ideal
			//therefore creating a new root for the movement that can be moved and rotated freely
			//with children under it that will be parented under it
			if (rootForMovement == null) {
				// Children are collected first because reparenting while iterating by index would
				// shift the indices.
				var children = new Transform[transform.childCount];
				for (var i=0; i<children.Length; i++) {
					children[i] = transform.GetChild(i);
				}
				rootForMovement = new GameObject("Door mesh(es) to animate", typeof(JalvirelDoorAnimator)).transform;
				rootForMovement.SetParent(transform, false);
				foreach (var child in children) {
					child.parent = rootForMovement;
				}
			}

			return rootForMovement;
		}
	}

	[SerializeField] JalvirelDoorAnimator _doorAnimator;
	public JalvirelDoorAnimator doorAnimator {
	 	get {
			if (_doorAnimator == null) {
				// Returns a component already on the root without caching it, so the lookup
				// repeats on each access.
				if (RootForMovement.GetComponent<JalvirelDoorAnimator>() != null) {
					return RootForMovement.GetComponent<JalvirelDoorAnimator>();
				}
				_doorAnimator = RootForMovement.gameObject.AddComponent<JalvirelDoorAnimator>();
			}
			return _doorAnimator;
		}
	}

	protected override void OnTriggerEnter(Collider col) {
		if (Utils.IsPlayerTag(col.tag)) {
			JalvirelDebug.LogVerbose("Opening the door");
			doorAnimator.Open();
		}
	}
	protected override void OnTriggerExit(Collider col) {
		if (Utils.IsPlayerTag(col.tag)) {
			JalvirelDebug.LogVerbose("Closing the door");
			doorAnimator.Close();
		}
	}
}
}
