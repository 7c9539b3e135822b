using Jalvirel;
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools {
	/// <summary>
	/// Represents a single node in the tree of Assets Widget groups.
	/// </summary>
	public class GroupNode {
		public Jalvirel.Assets.Group group;
		public GameObject panel;
		/// <summary>
		/// Null for a root group.
		/// </summary>
		public GroupNode parent;

		public GroupNode(Jalvirel.Assets.Group group, GroupNode parent, GameObject panel) {
			this.group = group;
			this.parent = parent;
			this.panel = panel;
		}
	}
}
