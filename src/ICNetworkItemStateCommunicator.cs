/*
 * Bridges local Jalvirel scene edits and the network designator for items that are already
 * networked. Start registers SceneChanged and RunCustomInstantiate with JalvirelSceneManager,
 * subscribes DataChannelUpdate and ToggleControlState on the MSNetworkDesignator, and registers
 * CustomInstantiate with MSNetwork. Local edits leave through SceneChanged: creates go out as a
 * custom instantiate, and everything else goes out as data on a channel named by a type letter
 * plus the first 15 characters of the item guid. Incoming channel data and unresolved instantiate
 * definitions are queued in ItemState_Cache. Update drains that queue each frame, applying creates
 * first, then other modifications, then destroys. FindCloneAndNetwork polls for a created object,
 * attaches the matching networked component and reports the object to MSNetwork.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;
using Jalvirel;
using Jalvirel.Serialization;
using Jalvirel.VR;
using JsonFx.Json;
using System.Linq;

/// <summary>
/// Responsible for applying remote editing changes to items that have already been networked.
/// </summary>
public class ICNetworkItemStateCommunicator : MonoBehaviour
{
    MSNetworkDesignator netDesignator;

    public enum ControlState
    {
        Local,
        Remote,
    }
    /// <summary>
    /// Starts as Remote; ToggleControlState switches it to Local when the designator reports local
    /// control.
    /// </summary>
    ControlState controlState = ControlState.Remote;
    /// <summary>
    /// Queue of received state changes; DataChannelUpdate and CustomInstantiate fill it, and
    /// SortAndApplyModifications empties it.
    /// </summary>
    List<StateContainer> ItemState_Cache;

    void Start()
    {
        // Must exist before the first Update, which reads its Count.
        ItemState_Cache = new List<StateContainer>();
        // The scene arguments are not read by RegisterWithJalvirel.
        RegisterWithJalvirel(new Scene(), new Scene());

        // An MSNetworkDesignator is expected on the same object, because the subscriptions below
        // dereference it.
        netDesignator = GetComponent<MSNetworkDesignator>();
        var uniqueId = GetComponent<Jalvirel.Serialization.UniqueId>();
        if (uniqueId != null)
        {
            netDesignator.sceneId = uniqueId.GUID;
        }
        else
        {
            Debug.LogWarning("Unique Id not set up yet.  This may be because the object is remote (then its OK)");
        }

        JalvirelDebug.LogVerbose("Register Data Channel with ND");
        netDesignator.updateDataChannel += this.DataChannelUpdate;
        netDesignator.RegisterLocalToggle(this.ToggleControlState);

        JalvirelDebug.LogVerbose("Register CustomInstantiate");
        MSNetwork.RegisterInstantiateCustomObjectCallback(this.CustomInstantiate);
    }

    void RegisterWithJalvirel(Scene oldScene, Scene newScene)
    {
        Debug.Log("Register for jalvirel scene changes");
        JalvirelSceneManager.Instance.RegisterForSceneChangedEvent(this.SceneChanged);
        JalvirelSceneManager.Instance.RegisterForRemoteCreatedObjectEvent(this.RunCustomInstantiate);
    }

    void Update()
    {
        //Sorts Through the List of ItemStates from networking.
        if (ItemState_Cache.Count > 0)
        {
            SortAndApplyModifications();
        }
    }

    /// <summary>
    /// Handles Scene Changed events from Jalvirel.
    /// </summary>
    /// <param name="stateChange"></param>
    public void SceneChanged(ItemState stateChange)
    {
        StateContainer stateContainer = new StateContainer(stateChange);

        // A create goes out as a custom instantiate with cd.cloneId as the new object's id, not as
        // a channel message; the log reads targetIds[0], so a create needs at least one target id.
        if(stateContainer.cd != null && stateContainer.cd.type == CreateDestroyState.CreateDestroyType.Create)
        {
            JalvirelDebug.LogVerbose("Prefab to clone id: " + stateContainer.cd.targetIds[0] + " Size: " + stateContainer.cd.targetIds.Count);
            MSNetwork.InstantiateCustom(stateContainer.Serialize(), Vector3.zero, Quaternion.identity, stateContainer.cd.cloneId, MSNetworkDesignator.TickUpdatePriority.Max);
        }
        else
        {
            List<string> data = new List<string> { stateContainer.Serialize() };

            // Control is requested on every non-create change before its data is queued on the
            // channel.
            netDesignator.RequestControl();

            // The first non-null part, checked in the order L, M, T, E, C, S, N, D, picks the
            // letter; e.g. a state with both lin and mtl goes out on L. A state with none of them
            // leaves the letter null, which concatenation treats as empty.
            string channelLetter = null;
            if (stateContainer.lin != null)
            {
                channelLetter = "L";
            }
            else if (stateContainer.mtl != null)
            {
                channelLetter = "M";
            }
            else if (stateContainer.tgl != null)
            {
                channelLetter = "T";
            }
            else if (stateContainer.txt != null)
            {
                channelLetter = "E";
            }
            else if (stateContainer.con != null)
            {
                channelLetter = "C";
            }
            else if (stateContainer.shp != null)
            {
                channelLetter = "S";
            }
            else if (stateContainer.trn != null)
            {
                channelLetter = "N";
            }
            else if(stateContainer.cd != null && stateContainer.cd.type == CreateDestroyState.CreateDestroyType.Destroy)
            {
                channelLetter = "D";
            }

            // The channel is the letter plus the guid's first 15 characters, e.g. a material
            // change for guid "aaaaabbbbbcccccddd" is sent on "Maaaaabbbbbccccc"; a guid shorter
            // than 15 characters throws ArgumentOutOfRangeException.
            string itemGID = stateChange.guid.Substring(0, 15);

            Debug.Log("Sending channel, \"" + channelLetter + itemGID);

            netDesignator.AddDataToChannel(channelLetter + itemGID, data);
        }
    }

    void DataChannelUpdate(string channel, List<string> data)
    {
        // data is indexed at Count-1, so an empty list throws here.
        Debug.Log("Received channel, \"" + channel + "\" update at " + Time.time + ": " + data[data.Count-1]);

        //last index shouldn't matter because the state changes are being sent with the highest priority.
        StateContainer con = JsonReader.Deserialize<StateContainer>(data[data.Count-1]);

        foreach(var d in data)
        {
            Debug.Log(d);
        }

        // Only the newest entry is queued; the earlier entries in the list are logged but never
        // applied.
        if (con != null)
        {
            ItemState_Cache.Add(con);
        }
    }

    /// <summary>
    /// Buckets the cache by kind, applies creates in ascending cd.priority, then the other
    /// modifications, then destroys, and finally clears the cache; a state with no parts set is
    /// dropped without being applied.
    /// </summary>
    private void SortAndApplyModifications()
    {
        Debug.Log("ItemState_Cache Count " + ItemState_Cache.Count());

        List<StateContainer> cloneCreates = new List<StateContainer>();
        List<StateContainer> cloneDestroy = new List<StateContainer>();
        List<StateContainer> modifyTarget = new List<StateContainer>();

        foreach (var s in ItemState_Cache)
        {
            // A state with cd set is treated only as a create or destroy, even if other parts are
            // also set; any cd type other than Create counts as a destroy.
            if (s.cd != null)
            {
                if (s.cd.type == CreateDestroyState.CreateDestroyType.Create)
                {
                    JalvirelDebug.LogVerbose("Create Action Added: " + s.cd.guid);
                    cloneCreates.Add(s);
                }
                else
                {
                    JalvirelDebug.LogVerbose("Destroy Action Added: " + s.cd.guid);
                    cloneDestroy.Add(s);
                }
            }
            else if(s.con != null ||
                s.lin != null ||
                s.mtl != null ||
                s.shp != null ||
                s.tgl != null ||
                s.trn != null ||
                s.txt != null)
            {
                JalvirelDebug.LogVerbose("Other Action Added>>");
                modifyTarget.Add(s);
            }
        }

        //All Clones need to be created first
        //Clones need to be created from lowest subtree level to top level
        foreach (var c in cloneCreates.OrderBy(i => i.cd.priority))
        {
            //Applies the modifications 
            c.ApplyModificationBackToTarget();

            // After applying, a Task polls for the clone by cloneId and networks it; this loop
            // does not wait for the Task to finish.
            Task cloneNetworkTask = new Task(FindCloneAndNetwork(c.cd.cloneId));
        }

        foreach (var c in modifyTarget)
        {
            c.ApplyModificationBackToTarget();
        }

        // Destroys run after the creates and modifications from the same batch.
        foreach (var d in cloneDestroy)
        {
            d.ApplyModificationBackToTarget();
        }

        // Cleared after all three passes, so each queued state is applied once.
        ItemState_Cache.Clear();
    }

    public void RunCustomInstantiate(string id)
    {
        new Task(FindCloneAndNetwork(id));
    }

    /// <summary>
    /// Completes Networking Task for Jalvirel Action Deletions/Undos.
    /// </summary>
    /// <param name="definition"></param>
    /// <param name="pos"></param>
    /// <param name="rot"></param>
    /// <param name="sceneId"></param>
    /// <returns></returns>
    GameObject CustomInstantiate(string definition, Vector3 pos, Quaternion rot, string sceneId)
    {
        // If the object already exists locally, it gets the networked component that matches its
        // kind, takes control, and is returned to MSNetwork.
        var clonedObject = Jalvirel.Serialization.SerializationUtils.FindInSceneById(sceneId);

        if(clonedObject != null)
        {
            //Check that this was originally a creator container object.
            var container = clonedObject.GetComponent<JalvirelCreatorContainer>();
            // Objects with a JalvirelCreatorContainer get ICNetworkedContainer; every other object
            // gets ICNetworkedTransform.
            if (container != null)
            {
                var icNetCont = clonedObject.GetComponent<ICNetworkedContainer>();
                if (icNetCont == null)
                {
                    icNetCont = clonedObject.AddComponent<ICNetworkedContainer>();
                }
                icNetCont.Init();
                icNetCont.TakeControl();
            }
            else
            {
                var icNetTrans = clonedObject.GetComponent<ICNetworkedTransform>();
                if (icNetTrans == null)
                {
                    icNetTrans = clonedObject.AddComponent<ICNetworkedTransform>();
                }

                icNetTrans.Init();
                icNetTrans.TakeControl();
            }
            return clonedObject;
        }
        else
        {
            // If the object is not found, the definition is parsed as a StateContainer and queued
            // for the next Update to apply; this branch returns null.
            StateContainer s = JsonReader.Deserialize<StateContainer>(definition);
            if (s != null)
            {
                ItemState_Cache.Add(s);
            }
        }
        return null;
    }

    /// <summary>
    /// Completes networking for newly created objects. Called when an object is returned from ND.
    /// </summary>
    public IEnumerator FindCloneAndNetwork(string sceneId)
    {
        // Looks up once, then retries up to five times, and each retry is followed by a 0.25 s
        // wait. The first retry runs at once, the last lookup comes at about 1.0 s, and the loop
        // gives up at about 1.25 s. For example, an object that appears at 0.6 s is found by the
        // 0.75 s lookup.
        GameObject go = Jalvirel.Serialization.SerializationUtils.FindInSceneById(sceneId);

        int count = 0;
        while (go == null)
        {
            if(count == 5)
            {
                break;
            }
            count++;
            go = Jalvirel.Serialization.SerializationUtils.FindInSceneById(sceneId);
            yield return new WaitForSeconds(.25f);
        }

        if (go != null)
        {
            var container = go.GetComponent<JalvirelCreatorContainer>();
            if (container != null)
            {
                var icNetCont = go.GetComponent<ICNetworkedContainer>();
                if (icNetCont == null)
                {
                    icNetCont = go.AddComponent<ICNetworkedContainer>();
                }
                else
                {
                    // The object is renamed only when the component already existed, with the
                    // container number padded to four digits, e.g. 7 gives "Container(Remote)
                    // 0007".
                    go.name = "Container(Remote) " + container.ContainerNumber.ToString("0000");
                }
                icNetCont.Init();
            }
            else
            {
                var icNetTrans = go.GetComponent<ICNetworkedTransform>();
                if(icNetTrans == null)
                {
                    icNetTrans = go.AddComponent<ICNetworkedTransform>();
                }

                icNetTrans.Init();
            }

            JalvirelDebug.LogVerbose("Found Object now sending to be networked: " + sceneId);
            // Unlike CustomInstantiate, this path never calls TakeControl; it only initializes the
            // component and hands the object to MSNetwork.
            MSNetwork.CustomGOCreated(sceneId, go);
        }
        yield return null;
    }

    /// <summary>
    /// Going remote also resigns control on the designator; going local only records the new state.
    /// </summary>
    void ToggleControlState(bool l)
    {
        if (l)
        {
            this.controlState = ControlState.Local;
        }
        else
        {
            this.controlState = ControlState.Remote;
            this.netDesignator.ResignControl();
        }
    }

}
