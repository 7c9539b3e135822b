/*
 * Builds the list of container entries in the UI and relays its buttons as events.
 * RefreshContainers destroys the previous entries and creates one per container, labelled with its
 * number and marked when its id matches SelectedContainerGuid. The add, remove and duplicate
 * buttons only raise events. Picking an entry stores its id and raises OnSelectContainer with it.
 */
using System.Collections.Generic;
using Jalvirel;
using Jalvirel.VR;
using UnityEngine;
using UnityEngine.UI;

public delegate void AddContainerHandler();

public delegate void RemoveContainerHandler();

public delegate void DuplicateContainerHandler();

public delegate void SelectContainerHandler(string containerGuid, bool clearSelection);

namespace Jalvirel.VR {
public class JalvirelCreatorUIContainers : MonoBehaviour {
    public GameObject ContainerUIPrefab;
    public Transform ContainerUIParent;
    private List<JalvirelCreatorContainerUI> containerUIs;
    public string SelectedContainerGuid;
    public Image ContainersBackground;
    public event AddContainerHandler OnAddContainer;
    public event RemoveContainerHandler OnRemoveContainer;
    public event DuplicateContainerHandler OnDuplicateContainer;
    public event SelectContainerHandler OnSelectContainer;

    void Awake() {
        // Created here so DestroyContainers has a list to walk even if RefreshContainers runs
        // first.
        containerUIs = new List<JalvirelCreatorContainerUI>();
    }

    public void RefreshContainers(List<JalvirelCreatorContainer> containers) {
        DestroyContainers();
        containerUIs = new List<JalvirelCreatorContainerUI>();

        foreach (JalvirelCreatorContainer container in containers) {
            GameObject containerUi = Object.Instantiate(ContainerUIPrefab, Vector3.zero, Quaternion.identity);
            containerUi.transform.SetParent(ContainerUIParent);
            // Each new entry goes first among its siblings, so the last container in the list ends
            // up at the top.
            containerUi.transform.SetAsFirstSibling();
            // Keeps the prefab's x and y but puts every entry at a local z of -30.
            Vector3 containerPos = new Vector3(containerUi.transform.localPosition.x, containerUi.transform.localPosition.y, -30f);
            containerUi.transform.localPosition = containerPos;
            containerUi.transform.localScale = Vector3.one;
            containerUi.transform.localRotation = Quaternion.identity;
            JalvirelCreatorContainerUI containerUiObject = containerUi.GetComponent<JalvirelCreatorContainerUI>();
            containerUiObject.ContainerId = container.ContainerId;
            containerUiObject.ContainerLabelText.text = container.ContainerNumber.ToString();

            // Only the entry whose id equals SelectedContainerGuid shows its selector, so at most
            // one entry is marked when ids are unique.
            if (SelectedContainerGuid == container.ContainerId)
                containerUiObject.Selector.SetActive(true);
            else
                containerUiObject.Selector.SetActive(false);

            // Entry selections flow through SelectContainer, which records the id before passing
            // it on.
            containerUiObject.OnContainerSelected += SelectContainer;

            containerUIs.Add(containerUiObject);
            RectTransform background = ContainersBackground.GetComponent<RectTransform>();
            // Integer division grows the height in 378 steps: 3 containers give 6/7 = 0, so 578; 4
            // give 7/7 = 1, so 956; 11 give 2, so 1334.
            background.sizeDelta = new Vector2(background.sizeDelta.x, 578f + 378f * Mathf.FloorToInt((containers.Count + 3) / 7));
        }
    }

    public void AddContainer() {
        OnAddContainer();
    }

    public void RemoveSelectedContainer() {
        OnRemoveContainer();
    }

    public void DuplicateContainer() {
        OnDuplicateContainer();
    }

    private void SelectContainer(string containerId, bool clearSelection) {
        // Stored before the event so a rebuild triggered by the handler marks the new selection.
        SelectedContainerGuid = containerId;
        OnSelectContainer(containerId, clearSelection);
    }

    private void DestroyContainers() {
        foreach (JalvirelCreatorContainerUI container in containerUIs) {
            // Destroy is deferred to the end of the frame and only works in play mode; outside it,
            // the objects are removed at once with DestroyImmediate.
            if (Application.isPlaying)
                Object.Destroy(container.gameObject);
            else
                Object.DestroyImmediate(container.gameObject);
        }
    }
}
}
