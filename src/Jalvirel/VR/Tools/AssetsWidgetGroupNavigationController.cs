/*
 * Builds a tree of group panels and buttons for the asset widget's inventory, and switches which
 * panels are visible. Init subscribes to the widget's asset-loaded event. Each load passes the
 * inventory to GroupsDatabase, keeps only groups some item names plus their ancestors, then clears
 * and rebuilds the hierarchy under a synthetic "Show All" root. Panels and buttons are indexed by
 * group full path in GroupNodes and GroupButtons. Pressing a button shows its panel and the panels
 * above it, highlights the buttons along its path, and asks the item panel controller to show that
 * group's items.
 */
using System.Collections.Generic;
using UnityEngine;
using Jalvirel.Assets;
using Jalvirel.Serialization;
using static Jalvirel.Utils;

namespace Jalvirel.VR.Tools
{
    [System.Serializable]
    public class AssetsWidgetGroupNavigationController : MonoBehaviour
    {

        public GameObject groupChildPanel_Prefab;
        public GameObject groupChildButton_Prefab;
        private JalvirelAssetsWidget assetWidget;
        public AssetsWidgetItemPanelController ItemsPanelController;
        private List<Group> itemGroups = new List<Group>();
        /// <summary>
        /// Keyed by group full path; TogglePanel looks up the pressed group here and
        /// ToggleOffAllPanels hides every panel listed.
        /// </summary>
        public SerializableDictionary<string, GroupNode> GroupNodes = new SerializableDictionary<string, GroupNode>();
        /// <summary>
        /// Also keyed by full path; CreateGroupButton checks it to keep one button per group.
        /// </summary>
        public SerializableDictionary<string, AssetsWidgetGroupButton> GroupButtons = new SerializableDictionary<string, AssetsWidgetGroupButton>();

        /// <summary>
        /// Must run before any asset load for the panels to rebuild; every later load triggers
        /// RefreshGroupPanel.
        /// </summary>
        public void Init(JalvirelAssetsWidget assetWidget)
        {
            this.assetWidget = assetWidget;
            assetWidget.OnAssetLoaded += RefreshGroupPanel;

        }

        /// <summary>
        /// Runs on every asset load: it updates the shared database, filters its groups down to
        /// those in use, then rebuilds all panels and buttons.
        /// </summary>
        private void RefreshGroupPanel()
        {
            GroupsDatabase.groupDatabaseInstance.AddItemGroupsToGroups(assetWidget.GetInventory());
            var groups = GetCompareAndAddAllGroups(GroupsDatabase.groupDatabaseInstance.GetAllGroups());
            CreateGroupPanelsForGroupsAsRoots(groups);

        }

        /// <summary>
        /// Returns the database groups named by at least one inventory item, plus every ancestor of
        /// those groups.
        /// </summary>
        IEnumerable<Group> GetCompareAndAddAllGroups(IEnumerable<Group> groups)
        {
            assetWidget.allGroups.Clear();
            // allGroups is rebuilt from scratch on each refresh; every inventory item must carry
            // an JalvirelGroup component or this throws.
            assetWidget.GetInventory().ForEach(i => i.GetComponent<JalvirelGroup>().GroupNames.ForEach(j => assetWidget.allGroups.Add(j)));

            HashSet<Group> activeGroups = new HashSet<Group>();
            foreach (var group in groups)
            {
                // A group is kept only if its full path is in allGroups; HashSet.Add returns false
                // for a repeat, so each group is logged once.
                if (assetWidget.allGroups.Contains(group.FullPathName) && activeGroups.Add(group))
                    JalvirelDebug.LogVerbose($"Group: {group.FullPathName} Added.");

            }
            return GetAddedParentGroups(activeGroups);
        }

