/*
 * Runs the multiplayer menu: avatar body, finish and color pickers, a list of visitors with mute
 * and kick buttons, a microphone toggle and admin passcode entry. Start asks the network layer for
 * the body models, finish materials, colors and mic status, and the callbacks build preview
 * objects and choice blocks from the replies. Equip chooses which tabs show from the online state.
 * Pickers change only the local avatar's indices, and Update compares those against cached last
 * values to restyle previews, while easing the selected body and finish into their showcase
 * positions each frame. On the visitors tab, Update keeps one cloned row per online user id,
 * adding new ones and destroying ones that have left.
 */
using UnityEngine;
using UnityEngine.VR;
using System.Collections;
using System.Collections.Generic;
using MS_Interfaces;
using UnityEngine.UI;

namespace Jalvirel.VR.Tools
{
    public class JalvirelMultiplayerWidget : MonoBehaviour, IImerseCreatorToolUI
    {
        public GameObject leftControllerUI;
        public RectTransform[] mainUIPanels;
        public GameObject avatarTab;
        public GameObject visitorsTab;
        public GameObject settingsTab;
        public GameObject enterTab;
        public GameObject exitTab;
        public PasscodeEntry passcodeEntry;
        public Image micStatusTexture;
        public Color micOnColor = Color.green;
        public Color micOffColor = Color.red;
        /// <summary>
        /// Starts as on; SetMicIndicator overwrites it with network replies and ToggleMicrophone
        /// flips it.
        /// </summary>
        bool micStatus = true;

        public Transform selectedAvatarPosition;
        public GameObject[] avatarBodies;
        public Transform[] bodyPositionMarkers;

        public Transform selectedFinishPosition;
        public GameObject[] avatarMaterialDemos;
        public Transform[] materialPositionMarkers;

        public Transform selectedColorPosition;
        public Transform[] colorChoiceBlocks;

        public RectTransform[] GetPanels()
        {
            return mainUIPanels;
        }


        bool ic_online = false;


            public bool IC_Online
            {
                get
                {
                    return ic_online;
                }
                set
                {
                    ic_online = value;
                }
            }

        /// <summary>
        /// Default palette, replaced wholesale when the network answers the colors request in
        /// SetColorChoices.
        /// </summary>
        Color[] colorChoices = new Color[] { Color.red, Color.blue, Color.green, Color.yellow, Color.black + new Color(0.2f, 0.2f, 0.2f, 1.0f), Color.white, Color.cyan, Color.magenta, Color.red * 0.5f, (Color.grey * new Vector4(1.0f, 1.0f, 1.0f, 0.5f)) };

        /// <summary>
        /// Cached copies of the local avatar's indices; -1 matches no real index, so Update
        /// restyles on the next frame after being set back to -1.
        /// </summary>
        int lastColorIndex = -1;
        int lastBodyIndex = -1;
        int lastFinishIndex = -1;

        /// <summary>
        /// Maps each user id to its row in the visitor list, so rows are created once and destroyed
        /// when the user disappears.
        /// </summary>
        private Dictionary<int, GameObject> avatarIdToVisitorEntry = new Dictionary<int, GameObject>();
        /// <summary>
        /// Rebuilt each frame with the ids currently online, then used to find rows to remove.
        /// </summary>
        private List<int> lastIDList = new List<int>();

        private Material[] finishOptions;

