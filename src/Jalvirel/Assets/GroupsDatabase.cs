using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using JsonFx.Json;



namespace Jalvirel.Assets
{

    /// <summary>
    /// Node in the group tree. Only children is serialized, so parent must be rebuilt after
    /// reading.
    /// </summary>
    public class Group
    {
        public System.Collections.Generic.List<Group> children = new System.Collections.Generic.List<Group>();

        public string Name;
        [JsonIgnore]
        public Group parent;     //Do not serialize to prevent cyclical reference.



        /// <summary>
        /// Joins names from the root down, e.g. "Level2" under "Level1" under "Root" gives
        /// "Root/Level1/Level2".
        /// </summary>
        public string FullPathName
        {
            get {
                string fullName = Name;
                for (var p = parent; p != null; p = p.parent)
                {
                    fullName = p.Name + "/" + fullName;
                }
                return fullName;
            }
        }



        /// <summary>
        /// Returns the wanted child of this group or null if there is no group with the name provided as childGroupName
        /// </summary>
        /// <param name="childGroupName">The name of the child to retrieve.  If this was {Islands}, then you would access the child group "Islands"</param>
        /// <returns>The Group item for the target child.  If none is found, then null is returned</returns>
        public Group GetChildByName(string childGroupName)
        {
            // Returns the first child with an exactly equal name, so later duplicates are
            // unreachable through this method.
            return children.FirstOrDefault(child => child.Name == childGroupName);
        }

        public override string ToString()
        {
            return FullPathName;
        }

        public Group() { }
        public Group(string name, Group parent = null)
        {
            this.parent = parent;
            this.Name = name;


        }
    }


    /// <summary> A ScriptableObject which contains the entire Hierarchy of Groups (folders) </summary>
    public class GroupsDatabase : ScriptableObject, ISerializationCallbackReceiver
    {

        // This holds the serialized form of rootGroups.  JSON serialization happens before asset bundling builds occur,
        // whereas built-in Unity serialization happens after asset bundling has started
        [SerializeField]
        private string serializedData;


        private static GroupsDatabase _groupDatabaseInstance;

        /// <summary>All of the Root Groups are stored here.  No Group item stored is an immediate child of another Group</summary>
        private List<Group> rootGroups = new List<Group>();

        /// <summary> Returns the names of all groups, useful for displaying within inspector without exposing the actual objects </summary>
        public IEnumerable<string> GetGroupNames()
        {
            var groupStrings = new List<string>();
            var allGroups = this.GetAllGroups();
            foreach (var group in allGroups)
            {
                groupStrings.Add(group.FullPathName);
            }
            return groupStrings;
        }

        public IEnumerable<Group> GetRootGroups()
        {
            return rootGroups;
        }
        /// <summary>
        /// Depth-first order: each group comes directly before its own descendants.
        /// </summary>
        public IEnumerable<Group> GetAllGroups()
        {
            var result = new List<Group>();
            foreach (var group in rootGroups)
            {
                result.Add(group);

                GatherChildGroupsRecursively(group, result);
            }
            return result;
        }
        private void GatherChildGroupsRecursively(Group group, List<Group> groupsList)
        {
            foreach (var subGroup in group.children)
            {
                groupsList.Add(subGroup);

                GatherChildGroupsRecursively(subGroup, groupsList);
            }
        }




        /// <summary>
        /// Only groups whose full path is absent are added. A non-root group is recreated from its
        /// path rather than inserted as given.
        /// </summary>
        public void AddItemGroupsToGroups(List<GameObject> groups)
        {
            foreach (var obj in groups)
            {
                var newGroups = Utils.GetGroups(obj);
                foreach (var group in newGroups)
                {
                    if (!this.ContainsGroupFullPath(group.FullPathName))
                    {
                        if (group.parent == null)
                            AddRootGroup(group);

                        else //Add not root group
                            GetOrAddGroupByName(group.FullPathName);
                    }
                }
            }
        }

        //Groupname is Group Fullpath name, such as "Root/Level1/Level2";
        public Group GetOrAddGroupByName(string groupPath)
        {
            if (groupPath == null)
            {
                return null;
            }

            // A name containing '/' cannot be addressed, because every '/' splits a level. For
            // example, "Root/A" finds or creates Root, then A under it.
            var groupNameArray = groupPath.Split('/');
            var targetGroup = GetRootGroups().FirstOrDefault(g => g.Name == groupNameArray[0]);
            if (targetGroup == null)
            {
                targetGroup = new Group(groupNameArray[0], null);
                rootGroups.Add(targetGroup);
            }



            for (int i = 1; i < groupNameArray.Length; i++)
            {
                var newGroup = targetGroup.GetChildByName(groupNameArray[i]);
                if (newGroup == null)
                {
                    newGroup = new Group(groupNameArray[i], targetGroup);
                    targetGroup.children.Add(newGroup);
                }


                targetGroup = newGroup;
            }

            return targetGroup;
        }