        /// <summary>
        /// Returns a new set holding the input groups and all their ancestors; the input set is not
        /// modified.
        /// </summary>
        HashSet<Group> GetAddedParentGroups(HashSet<Group> groups)
        {
            var parentGroups = new HashSet<Group>(groups);
            groups.ForEach(g =>
            {
                AddParentGroup(g, parentGroups);
            });
            return parentGroups;
        }

        /// <summary>
        /// Walks the parent chain recursively up to a root, adding each ancestor to the set it was
        /// given. It keeps climbing even when an ancestor is already present. Callers use the
        /// filled set, not the return value.
        /// </summary>
        HashSet<Group> AddParentGroup(Group group, HashSet<Group> groups)
        {
            if (group.parent != null)
            {
                if (groups.Add(group.parent))
                    JalvirelDebug.LogVerbose("Adding Parent: " + group.parent.FullPathName);

                return AddParentGroup(group.parent, groups);
            }
            return null;
        }
        /// <summary>
        /// Removes every child of this object, meaning all panels and buttons from the previous
        /// build, and empties the indexes. DestroyImmediate removes them at once, before the
        /// rebuild in the same call creates new ones.
        /// </summary>
        private void ClearPanels()
        {
            foreach (Transform item in transform.GetAllImmediateChildren())
            {
                DestroyImmediate(item.gameObject);
            }
            GroupNodes.Clear();
            GroupButtons.Clear();
            itemGroups.Clear();
        }

        public void CreateGroupPanelsForGroupsAsRoots(IEnumerable<Group> groups)
        {
            ClearPanels();

            // Copied so that CreateGroupPanelsForChildren can test whether a child group survived
            // filtering.
            itemGroups = new List<Group>(groups);

            // Synthetic root: its button passes its full path to ToggleOnItemsForGroup, which
            // treats the string "Show All" as a request for every item.
            Group showAllGroup = new Group("Show All");

            // This button sits directly under this object, outside every panel, so hiding panels
            // never hides it.
            CreateGroupButton(showAllGroup, transform);

            // Every top-level group panel is nested in this panel. Since its node is in
            // GroupNodes, ToggleOffAllPanels hides it too; TogglePanel turns it back on as an
            // ancestor.
            GameObject showAllGroupPanel = CreateGroupPanel(showAllGroup, null, transform);

            GroupNode node = CreateGroupNode(showAllGroup, null, showAllGroupPanel);

            foreach (var group in groups)
            {
                JalvirelDebug.LogVerbose("Group FullPath name: " + group.FullPathName);

                // Only top-level groups start here; descendants are built by the recursion below.
                if (group.parent == null)
                {
                    GameObject panel = CreateGroupPanel(group, node, showAllGroupPanel.transform);

                    GroupNode groupNode = CreateGroupNode(group, node, panel);

                    CreateGroupButton(group, GetButtonRootTransform(showAllGroupPanel));

                    // Group panels start hidden until TogglePanel reveals them.
                    panel.SetActive(false);

                    CreateGroupPanelsForChildren(group, groupNode, panel.transform);
                }
            }
        }

        /// <summary>
        /// For each child that is in itemGroups, nests the child's panel inside the parent's panel
        /// and puts its button in the parent panel's button root, then recurses. A child that was
        /// filtered out is skipped with its whole subtree.
        /// </summary>
        void CreateGroupPanelsForChildren(Group group, GroupNode parentNode, Transform root)
        {
            if (group.children.Count > 0)
            {
                foreach (var child in group.children)
                {
                    if (this.itemGroups.Contains(child))
                    {
                        GameObject panel = CreateGroupPanel(child, parentNode, root);

                        GroupNode groupNode = CreateGroupNode(child, parentNode, panel);
                        groupNode.panel = panel;
                        CreateGroupButton(child, GetButtonRootTransform(root.gameObject));


                        panel.SetActive(false);
                        CreateGroupPanelsForChildren(child, groupNode, panel.transform);
                    }
                }
            }
        }

