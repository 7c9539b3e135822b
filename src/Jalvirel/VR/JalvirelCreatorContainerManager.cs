using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// clearSelection tells listeners whether the selected object should also be cleared when the
/// container changes.
/// </summary>
public delegate void SelectedContainerChangedHandler(bool clearSelection);

public delegate void ContainerDuplicatedHandler();

namespace Jalvirel.VR 
{
    /// <summary>
    /// Container Manager for Jalvirel Creator Containers
    /// </summary>
    public class JalvirelCreatorContainerManager : MonoBehaviour
    {
	    /// <summary>
	    /// The container target.  Getter only.  Call SetupContainers to create the container GameObject.
	    /// </summary>
	    /// <value>traget for containers.</value>
	    [SerializeField] 
	    protected Transform containerTarget;
        /// <summary>
        /// Reading this property creates the target on first use, so it is never null unless
        /// creation failed.
        /// </summary>
        public Transform ContainerTarget
        {
	        get
	        {
		        if(containerTarget==null)
		        {
			        SetupContainerTarget();
		        }
		        return containerTarget;
	        }
	        set => containerTarget = value;
        }
	    
	    /// <summary>
	    /// Sets up the container target.
	    /// </summary>
	    public void SetupContainerTarget()
	    {
		    // Returns early so repeated calls never create a second target object.
		    if(containerTarget!=null) return;
		    try
		    {
			    var targetGo = new GameObject("Container Target");
			    // Parented to this manager so it moves and is destroyed with it.
			    targetGo.transform.SetParent(transform);
			    containerTarget = targetGo.transform;
		    }
		    catch (Exception e)
		    {
			    JalvirelDebug.LogException(e, "Couldn't create the Container Target", gameObject);
		    }		    
	    }
	    
        public GameObject ContainerParentPrefab;
        public Transform ContainerParent;
        public GameObject ContainerPrefab;
        public event SelectedContainerChangedHandler OnSelectedContainerChanged = (a) => { };
        public event ContainerDuplicatedHandler OnContainerDuplicated = () => { };
        public List<JalvirelCreatorContainer> Containers;
        public JalvirelCreatorContainer CurrentContainer;
        public string CurrentContainerGuid;
        public JalvirelCreatorUIContainers ContainersUI;

        /// <summary>
        /// The Create Action
        /// </summary>
        private JalvirelAction.CreateOrDestroy createAction = new JalvirelAction.CreateOrDestroy();

        /// <summary>
        /// The Destroy Action
        /// </summary>
        private JalvirelAction.CreateOrDestroy destroyAction = new JalvirelAction.CreateOrDestroy();
        private JalvirelAction.MoveRotateScale scaleAction = new JalvirelAction.MoveRotateScale();

        /// <summary>
        /// Find the Main Container Parent if already existent
        /// </summary>
        void Awake()
        {
            // Looks up the parent by its instantiated prefab name; if none exists yet,
            // ContainerParent keeps its serialized value.
            var containers = GameObject.Find("Jalvirel Creator Containers(Clone)");
            if (containers != null)
            {
                ContainerParent = containers.transform;
            }
        }

        /// <summary>
        /// Set the types of the JalvirelActions
        /// </summary>
        void Start()
        {
            createAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Create;
            destroyAction.Type = JalvirelAction.CreateOrDestroy.CreateOrDestroyType.Destroy;
        }

        /// <summary>
        /// Setup the events from the Container UI, called from deps injection
        /// </summary>
        public void SetupUIEvents()
        {
            // Must run once after ContainersUI is assigned; calling it again subscribes each
            // handler twice.
            ContainersUI.OnAddContainer += AddContainer;
            ContainersUI.OnRemoveContainer += RemoveContainer;
            ContainersUI.OnDuplicateContainer += DuplicateContainer;
            ContainersUI.OnSelectContainer += SetSelectedContainer;
        }

        /// <summary>
        /// Adds a container with specified params
        /// </summary>
        public void AddContainer()
        {
            AddContainer(ContainerPrefab, Vector3.zero);
        }

