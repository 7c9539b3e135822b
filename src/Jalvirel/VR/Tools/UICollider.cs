/*
 * Raises one UnityEvent when a collider whose GameObject name exactly equals colliderName enters
 * this trigger, and another when it exits; other colliders are ignored.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Jalvirel.VR.Tools
{
	public class UICollider : MonoBehaviour
	{
		public string colliderName;

		[System.Serializable]
		public class NamedCollisionEvent : UnityEvent { }
		public NamedCollisionEvent OnNamedCollision;
		public NamedCollisionEvent OnNamedExit;

		void OnTriggerEnter(Collider col)
		{
			if (col.gameObject.name == colliderName)
			{
				OnNamedCollision.Invoke();
			}
		}

		void OnTriggerExit(Collider col)
		{
			if (col.gameObject.name == colliderName)
			{
				OnNamedExit.Invoke();
			}
		}
	}
}
