/*
 * Discovers module types by reflection, and loads or unloads them as components on the manager's
 * own GameObject. The list of available types is built once, on first access, and then cached.
 * Loading adds the component and then calls Setup. Unloading destroys the component immediately
 * and calls its OnDestroy directly. Instance does not search for itself, so CheckForInstance must
 * run first to populate it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Jalvirel
{
	// Manager for dynamic loading of modules
	public class JalvirelModuleManager : JalvirelComponent, ICoreSystem
	{
		//Modules
		private static List<Type> availableModules;

		private static JalvirelModuleManager instance = null;

		public static List<Type> AvailableModules
		{
			get
			{
				if (availableModules == null)
				{
					// Only types in this assembly that derive from JalvirelModule are listed, and
					// IsSubclassOf excludes JalvirelModule itself.
					availableModules = typeof(JalvirelModuleManager).Assembly.GetTypes()
						.Where(t => t.IsSubclassOf(typeof(JalvirelModule))).ToList();
				}

				return availableModules;
			}
		}

		public JalvirelModule[] loadedModules
		{
			get { return GetComponents<JalvirelModule>(); }
		}

		public void UnloadModule(Type moduleType)
		{
			// Matching by exact type means a loaded subclass of moduleType is not unloaded.
			var moduleToUnload = loadedModules.FirstOrDefault(m => m.GetType() == moduleType);
			if (moduleToUnload != null)
			{
				// Need to call both Destroy and OnDestroy since this changes scene state quickly in editor mode
				DestroyImmediate(moduleToUnload);
				moduleToUnload.OnDestroy();
			}
			else
				JalvirelDebug.LogWarning("Can't delete the module - it is not currently loaded.");
		}

		public void LoadModule(Type moduleType)
		{
			// Setup runs after AddComponent, so the module's Awake has already run when Setup is
			// called.
			var module = gameObject.AddComponent(moduleType);
			(module as JalvirelModule).Setup();
		} 

		public static JalvirelModuleManager Instance
		{
			get
			{
				return instance;
			}
		}
		
		public static bool IsInstantiated
		{
			get
			{
				return instance != null && !instance.Equals(null);
			}
		}

		public static bool CheckForInstance()
		{
			if (instance != null && !instance.Equals(null))
				return true;

			if (instance = FindObjectOfType<JalvirelModuleManager>())
				return true;

			return false;
		}
	}
}
