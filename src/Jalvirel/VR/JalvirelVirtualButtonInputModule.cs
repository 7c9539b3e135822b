using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

namespace Jalvirel.VR
{
	public class JalvirelVirtualButtonInputModule : JalvirelInputModule<JalvirelVirtualButtonInputModule>
	{
		[SerializeField]
		private List<VirtualButton> _userCustomVirtualButtons = new List<VirtualButton>();
		public List<VirtualButton> UserCustomVirtualButtons
		{
			get { return _userCustomVirtualButtons; }
		}

		/*
		 * Managed virtual buttons are virtual buttons set up by the Jalvirel system, they're read-only.
		 */
	    [SerializeField] 
		public List<VirtualButton> ManagedVirtualButtons = new List<VirtualButton>();
		
		/* 
		 * Enable/disable a virtual button by name
		 */
		public void ToggleVirtualButton(string virtualButtonName, bool toOn)
		{
			var btn = GetVirtualButtonByName(virtualButtonName);
			if (btn == null)
			{
				JalvirelDebug.LogWarning("Attempting to toggle virtual button but no button found.");
				return;
			}
			// Turning a button off first clears its state to None, so held or touched flags never
			// linger while it is inactive.
			btn.IsActive = toOn;
		}

		/* 
		 * Enable/disable a virtual button
		 */
		public void ToggleVirtualButton(VirtualButton virtualButton, bool toOn)
		{
			virtualButton.IsActive = toOn;
		}

		/*
		 * Get a specific virtual button by name
		 */
		[CanBeNull]
		public VirtualButton GetVirtualButtonByName(string name)
	    {
			// Names are not checked for uniqueness, so if two buttons share a name the first match
			// wins, and user custom buttons are searched before managed ones.
			return GetAllVirtualButtons().FirstOrDefault(b => b.Name == name);
		}

		/* 
		 * Get a specific virtual button by an id
		 */
		[CanBeNull]
		public VirtualButton GetVirtualButtonById(string id)
		{
			return GetAllVirtualButtons().FirstOrDefault(b => b.guID == id);
		}

		/* 
		 * Get all virtual buttons
		 */
		public IEnumerable<VirtualButton> GetAllVirtualButtons()
		{
			return UserCustomVirtualButtons.Concat(ManagedVirtualButtons);
		}
		


		/*
		 * This is called when the input system is polled. Update the ControllerSystem
		 */
		public override void Process()
		{
			// Each button guards on the frame count, so a button listed twice, or polled again in
			// the same frame, updates and fires its listeners only once.
			foreach (var button in UserCustomVirtualButtons.Concat(ManagedVirtualButtons))
			{
				button.Update();
			}
		}
	}
}
