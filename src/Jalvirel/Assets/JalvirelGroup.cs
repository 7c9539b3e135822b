using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalvirel.Assets {
	[DisallowMultipleComponent]
	public class JalvirelGroup : MonoBehaviour {
		[SerializeField]
		List<Group> cachedGroups;
		[SerializeField]
		[UnityEngine.Serialization.FormerlySerializedAs("groups")]
		List<string> groupNames = new List<string>();

		public IEnumerable<string> GroupNames {
			get {
				return groupNames;
			}
		}

		public void AddGroupName(string name) {
			// Invalidates the cached tree so the next GetGroups rebuilds it with the new name.
			cachedGroups = null;
			groupNames.Add(name);
		}

		/// <summary>
		/// Parses this Jalvirel group's groups by putting together all the groups into a list of Jalvirel.Group objects with the parent being the group above in the split string list.
		/// This way, the ParseAllGroupsForResources object gets access to a tree of the parent/child tags.
		/// </summary>
		public IEnumerable<Group> GetGroups() {
			if (cachedGroups != null) {
				return cachedGroups;
			}
			// The list holds every node along each path, not just leaves; "A/B/C" adds A, B and C.
			cachedGroups = new List<Group>(groupNames.Count);
			var rootGroups = GroupsDatabase.groupDatabaseInstance.GetRootGroups();
			foreach(var gName in groupNames) {
				var groupNamePath = gName.Split('/');
				Group parentGroup = rootGroups.FirstOrDefault(g => g.Name == groupNamePath[0]);
				if(parentGroup == null) {
					// A root missing from the database is created here without being registered,
					// so separate names sharing that root each get their own copy.
					parentGroup = new Group(groupNamePath[0], null);
				}
				cachedGroups.Add(parentGroup);
				for(int ii = 1; ii < groupNamePath.Length; ii++) {
					Group childGroup = parentGroup.children.FirstOrDefault(c => c.Name == groupNamePath[ii]);
					if(childGroup == null) {
						childGroup = new Group(groupNamePath[ii], parentGroup);
						// New children are attached to the shared database groups, so the database
						// tree grows as names are parsed.
						parentGroup.children.Add(childGroup);
					}
					parentGroup = childGroup;
					cachedGroups.Add(childGroup);
				}
			}
			return cachedGroups;
		}
	}
}