        /// <summary>
        /// The four requests answer through callbacks, so the pickers stay empty until replies come
        /// in.
        /// </summary>
        void Start()
        {
            MSNetwork.RequestAvatarBodies(SetAvatarBodyOptions);
            MSNetwork.RequestAvatarFinishOptions(SetAvatarFinishOptions);
            MSNetwork.RequestAvatarColorChoices(SetColorChoices);
            MSNetwork.RequestMicStatus(SetMicIndicator);

            // With a creator tool manager present, the widget starts hidden; otherwise, with a VR
            // device and at least one hand controller available, the left-hand UI is attached to
            // the left controller.
            if (FindObjectOfType<JalvirelCreatorToolManager>())
            {
                UnEquip();
            } else
            {
                if (VRDevice.isPresent)
                {
                    if (JalvirelInputModule<JalvirelVRControllerInputModule>.Instance != null)
                    {
                        if (JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.LeftHandController!=null || JalvirelInputModule<JalvirelVRControllerInputModule>.Instance.RightHandController!=null)
                        {
                            JalvirelVRUtils.AttachToVRController(leftControllerUI.transform, VRControllerHand.Left, Vector3.zero, Quaternion.identity, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the left-hand UI and the main panel, placing the panel 1600 units to the right and
        /// scaling it by 3.
        /// </summary>
        public void Equip()
        {
            leftControllerUI.SetActive(true);
            mainUIPanels[0].gameObject.SetActive(true);
            mainUIPanels[0].gameObject.transform.localPosition = Vector3.right * 1600;
            Utils.Scale(mainUIPanels[0], 3);

            // Online, the avatar and exit tabs are shown and the mic indicator is refreshed;
            // offline, only the enter tab is shown.
            if (MSNetwork.IsOnline)
            {
                avatarTab.SetActive(true);
                visitorsTab.SetActive(false);
                settingsTab.SetActive(false);
                enterTab.SetActive(false);
                exitTab.SetActive(true);
                MSNetwork.RequestMicStatus(SetMicIndicator);
            }
            else
            {
                avatarTab.SetActive(false);
                visitorsTab.SetActive(false);
                settingsTab.SetActive(false);
                enterTab.SetActive(true);
                exitTab.SetActive(false);
            }
        }

        public void UnEquip()
        {
            leftControllerUI.SetActive(false);
            mainUIPanels[0].gameObject.SetActive(false);
        }

        /// <summary>
        /// Replaces the body previews with one clone per model, each parented to the marker of the
        /// same index, so bodyPositionMarkers needs at least as many entries as modelBodies. An
        /// empty or null reply leaves the old previews in place.
        /// </summary>
        void SetAvatarBodyOptions(GameObject[] modelBodies, int currentIndex)
        {
            if (modelBodies == null || modelBodies.Length == 0)
            {
                JalvirelDebug.LogVerbose("Jalvirel Collaborative returned no avatar body options");
                return;
            }
            else
            {
                // Old previews are destroyed before the array is replaced, so repeated replies do
                // not pile up clones.
                foreach (GameObject avatarGO in avatarBodies)
                {
                    Destroy(avatarGO);
                }
                avatarBodies = null;

                avatarBodies = new GameObject[modelBodies.Length];
                for (int count = 0; count < modelBodies.Length; count++)
                {
                    // Each clone sits half a unit below its marker's origin.
                    avatarBodies[count] = Instantiate(modelBodies[count], bodyPositionMarkers[count]);
                    avatarBodies[count].transform.localPosition = Vector3.zero + -Vector3.up * 0.5f;
                }

                if (MSNetwork.LocalAvatar != null)
                {
                    MSNetwork.LocalAvatar.ModelIndex = currentIndex;
                }

                // Reapplies the model-zero finish rule, since the current model index has just
                // been set.
                lastBodyIndex = -1;
                ResetMaterialsForModelIndexZero();
            }
        }

        /// <summary>
        /// Puts each finish material on the demo object of the same index and keeps the list for
        /// Update to apply to bodies; avatarMaterialDemos needs at least as many entries as
        /// materials.
        /// </summary>
        void SetAvatarFinishOptions(Material[] materials, int currentIndex)
        {
            if (Utils.IsNullOrEmpty(materials))
            {
                return;
            }
            Debug.Log("Got materials " + materials.Length);

            finishOptions = new Material[materials.Length];
            for (int count = 0; count < materials.Length; count++)
            {
                avatarMaterialDemos[count].GetComponent<Renderer>().material = materials[count];
                finishOptions[count] = materials[count];
            }

            if (MSNetwork.LocalAvatar != null)
            {
                MSNetwork.LocalAvatar.FinishIndex = currentIndex;
            }
        }

        /// <summary>
        /// Color blocks beyond the number of colors keep their old color, and colors beyond the
        /// number of blocks get no block; lastColorIndex is cleared so Update recolors the bodies.
        /// </summary>
        void SetColorChoices(Color[] colors, int currentIndex)
        {
            colorChoices = colors;
            lastColorIndex = -1;

            for (int count = 0; count < colors.Length; count++)
            {
                if (count < colorChoiceBlocks.Length)
                {
                    colorChoiceBlocks[count].GetComponent<Renderer>().material.color = colors[count];
                }
            }
        }

        /// <summary>
        /// Model 0 allows only finish 0, so demos 1 and 2 are hidden and the finish index is forced
        /// to 0; any other model shows them again.
        /// </summary>
        private void ResetMaterialsForModelIndexZero()
        {
            if (MSNetwork.LocalAvatar != null)
            {
                if (MSNetwork.LocalAvatar.ModelIndex == 0)
                {
                    avatarMaterialDemos[2].gameObject.SetActive(false);
                    avatarMaterialDemos[1].gameObject.SetActive(false);

                    MSNetwork.LocalAvatar.FinishIndex = 0;
                }
                else
                {
                    avatarMaterialDemos[2].gameObject.SetActive(true);
                    avatarMaterialDemos[1].gameObject.SetActive(true);
                }
            }
        }

        /// <summary>
        /// The index is changed without any range check here; ResetMaterialsForModelIndexZero then
        /// reapplies the model-zero finish rule.
        /// </summary>
        public void IncrementModelBody()
        {
            if (MSNetwork.LocalAvatar != null)
            {
                MSNetwork.LocalAvatar.ModelIndex++;
            }

            ResetMaterialsForModelIndexZero();
        }

        public void DecrementModelBody()
        {
            if (MSNetwork.LocalAvatar != null)
            {
                MSNetwork.LocalAvatar.ModelIndex--;
            }

            ResetMaterialsForModelIndexZero();
        }

        public void IncrementColor()
        {
            if (MSNetwork.LocalAvatar != null)
            {
                MSNetwork.LocalAvatar.ColorIndex++;
            }
        }

        public void DecrementColor()
        {
            if (MSNetwork.LocalAvatar != null)
            {
                MSNetwork.LocalAvatar.ColorIndex--;
            }
        }

        /// <summary>
        /// Finish changes are ignored while model 0 is selected, matching the rule in
        /// ResetMaterialsForModelIndexZero.
        /// </summary>
        public void DecrementFinish()
        {
            if (MSNetwork.LocalAvatar != null && MSNetwork.LocalAvatar.ModelIndex > 0)
            {
                MSNetwork.LocalAvatar.FinishIndex--;
            }
        }

        public void IncrementFinish()
        {
            if (MSNetwork.LocalAvatar != null && MSNetwork.LocalAvatar.ModelIndex > 0)
            {
                MSNetwork.LocalAvatar.FinishIndex++;
            }
        }

        /// <summary>
        /// The indicator shows the value passed in as on, which is also stored in micStatus.
        /// </summary>
        void SetMicIndicator(bool on)
        {
            micStatus = on;
            if (micStatus)
            {
                micStatusTexture.color = micOnColor;
            } else
            {
                micStatusTexture.color = micOffColor;
            }
        }

        /// <summary>
        /// The indicator switches at once from the local flip, and the network callback may later
        /// set it to the status actually reached.
        /// </summary>
        public void ToggleMicrophone()
        {
            micStatus = !micStatus;
            MSNetwork.SetMicStatus(micStatus ? MSNetwork.DesiredMicStatus.Unmuted : MSNetwork.DesiredMicStatus.Muted, SetMicIndicator);
            SetMicIndicator(micStatus);
        }
        
        /// <summary>
        /// Sets the emission color only on body materials; Unity names per-renderer material copies
        /// with an " (Instance)" suffix, which is why that suffix is part of the name matched here.
        /// </summary>
        private void ApplyAvatarColor(GameObject avatarGO, Color color)
        {
            Renderer[] renderers = avatarGO.GetComponentsInChildren<Renderer>();
            foreach (Renderer subRenderer in renderers)
            {
                foreach (Material mat in subRenderer.materials)
                {
                    if (mat != null && mat.name == "MA_Body (Instance)")
                    {
                        mat.SetColor("_EmissionColor", color);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces every non-null material except the body material with the finish.
        /// </summary>
        private void ApplyAvatarFinish(GameObject avatarGO, Material finish)
        {
            Renderer[] renderers = avatarGO.GetComponentsInChildren<Renderer>();
            foreach (Renderer subRenderer in renderers)
            {
                // Renderer.materials returns a copied array, so the edits are made on the copy and
                // written back after the loop.
                Material[] materials = subRenderer.materials;
                for (int matCount = 0; matCount < subRenderer.materials.Length; matCount++)
                {
                    if (materials[matCount] != null && materials[matCount].name != "MA_Body (Instance)")
                    {
                        materials[matCount] = finish;
                    }
                }
                subRenderer.materials = materials;
            }
        }

        /// <summary>
        /// Does work only for whichever of the avatar or visitors tabs is active, checked in that
        /// order.
        /// </summary>
        void Update()
        {
            if (avatarTab.activeSelf)
            {

                // don't need to do this calculation every frame
                if (MSNetwork.LocalAvatar != null && lastColorIndex != MSNetwork.LocalAvatar.ColorIndex)
                {
                    lastColorIndex = MSNetwork.LocalAvatar.ColorIndex;

                    // The chosen color block is scaled to 30 and the others to 20.
                    for (int count = 0; count < colorChoiceBlocks.Length; count++)
                    {
                        if (MSNetwork.LocalAvatar.ColorIndex == count)
                        {
                            Utils.Scale(colorChoiceBlocks[count].transform, 30.0f);
                        }
                        else
                        {
                            Utils.Scale(colorChoiceBlocks[count].transform, 20.0f);
                        }
                    }

                    // go through all the avatar texture instantiations and update the color
                    // this isn't safe
                    for (int count = 0; count < avatarBodies.Length; count++)
                    {
                        ApplyAvatarColor(avatarBodies[count], colorChoices[MSNetwork.LocalAvatar.ColorIndex]);
                    }
                }

                // With no local avatar, body 0 is treated as selected. Lerping by Time.deltaTime *
                // 2 moves a body about 3% of the remaining distance per frame at 60 fps, so it
                // eases into place over several frames.
                for (int count = 0; count < avatarBodies.Length; count++)
                {
                    if (count == (MSNetwork.LocalAvatar != null ? MSNetwork.LocalAvatar.ModelIndex : 0))
                    {
                        avatarBodies[count].transform.position = Vector3.Lerp(avatarBodies[count].transform.position, selectedAvatarPosition.position, Time.deltaTime * 2.0f);
                        avatarBodies[count].transform.localScale = Vector3.Lerp(avatarBodies[count].transform.localScale, Vector3.one * 3.0f, Time.deltaTime * 2.0f);
                    }
                    else
                    {
                        avatarBodies[count].transform.position = Vector3.Lerp(avatarBodies[count].transform.position, bodyPositionMarkers[count].transform.position, Time.deltaTime * 2.0f);
                        // Unselected bodies get a scale lerped from 1 toward 3, not from their
                        // current scale; at 60 fps this gives about 1 + 2 × 0.033 ≈ 1.07 every
                        // frame.
                        avatarBodies[count].transform.localScale = Vector3.Lerp(Vector3.one, (Vector3.one * 3.0f), Time.deltaTime * 2.0f);
                    }
                }

                for (int count = 0; count < avatarMaterialDemos.Length; count++)
                {
                    if (count == (MSNetwork.LocalAvatar != null ? MSNetwork.LocalAvatar.FinishIndex : 0))
                    {
                        avatarMaterialDemos[count].transform.position = Vector3.Lerp(avatarMaterialDemos[count].transform.position, selectedFinishPosition.position, Time.deltaTime * 2.0f);
                        avatarMaterialDemos[count].transform.localScale = Vector3.Lerp(avatarMaterialDemos[count].transform.localScale, Vector3.one * 2.0f, Time.deltaTime * 2.0f);
                    }
                    else
                    {
                        avatarMaterialDemos[count].transform.position = Vector3.Lerp(avatarMaterialDemos[count].transform.position, materialPositionMarkers[count].transform.position, Time.deltaTime * 2.0f);
                        avatarMaterialDemos[count].transform.localScale = Vector3.Lerp( Vector3.one, (Vector3.one * 2.0f), Time.deltaTime * 2.0f);
                    }
                }

                // set body preview finish values if changed
                if (finishOptions != null && MSNetwork.LocalAvatar != null && lastFinishIndex != MSNetwork.LocalAvatar.FinishIndex)
                {
                    lastFinishIndex = MSNetwork.LocalAvatar.FinishIndex;
                    // The loop starts at 1, so body 0 keeps its own materials, in line with model
                    // 0 allowing only the first finish.
                    for (int count = 1; count < avatarBodies.Length; count++)
                    {
                        ApplyAvatarFinish(avatarBodies[count], finishOptions[MSNetwork.LocalAvatar.FinishIndex]);
                    }
                }
            }
            else if (visitorsTab.activeSelf)
            {
                // When the list is empty or null, nothing is added or removed, so existing rows
                // stay as they are.
                if (MSNetwork.avatarList != null && MSNetwork.avatarList.Count > 0)
                {
                    lastIDList.Clear();
                    foreach (MSAvatarInterface avatar in MSNetwork.avatarList)
                    {
                        lastIDList.Add(avatar.UserId);

                        if (!avatarIdToVisitorEntry.ContainsKey(avatar.UserId))
                        {
                            // Add buttons for avatarID
                            Debug.Log("Add new user to button list: " + avatar.UserId + ", local? " + avatar.IsLocal + ", " + avatar.UserName);

                            // New rows are cloned from the template row "Visitor Definition" and
                            // added under the same List Contents parent.
                            Transform originalEntry = visitorsTab.transform.Find("Visitor List/Scroll View/Viewport/List Contents/Visitor Definition");
                            Transform listContentsTransform = visitorsTab.transform.Find("Visitor List/Scroll View/Viewport/List Contents");

                            GameObject newEntry = Instantiate(originalEntry.gameObject, listContentsTransform);

                            Text userName = newEntry.transform.Find("Button Name").GetComponentInChildren<Text>();
                            userName.text = avatar.UserName;

                            Button muteButton = newEntry.transform.Find("Button Mute").GetComponent<Button>();

                            // can't kick your own avatar...
                            Button kickButton = newEntry.transform.Find("Button Kick").GetComponent<Button>();
                            // Other users' rows get a mute button, and a kick button only when the
                            // local user is an admin; the local user's own row has neither.
                            if (MSNetwork.LocalAvatar == null || avatar.UserId != MSNetwork.LocalAvatar.UserId)
                            {
                                muteButton.onClick.AddListener(() => { MuteUser(avatar, muteButton); });
                                if (MSNetwork.LocalAvatar != null && MSNetwork.LocalAvatar.IsAdmin)
                                {
                                    kickButton.onClick.AddListener(() => { KickUser(avatar); });
                                }
                                else
                                {
                                    Destroy(kickButton.gameObject);
                                }
                            }
                            else
                            {
                                Destroy(muteButton.gameObject);
                                Destroy(kickButton.gameObject);
                            }

                            // cache for future comparison
                            avatarIdToVisitorEntry.Add(avatar.UserId, newEntry);

                            newEntry.SetActive(true);
                        }
                    }

                    // go through the avatar dictionary, remove any combinations not accounted for in the newly polled online users
                    List<int> removeList = null;
                    // Ids to drop are gathered into a separate list first, because removing from a
                    // Dictionary while enumerating its keys throws.
                    Dictionary<int, GameObject>.KeyCollection keyColl = avatarIdToVisitorEntry.Keys;
                    foreach (int key in keyColl)
                    {
                        if (!lastIDList.Contains(key))
                        {
                            if (removeList == null)
                            {
                                removeList = new List<int>();
                            }
                            removeList.Add(key);
                        }
                    }

                    if (removeList != null)
                    {
                        foreach (int key in removeList)
                        {
                            if (avatarIdToVisitorEntry.ContainsKey(key))
                            {
                                GameObject go = avatarIdToVisitorEntry[key];
                                Destroy(go);
                                avatarIdToVisitorEntry.Remove(key);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Opens passcode entry for the "--admin--" room and hides the main panel until the
        /// coroutine sees the entry close.
        /// </summary>
        public void InvokePasscodeEntry()
        {
            passcodeEntry.PasscodeForRoom("--admin--");
            mainUIPanels[0].gameObject.SetActive(false);
            StartCoroutine(WaitForPasscodeClose());
        }

        /// <summary>
        /// Moves the passcode UI to the panel's parent and pose so it appears where the panel was,
        /// then checks once per frame until it is deactivated.
        /// </summary>
        IEnumerator WaitForPasscodeClose()
        {
            passcodeEntry.transform.SetParent(mainUIPanels[0].transform.parent);
            passcodeEntry.transform.position = mainUIPanels[0].transform.position;
            passcodeEntry.transform.rotation = mainUIPanels[0].transform.rotation;

            while (passcodeEntry.gameObject.activeSelf)
            {
                yield return 0;
            }
            mainUIPanels[0].gameObject.SetActive(true);
        }

        void MuteUser(MSAvatarInterface avatar, Button muteButton)
        {
            // The button label shows the action that a further press would take: "U" while muted,
            // "M" otherwise.
            avatar.Muted = !avatar.Muted;
            muteButton.GetComponentInChildren<Text>().text = avatar.Muted ? "U" : "M";
        }

        void KickUser(MSAvatarInterface avatar)
        {
            Debug.Log("Kick " + avatar.UserName);
            avatar.Kick(MSNetwork.LocalAvatar);
        }
    }
}
