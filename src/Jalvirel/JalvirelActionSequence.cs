using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Jalvirel
{
	/// <summary>
	/// This JalvirelComponent allows several Jalvirel Actions to be carried out in order on a schedule.  The user specifies
	/// which order the Actions should run in, and whether they should continue immediately after an action has been
	/// performed, or whether the sequence should wait until each action has finished.
	/// </summary>
	public class JalvirelActionSequence : JalvirelComponent, IActionOriginator
	{
		/// <summary>
		/// A wrapper for Jalvirel Actions.  This additional class holds extra information that is used
		/// by an JalvirelActionSequence to determine how it should treat that Action.
		/// </summary>
		[Serializable]
		public class ActionInstruction
		{
			[Serializable]
			public enum WaitBehaviour
			{
				WaitToFinish,
				ContinueImmediately
			}

			/// <summary>
			/// The Action that this instruction wraps.
			/// </summary>
			public JalvirelAction action;

			
			public WaitBehaviour waitType;
			

			/// <summary>
			/// The delay in seconds before the next instruction is run.
			/// </summary>
			public float delayUntilNextAction;

			public ActionInstruction()
			{
				action = new JalvirelAction();
			}
		}

		private enum Mode
		{
			OneEntry,
			Continuous
		}

		/// <summary>
		/// One shared list for all instances, keyed by sequence name; names are not checked for
		/// duplicates, so several entries may share a key.
		/// </summary>
		public static List<KeyValuePair<string, JalvirelActionSequence>> AvailableActionSequences = new List<KeyValuePair<string, JalvirelActionSequence>>();

		public bool playAutomatically = false;
		/// <summary>
		/// The name of the action sequence.
		/// </summary>
		public string sequenceName;
		/// <summary>
		/// Should the action sequence play its sequence in a loop.  If this is checked, the action
		/// sequence will loop through its sequence indefinitely.  If this is set to false, and play
		/// all is used, the action sequence will play through all actions, and then stop.
		/// </summary>
		public bool loop = true;
		public List<ActionInstruction> actionInstructions = new List<ActionInstruction>();
		
		/// <summary>
		/// The currently running sequence loop.
		/// </summary>
		private Task currentSequence;
		private bool isPaused = false;
		
		public IEnumerable<JalvirelAction> GetActions()
		{
			return actionInstructions.Select(instruction => instruction.action);
		}

		/// <summary>
		/// On or off.
		/// </summary>
		/// <param name="b"></param>
		public void SetPlayAutomatically(bool b)
		{
			playAutomatically = b;
		}

		/// <summary>
		/// Runs through the sequence of actions the ActionSequence is set to instruct.  If the ActionSequence has
		/// loop set to true, the ActionSequence will run through the actions indefinitely as a Coroutine.
		/// </summary>
		public void Play()
		{
			StopCurrentSequence();
			// Each play call stops the running sequence first, so only one runs per component.
			currentSequence = new Task(playSequence(fromIndex: 0, mode: Mode.Continuous), true, OnSequenceEnded);
		}

		/// <summary>
		/// Plays an action as specified by the index.
		/// </summary>
		public void PlayOneEntry(int index)
		{
			StopCurrentSequence();
			currentSequence = new Task(playSequence(fromIndex: index, mode: Mode.OneEntry), true, OnSequenceEnded);
		}

		/// <summary>
		/// Plays an action sequence starting at the provided sequence index.
		///
		/// If loop is set to true, plays an action sequence starting at the provided sequence index, looping until the action sequence is stopped.
		/// </summary>
		public void PlayFromEntry(int index)
		{
			StopCurrentSequence();
			currentSequence = new Task(playSequence(fromIndex: index, mode: Mode.Continuous), true, OnSequenceEnded);
		}
		
		/// <summary>
		/// Pauses the currently playing action.
		/// </summary>
		public void Pause()
		{
			SetPause(true);
		}

		/// <summary>
		/// Unpauses the currently playing action.
		/// </summary>
		public void Unpause()
		{
			SetPause(false);
		}

		/// <summary>
		/// Pauses and unpauses the currently playing action.
		/// </summary>
		public void SetPause(bool toOn)
		{
			if (currentSequence != null)
			{
				// Kept separately from the task's pause, because a WaitToFinish action also pauses
				// the task and resumes it when it finishes; the loop checks this flag so that
				// callback does not end a user pause.
				isPaused = toOn;
				currentSequence.Paused = toOn;
			}
		}

		/// <summary>
		/// Stops the action sequence from playing.
		/// </summary>
		public void Stop()
		{
			StopCurrentSequence();
		}

		private void Awake()
		{
			// The KeyValues of the AvailableActionSequences are the tags the users can input in the inspector for triggering the sequences.
			AvailableActionSequences.Add(new KeyValuePair<string, JalvirelActionSequence>(sequenceName, this));
		}

		private void OnEnable()
		{
			if (playAutomatically)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			StopCurrentSequence();
		}

		private void OnDestroy()
		{
			// Stops playback before leaving the shared list, so no running sequence refers to a
			// destroyed component.
			OnDisable();

			// With no entry found, Find returns the default pair and Remove leaves the list
			// unchanged.
			AvailableActionSequences.Remove(AvailableActionSequences.Find(kvp => kvp.Value == this));
		}

		/// <summary>
		/// For Debug.Log.
		/// </summary>
		private string messagePrefix
		{
			get
			{
				string result = "Jalvirel Action Sequence";
				if (!string.IsNullOrEmpty(sequenceName))
				{
					result += " (" + sequenceName + ")";
				}
				return result;
			}
		}

		/// <summary>
		/// The Coroutine that runs through the sequence of actions that will be played back.  It will loop through until stopped if "loop" is true.
		/// </summary>
		private IEnumerator playSequence(int fromIndex = 0, Mode mode = Mode.Continuous)
		{
			// The start index wraps modulo the count, so 5 with 3 instructions starts at 2;
			// negatives become 0. An empty list makes the modulo divide by zero.
			var index = Mathf.Max(fromIndex % actionInstructions.Count, 0);
			while (true)
			{
				var instruction = actionInstructions[index];
				JalvirelDebug.LogVerbose(messagePrefix, "Starting " + instruction.action + " action", gameObject);
				try
				{
					if (instruction.waitType == ActionInstruction.WaitBehaviour.WaitToFinish)
					{
						// The task is paused before the action runs, and the callback unpauses it
						// when the action completes, so the sequence waits for it.
						currentSequence.Pause();
						instruction.action.PerformAction(new GenericCallbackHolder(currentSequence.Unpause));
					}
					else
					{
						instruction.action.PerformAction();
					}
				}
				catch (Exception e)
				{
					JalvirelDebug.LogWarning(messagePrefix, "Couldn't execute the " + instruction.action + " action.  Continuing to next action.  The error encountered is below.", gameObject);
					JalvirelDebug.LogException(e, "Action error", gameObject);
					// Unpauses after a failure, since a paused task would otherwise wait forever
					// for a callback that never comes.
					currentSequence.Unpause();
				}
				// Yielding once lets a pause set above take effect before the delay starts.
				yield return null;
				JalvirelDebug.LogVerbose(messagePrefix, instruction.action + " action finished", gameObject);
				// First wait for the current delay to end.
				if (instruction.delayUntilNextAction > 0f)
				{
					yield return new WaitForSeconds(instruction.delayUntilNextAction);
				}

				// Then pause if the sequence is paused.
				while (isPaused)
				{
					yield return null;
				}
				// Either move onto the next action or exit.
				if (mode == Mode.OneEntry)
					break;
				index++;
				if (index >= actionInstructions.Count)
				{
					// Either start back at the beginning or leave the forever loop.
					if (loop)
						index = 0;
					else
						break;
				}
			}
		}

		/// <summary>
		/// This function is called when the current action sequence playback completes (or is manually cancelled).
		/// </summary>
		/// <param name="manual">Was the sequence cancelled?</param>
		private void OnSequenceEnded(bool manual)
		{
			JalvirelDebug.Log(messagePrefix, "Finished (Was cancelled: " + manual + ")", gameObject);
		}

		private void StopCurrentSequence()
		{
			if (currentSequence != null)
			{
				currentSequence.Stop();
			}

			currentSequence = null;
			isPaused = false;
		}
	}
}