        public void AddRootGroup(Group group, Group afterExistingGroup = null)
        {
            // If afterExistingGroup is not a root, IndexOf returns -1 and the group is inserted
            // first.
            if (afterExistingGroup != null)
            {
                rootGroups.Insert(rootGroups.IndexOf(afterExistingGroup) + 1, group);
            }
            else
            {
                rootGroups.Add(group);
            }
        }
        public void RemoveRootGroup(Group group)
        {
            rootGroups.Remove(group);
        }
        /// <summary>
        /// The parent is resolved by path, creating any missing levels, so that stored node
        /// receives the child. child.parent is left as given.
        /// </summary>
        public void AddChildGroup(Group child, Group parent)
        {
            var matchingParent = GetOrAddGroupByName(parent.FullPathName);
            matchingParent.children.Add(child);
        }

        public void RemoveChildGroup(Group child, Group parent)
        {
            var matchingParent = GetOrAddGroupByName(parent.FullPathName);
            matchingParent.children.Remove(child);
        }



        /// <summary>
        /// Adds all of the groups applied to JalvirelGroup components in the resources folders and all those in the current
        /// scene.
        /// </summary>
        public void UpdateGroupDatabaseWithJalvirelGroups()
        {

            // A set, so a component found both in Resources and in the scene is processed once.
            var immGroups = new HashSet<JalvirelGroup>();
            // An empty path loads every GameObject under all Resources folders.
            var allResources = Resources.LoadAll<GameObject>(string.Empty);
            foreach (var obj in allResources)
            {
                var immGroup = obj.GetComponent<JalvirelGroup>();
                if (immGroup != null)
                    immGroups.Add(immGroup);
            }


            var sceneGroups = GameObject.FindObjectsOfType<JalvirelGroup>();
            foreach (var group in sceneGroups)
            {
                var immGroup = group.GetComponent<JalvirelGroup>();
                if (immGroup != null)
                    immGroups.Add(immGroup);
            }


            foreach (var immGroup in immGroups)
            {
                var immGroupGroups = immGroup.GetGroups();
                foreach (var group in immGroupGroups)
                {
                    if (!this.ContainsGroupFullPath(group.FullPathName))
                    {
                        if (group.parent == null)
                            AddRootGroup(group);

                        else //Add not root group
                            GetOrAddGroupByName(group.FullPathName);
                    }
                }
            }
        }

        private bool ContainsGroupFullPath(string fullPath)
        {
            foreach (var g in rootGroups)
            {
                if (g.FullPathName == fullPath)
                    return true;
            }
            return false;
        }


        public static GroupsDatabase groupDatabaseInstance
        {
            get
            {
                // Cached after the first successful load.
                if (_groupDatabaseInstance == null)
                {
                    _groupDatabaseInstance = Resources.Load<ScriptableObject>("Groups Database") as GroupsDatabase;
                }

                // The fallback instance exists only in memory, so changes to it are not written to
                // an asset.
                if (_groupDatabaseInstance == null)
                {
                    Debug.Log("Group Database is still null and a new one will be created.");
                    _groupDatabaseInstance = CreateInstance<GroupsDatabase>();
                }

                return _groupDatabaseInstance;
            }
        }

        private static string groupsDatabaseRelativePath = "Jalvirel/Jalvirel Framework/Resources";

        public void OnBeforeSerialize()
        {
            // The whole tree goes into one string. Parent links are left out and restored after
            // reading.
            serializedData = JsonFx.Json.JsonWriter.Serialize(rootGroups);
        }

        public void OnAfterDeserialize()
        {
            // With no stored data, the current list is kept.
            if (!Utils.IsNullOrEmpty(serializedData) )
            {
                rootGroups = JsonFx.Json.JsonReader.Deserialize<List<Group>>(serializedData);
            }

            // Parent links are not serialized, so they are restored here, with roots getting null.
            foreach ( var rootGroup in rootGroups )
            {
                setupInParentChildRelationships(null, rootGroup);
            }
        }
        private void setupInParentChildRelationships(Group parent, Group child)
        {
            child.parent = parent;
            foreach (var grandChild in child.children)
            {
                setupInParentChildRelationships(child, grandChild);
            }
        }

    }
}
