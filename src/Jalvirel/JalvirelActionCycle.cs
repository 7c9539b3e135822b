using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalvirel
{
	/// <summary>
	/// This JalvirelComponent cycles through several sets of Action Collections.  Every time it is told to perform
	/// Perform Actions, it will go to the next set of actions in the cycle, and has functions
	/// for performing Actions in a cycle, performing Actions in reverse, and performing Actions
	/// at a random index in the cycle.
	/// </summary>
	public class JalvirelActionCycle : JalvirelComponent, IActionOriginator
	{
		public int index = 0;
		public List<JalvirelActionCollection> actionCollections = new List<JalvirelActionCollection>();

		public IEnumerable<JalvirelAction> GetActions()
		{
			return actionCollections.SelectMany(x => x);
		}
		
		/// <summary>
		/// Runs the current set, then advances and wraps to 0; with 3 sets the index goes 0, 1, 2,
		/// 0. An empty list throws here.
		/// </summary>
		public void PerformNextActionsInCycle()
		{
			actionCollections[index].PerformActions();
			index++;
			if (index >= actionCollections.Count)
			{
				index = 0;
			}
		}

		/// <summary>
		/// Runs the current set before stepping back, so a call after PerformNextActionsInCycle
		/// runs the set after the one just played.
		/// </summary>
		public void PerformPreviousActionsInCycle()
		{
			actionCollections[index].PerformActions();
			index--;
			if (index < 0)
			{
				index = actionCollections.Count - 1;
			}
		}

		public void PerformActionsInCycle(int actionsIndex)
		{
			SetCycleIndex(actionsIndex);
			// This also advances the index, so the next plain call runs the set after the chosen
			// one.
			PerformNextActionsInCycle();
		}

		public void SetCycleIndex(int index)
		{
			if (index < 0 || index >= actionCollections.Count)
			{
				JalvirelDebug.LogWarning("You are attempting to set the " + typeof(JalvirelActionCycle).Name + " index to an invalid value (" + index + ").  There are " + actionCollections.Count + " action collections in the cycle, and the first index is 0.");
			}
			// Out of range values are clamped after the warning: -2 becomes 0, and 5 with 3 sets
			// becomes 2. An empty list gives 0.
			this.index = Mathf.Clamp(index, 0, Mathf.Max(actionCollections.Count - 1, 0));
		}

		public void PerformRandomActionInCycle()
		{
			// The upper bound is exclusive, so any set can be picked; the index is left unchanged.
			int randomInt = UnityEngine.Random.Range(0, actionCollections.Count);
			actionCollections[randomInt].PerformActions();
		}

		public void PerformActionKeepIndex()
		{
			actionCollections[index].PerformActions();
		}
	}
}