        /// <summary>
        /// Add a container.  This is an overloaded variant that can be used to clone other containers.
        /// </summary>
        /// <param name="containerToClone">prefab or existing container game object to clone in the new container </param>
        /// <param name="spawnPosition">where to create the new container</param>
        public void AddContainer(GameObject containerToClone, Vector3 spawnPosition)
        {
            var toSerialize = new List<GameObject>();
            var newContainerNum = GetNewContainerNumber();

            // The create action spawns at ContainerTarget, so it is moved to the spawn point
            // first.
            ContainerTarget.position = spawnPosition;

            // The new container is always built from ContainerPrefab; containerToClone only
            // supplies scale and children.
            createAction.PrefabCollection = new GameObjectCollection {SingleObject = ContainerPrefab};
            createAction.targetTransform = ContainerTarget;
            createAction.parentTransform = ContainerParent;
            // Containers use priority 2, above the 1 used for objects just created.
            createAction.priority = 2; /*container priority is z alwasy higher than 1 which is reserved for just created objects*/
            // Only the first created object is used; the action is expected to return at least
            // one.
            var newContainer = createAction.PerformCreateAction()[0];
            newContainer.transform.localScale = containerToClone.transform.localScale; 
            var creator = newContainer.GetComponent<JalvirelCreatorContainer>();
            creator.ContainerNumber = newContainerNum;
            // The id is taken after creation because it is derived from the new game object.
            creator.ContainerId = SerializationUtils.GetUniqueId(creator.gameObject);
            SerializationUtils.RecordContainerChange(newContainer, newContainerNum);
            newContainer.name = "Container " + creator.ContainerNumber.ToString("0000");

            Containers.Add(creator);
            // Selecting the new container clears the object selection.
            SetSelectedContainer(creator.ContainerId, true);

            //clone all childen of the container we're cloning
            if (containerToClone.transform.childCount > 0)
            {
                // Each child is recreated under the new container with its own transform as the
                // spawn target.
                foreach (Transform child in containerToClone.transform)
                {
                    createAction.PrefabCollection = new GameObjectCollection {SingleObject = child.gameObject};
                    ContainerTarget.position = spawnPosition;
                    createAction.targetTransform = child;
                    createAction.parentTransform = newContainer.transform;
                    // Children of containers use priorities of 100 and up.
                    createAction.priority = 100;/*container children will have a z value over 100*/
                    var newCreation = createAction.PerformCreateAction()[0];
                    
                    var swapAlt = new JalvirelAction.SwapAlternates();
                    swapAlt.SwapAlternatesTargets.SingleObject = newCreation;
                    swapAlt.IsSerialized = true;
                    swapAlt.swapTarget = JalvirelAction.SwapAlternates.SwapTarget.Material;
                    var rend = newCreation.GetComponent<Renderer>();
                    if (rend != null)
                    {
                        // A copy of the first material is applied, so the clone does not share
                        // material edits with the source.
                        var mat = new Material(rend.materials[0]);
                        swapAlt.alternateMaterials = new List<Material> {mat};
                        swapAlt.PerformAction();
                    }
                }
                // Raised only when at least one child was cloned; an empty container duplicate
                // does not raise it.
                OnContainerDuplicated();
            }
        }

        /// <summary>
        /// Gets the next available container position number
        /// </summary>
        /// <returns>the next available</returns>
        int GetNewContainerNumber()
        {
            // Returns one more than the highest number in use, not the lowest gap. For numbers 1,
            // 2 and 5 the result is 6; with no containers it is 1.
            var newNum = 1;
            foreach (var container in Containers)
            {
                if (container.ContainerNumber >= newNum)
                {
                    newNum = container.ContainerNumber + 1;
                }
            }
            return newNum;
        }

        /// <summary>
        /// Remove a container.  If only one container, it will not be removed, it must always be >= 1
        /// </summary>
        public void RemoveContainer()
        {
            // At least one container must remain.
            if (Containers.Count > 1)
            {
                if (CurrentContainer != null)
                {
                    StartCoroutine(DestroyContainerWithDelayedRefresh(CurrentContainer));
                }
                else
                {
                    JalvirelDebug.Log("No container selected.");
                }
            }
            else
            {
                JalvirelDebug.Log("Cannot delete the last container.");
            }
        }

