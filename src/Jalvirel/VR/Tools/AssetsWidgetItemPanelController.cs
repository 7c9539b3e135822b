/*
 * Builds one hidden button per grouped inventory item and shows the buttons for a chosen group.
 * Init subscribes to the widget's asset-loaded event; each load clears the container and recreates
 * the buttons, each set up with its prefab, button size and ItemParent. The group navigation
 * buttons call ToggleOnItemsForGroup to switch which buttons are visible.
 * SetItemButtonsIntantiatorParent retargets the existing buttons and forwards their spawn events
 * through OnItemInstantiated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using static Jalvirel.Utils;
using Jalvirel.Serialization;

namespace Jalvirel.VR.Tools
{
    [System.Serializable]
    public class AssetsWidgetItemPanelController : MonoBehaviour
    {
        public Transform ItemParent;

        public event ItemInstantiatedEventHandler OnItemInstantiated = delegate { };
        private JalvirelAssetsWidget assetsWidget;
        [SerializeField]
        SerializableDictionary<IEnumerable<Jalvirel.Assets.Group>, GameObject> ItemButton_Dictionary = new SerializableDictionary<IEnumerable<Jalvirel.Assets.Group>, GameObject>();
        public GameObject button_Prefab;
        public AssetsWidgetItemPanel rootPanel;

        public void Init(JalvirelAssetsWidget assetsWidget)
        {
            this.assetsWidget = assetsWidget;


            assetsWidget.OnAssetLoaded += RefreshItems;
        }


        void RefreshItems()
        {
            CreateItemButtons(assetsWidget.ItemButtonSize, assetsWidget.GetInventory());
        }
        /// <summary>
        /// Null items are skipped.
        /// </summary>
        private void CreateItemButtons(float buttonSize, IEnumerable<GameObject> allItems)
        {
            ClearItemPanel();



            foreach (var item in allItems)
            {
                if (item == null)
                    continue;
                var itemGroups = item.GetComponent<Jalvirel.Assets.JalvirelGroup>();
                if (itemGroups.GetGroups().IsNullOrEmpty())
                    continue;
                // Items with no JalvirelGroup, or with an empty group list, get no button.
                var itemButton = Instantiate(button_Prefab, rootPanel.rootPanel.transform, false);


                itemButton.transform.localPosition = new Vector3(0, 0f, 0);
                itemButton.transform.localRotation = Quaternion.Euler(0, 180, 0);

                var itemInstantiator = itemButton.GetComponent<AssetsWidgetItemInstantiator>();
                itemInstantiator.Setup(item, buttonSize, item.name);
                itemInstantiator.ItemParent = ItemParent;

                ItemButton_Dictionary[itemGroups.GetGroups()] = itemButton;
                // Buttons start hidden until a group is chosen.
                itemButton.gameObject.SetActive(false);
            }


        }

        /// <summary>
        /// Destroys all buttons at once and drops their dictionary entries.
        /// </summary>
        void ClearItemPanel()
        {
            foreach (var item in rootPanel.rootPanel.transform.GetAllImmediateChildren())
            {
                DestroyImmediate(item.gameObject);
            }
            ItemButton_Dictionary.Clear();
        }

        public void SetItemButtonsIntantiatorParent(Transform itemParent)
        {
            // Kept for the buttons made by later loads.
            ItemParent = itemParent;
            if (rootPanel)
            {
                // includeInactive is true so hidden buttons are reached as well.
                var allInstantiators = rootPanel.rootPanel.GetComponentsInChildren<AssetsWidgetItemInstantiator>(true);
                foreach (var instantiator in allInstantiators)
                {
                    instantiator.OnItemInstantiated += ItemInstantiated;
                    instantiator.ItemParent = itemParent;
                }
            }
        }

        void ItemInstantiated(GameObject go)
        {
            OnItemInstantiated(go);
        }

        /// <summary>
        /// Hides every button and collects those in a group whose full path equals the argument;
        /// only an exact match counts, so a parent group doesn't show its children's items. "Show
        /// All" collects every button. The matches are then activated up to a limit.
        /// </summary>
        public void ToggleOnItemsForGroup(string fullPath)
        {
            List<GameObject> itemButtonsToToggle = new List<GameObject>();

            foreach (var itemDictionaryItem in ItemButton_Dictionary)
            {

                if (fullPath == "Show All")
                {
                    itemButtonsToToggle.Add(itemDictionaryItem.Value);

                }
                else
                {
                    foreach (var itemGroup in itemDictionaryItem.Key)
                    {
                        if (itemGroup.FullPathName == fullPath)
                        {
                            itemButtonsToToggle.Add(itemDictionaryItem.Value);
                        }
                    }

                }
                itemDictionaryItem.Value.SetActive(false);
            }
            int count = 0;
            List<GameObject> itemButtonsToAcutallyToggle = new List<GameObject>();
            foreach (var item in itemButtonsToToggle)
            {
                // A button whose groups repeat the path was collected twice; it is activated and
                // counted once.
                if (itemButtonsToAcutallyToggle.Contains(item))
                    continue;
                // At most 18 buttons show: with 20 matches only the first 18 in dictionary order
                // appear.
                if (count >= 18)
                    break;
                item.SetActive(true);
                itemButtonsToAcutallyToggle.Add(item);
                count++;
            }
        }
    }
}
