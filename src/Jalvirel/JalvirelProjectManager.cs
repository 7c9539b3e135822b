using System;
using Jalvirel.Serialization;
using UnityEngine;

namespace Jalvirel {
	/// <summary>
	/// An Jalvirel component that stores project-wide variables.
	/// </summary>
	/// <seealso cref="Jalvirel.JalvirelComponent" />
	public class JalvirelProjectManager : JalvirelComponent, ICoreSystem {
		public const string serializationDefine = "JALVIREL_SERIALIZATION";

		private static JalvirelProjectManager instance;

		public static bool SerializationEnabled {
			// Always true here, whatever serializationDefine says.
			get { return true; }
		}

		public static JalvirelProjectManager Instance {
			get {
				try {
					// A plain null reference, a destroyed object and a missing game object each
					// fall back to the core systems copy; MissingComponentException is caught for
					// the same reason.
					if (instance == null) {
						instance = JalvirelCoreSystems.Instance.ProjectManager;
					} else if (instance.Equals(null)) { //Unity weirdness
						Debug.LogError("Caught Unity weirdness!  Let Alex know about this.");
						instance = JalvirelCoreSystems.Instance.ProjectManager;
					} else if (instance.gameObject == null) { //Unity weirdness
						Debug.LogError("Caught Unity weirdness 2!  Let Alex know about this.");
						instance = JalvirelCoreSystems.Instance.ProjectManager;
					}
				} catch (MissingComponentException e) {
					Debug.LogError("Caught Missing Component Exception!  Let Alex know about this:" + e.Message + "\n" + e.StackTrace);
					instance = JalvirelCoreSystems.Instance.ProjectManager;
					Debug.LogError("Instance is now" + instance);
				}

				return instance;
			}
			set { instance = value; }
		}

		public static bool IsInstantiated {
			get { return instance != null && !instance.Equals(null); }
		}

		/// <summary>
		/// Checks if the instance exists, and updates it if it does not
		/// </summary>
		public static bool CheckForInstance() {
			if (instance != null && !instance.Equals(null)) {
				return true;
			}
			instance = FindObjectOfType<JalvirelProjectManager>();
			return instance != null;
		}

		void Awake() {
			instance = this;
		}

		/// <summary>
		/// Forwards to the static JalvirelDebug level, so the level is shared by everything and does
		/// not depend on this instance existing.
		/// </summary>
		public static JalvirelDebug.LogLevel LogLevel {
			get {
				return JalvirelDebug.logLevel;
			}

			set {
				JalvirelDebug.logLevel = value;
			}
		}
	}
}
