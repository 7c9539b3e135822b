using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Collider = UnityEngine.Collider;

namespace Jalvirel
{
	/// <summary>
	/// This Jalvirel component allows the attached object to act as a trigger for a set of Jalvirel Actions.  That is,
	/// when the user moves in to touch the object, or moves out after having been in, the Actions will be executed.
	/// </summary>
	public class JalvirelTriggerZone : JalvirelTriggeredObject, IActionOriginator
	{
		/// <summary>
		/// The JalvirelActions to be run when the player enters the attached object.
		/// </summary>
		public JalvirelActionCollection onEnterActions = new JalvirelActionCollection();
		/// <summary>
		/// The JalvirelActions to be run when the player leaves the attached object.
		/// </summary>
		public JalvirelActionCollection onExitActions = new JalvirelActionCollection();

		public IEnumerable<JalvirelAction> GetActions()
		{
			return onEnterActions.Concat(onExitActions);
		}
		
		public static JalvirelTriggerZone Create(GameObject go)
		{
			// Returns null rather than adding a second zone, so callers must check the result.
			if (go.GetComponent<JalvirelTriggerZone>())
			{
				JalvirelDebug.LogWarning("Can't add an Jalvirel Trigger Zone - this GameObject already has one.");
				return null;
			}
			// A trigger box collider is added so the trigger callbacks fire; adding one to an
			// object with its own collider gives it two.
			go.AddComponent<BoxCollider>().isTrigger = true;
			return go.AddComponent<JalvirelTriggerZone>();
		}

		/// <summary>
		/// When the player enters this object, if the object has a Collider.
		/// </summary>
		/// <param name="col"></param>
		protected override void OnTriggerEnter(Collider col)
		{
			// Only colliders whose tag counts as a player tag run actions; other objects passing
			// through are ignored.
			if (col.tag.IsPlayerTag())
			{
				onEnterActions.PerformActions();
			}
		}

		/// <summary>
		/// When the player leaves this object, if the object has a Collider.
		/// </summary>
		/// <param name="col"></param>
		protected override void OnTriggerExit(Collider col)
		{
			if (col.tag.IsPlayerTag())
			{
				onExitActions.PerformActions();
			}
		}
	}
}