        /// <summary>
        /// The panel prefab is instantiated without keeping world position and named after the
        /// group.
        /// </summary>
        GameObject CreateGroupPanel(Group group, GroupNode parent, Transform transform)
        {
            GameObject panel = Instantiate(groupChildPanel_Prefab, transform, false);
            panel.name = group.Name;
            return panel;
        }
        GroupNode CreateGroupNode(Group group, GroupNode parent, GameObject panel)
        {
            GroupNode node = new GroupNode(group, parent, panel);
            // The indexer replaces any earlier node stored under the same full path.
            GroupNodes[group.FullPathName] = node;
            return node;
        }

        /// <summary>
        /// The panel prefab must carry AssetWidgetGroupPanel with a ButtonsRoot, or this throws.
        /// </summary>
        Transform GetButtonRootTransform(GameObject panel)
        {
            return panel.GetComponent<AssetWidgetGroupPanel>().ButtonsRoot.transform;
        }

        void CreateGroupButton(Group group, Transform transform)
        {
            // A second request for a path that already has a button is ignored.
            if (GroupButtons.ContainsKey(group.FullPathName))
            {
                return;
            }
            GameObject button = Instantiate(groupChildButton_Prefab, transform, false);
            AssetsWidgetGroupButton buttonController = button.GetComponent<AssetsWidgetGroupButton>();

            if (buttonController != null)
            {
                // Each press first reveals the group's panels, then shows that group's item
                // buttons.
                buttonController.AddListener(() => TogglePanel(group.FullPathName));
                buttonController.AddListener(() => ItemsPanelController.ToggleOnItemsForGroup(group.FullPathName));
                buttonController.SetName(group.Name);
            }
            else
            {
                Debug.Log("Couldn't find Group Button Interface");
            }

            GroupButtons.Add(group.FullPathName, buttonController);

        }

        /// <summary>
        /// Hides every panel, then finds the node whose key equals the path. It collects that panel
        /// and every ancestor with AssetWidgetGroupPanel, resets all button colours and highlights
        /// each button whose key is a prefix of the path at a '/' boundary. An unknown path leaves
        /// all panels hidden.
        /// </summary>
        public void TogglePanel(string fullPathName)
        {
            ToggleOffAllPanels();

            List<GameObject> panelsToTurnOn = new List<GameObject>();

            foreach (var item in GroupNodes)
            {
                if (item.Key == fullPathName)
                {


                    panelsToTurnOn.Add(item.Value.panel);
                    // includeInactive is true because ToggleOffAllPanels has just deactivated the
                    // ancestor panels.
                    item.Value.panel.GetComponentsInParent<AssetWidgetGroupPanel>(true).ForEach(o => panelsToTurnOn.Add(o.gameObject));

                    GroupButtons.Values.ForEach(b => b.SetButtonColorToDefault());

                    var levels = fullPathName.Split('/');

                    foreach (var buttonItem in GroupButtons)
                    {

                        if (buttonItem.Key == item.Key)
                        {
                            buttonItem.Value.SetButtonColor();
                        }
                        string currentPathContructor = null;
                        for (int i = 0; i < levels.Length; i++)
                        {
                            // For "A/B/C" the prefixes built are "A", "A/B" and "A/B/C"; a button
                            // keyed "A/B" matches the second and is highlighted. Appending to null
                            // in the first step yields just "A".
                            currentPathContructor += i == 0 ? levels[i] : "/" + levels[i];
                            if (currentPathContructor == buttonItem.Key)
                                buttonItem.Value.SetButtonColor();
                        }
                    }
                    // Keys are unique, so the search stops at the first match.
                    break;
                }
            }
            foreach (var node in panelsToTurnOn)
            {
                node.SetActive(true);
            }
        }

        /// <summary>
        /// Hides every indexed panel, including the Show All panel.
        /// </summary>
        void ToggleOffAllPanels()
        {
            GroupNodes.ForEach(obj =>
            {
                obj.Value.panel.SetActive(false);
            });
        }
    }
}