        /// <summary>
        /// Destroy the container and refresh
        /// </summary>
        /// <param name="container">the container to destroy</param>
        IEnumerator DestroyContainerWithDelayedRefresh(JalvirelCreatorContainer container)
        {
            // Removed from the list first so selection and numbering no longer see it while
            // destruction runs.
            Containers.Remove(container);
            var children = container.transform.GetAllImmediateChildren();
            List<GameObject> childrenToDelete = new List<GameObject>();
            foreach (var child in children)
            {
                childrenToDelete.Add(child.gameObject); 
            }
            destroyAction.ToDestroyCollection = new GameObjectCollection{Objects=childrenToDelete, targetType = ObjectCollection.TargetType.List};
            // Children are destroyed before their container, with a short wait between the two
            // steps.
            destroyAction.PerformAction();
            yield return new WaitForSeconds(0.001f);
            destroyAction.ToDestroyCollection = new GameObjectCollection{SingleObject=container.gameObject, targetType = ObjectCollection.TargetType.List};
            destroyAction.PerformAction();
            yield return new WaitForEndOfFrame();
            // RefreshContainers rebuilds the list a frame later, so the reselection below uses the
            // list as it stands now.
            RefreshContainers();
            // Safe to index because removal was only allowed with more than one container.
            SetSelectedContainer(Containers[0].ContainerId, true);
            yield return null;
        }

        /// <summary>
        /// Duplicate the selected container
        /// </summary>
        public void DuplicateContainer()
        {
            if (CurrentContainer != null)
            {
                // The duplicate spawns at the current container's position.
                AddContainer(CurrentContainer.gameObject, CurrentContainer.transform.position);
            }
            else
            {
                JalvirelDebug.Log("No container selected.");
            }
        }

        /// <summary>
        /// Set the current container from the container guid
        /// </summary>
        /// <param name="containerGuid">the guid</param>
        /// <param name="clearSelection">whether to clear the selected object</param>
        public void SetSelectedContainer(string containerGuid, bool clearSelection)
        {
            CurrentContainerGuid = containerGuid;
            ContainersUI.SelectedContainerGuid = containerGuid;
            // Find returns null when no id matches, leaving no current container.
            CurrentContainer = Containers.Find(x => x.ContainerId.Equals(containerGuid));
            RefreshContainers();
            OnSelectedContainerChanged(clearSelection);
            return;
        }

        /// <summary>
        /// Set the selected container from a parent
        /// </summary>
        public void SetSelectedContainerFromParent(Transform child)
        {
            // Walks up from the child's parent; the child itself is never checked.
            var parentWithContainer = GetParentWithContainer(child);
            if (parentWithContainer != null)
            {
	            //check for parent with Jalvirel Container Component and tell managers to select it
	            var container = parentWithContainer.GetComponent<JalvirelCreatorContainer>();
	            if (container != null)
	            {
		            var containerGuid = container.ContainerId;
		            SetSelectedContainer(containerGuid, false);
	            }
            }
        }
        
        /// <summary>
        /// parent of child that has a container component, recursive
        /// </summary>
        public Transform GetParentWithContainer(Transform child)
        {
            var parent = child.parent;
            if (parent != null)
            {
                if(parent.GetComponent<JalvirelCreatorContainer>() != null)
                {
                    return parent;
                }
                // Recurses until a container ancestor or the scene root is found.
                return GetParentWithContainer(parent);
            }
            return null;
        }

        /// <summary>
        /// Refresh the container UI
        /// </summary>
        public void RefreshContainers()
        {
            // The task runs the coroutine on its own.
            new Task(FrameDelayThenRefreshContainer());
        }

        /// <summary>
        /// Get a list of new containers and setup the UI list
        /// </summary>
        IEnumerator FrameDelayThenRefreshContainer()
        {
	        // Waits one frame so containers created or destroyed this frame are reflected in the
	        // hierarchy.
	        yield return null;
            var go = GameObject.Find("Jalvirel Creator Containers(Clone)");
            if (go)
            {
                ContainerParent = go.transform;

                var components = ContainerParent.GetComponentsInChildren<JalvirelCreatorContainer>();
                // The list is rebuilt from the hierarchy, replacing whatever was tracked before.
                Containers = new List<JalvirelCreatorContainer>();
                foreach(var cont in components)
                {
                    Containers.Add(cont);
                }

                // Ensures a selection exists whenever at least one container does.
                if (CurrentContainer == null && Containers.Count > 0)
                {
                    SetSelectedContainer(Containers[0].ContainerId, true);
                }

                ContainersUI.RefreshContainers(Containers);
            }
            else
            {
                Debug.Log("Can't find container parent");
            }
        }
    }
}
