/*
 * Links scene objects to persistent string ids taken from UniqueId components, and records scene
 * modifications on JalvirelSceneManager.Instance. FindInSceneById keeps a per-frame cache of
 * non-prefab UniqueIds. The first lookup in a new frame rescans, then drops the ids queued by
 * RemoveDestroyedGOFromGatheredIds. AddCreatedGOToGatheredIds makes fresh clones findable before
 * the next rescan. The Record* methods wrap a change in a state object and pass it to the scene
 * manager.
 */
using System;
using System.Collections.Generic;

using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jalvirel.Serialization
{
    /// <summary>
    /// Extension helpers that look up objects by UniqueId and record scene modifications on
    /// JalvirelSceneManager so they can be saved and restored.
    /// </summary>
    public static class SerializationUtils
    {
        /// <summary>
        /// Returns the GUID of the object's UniqueId. It returns an empty string when the object is
        /// null or has no UniqueId, and logs a warning in the second case.
        /// </summary>
        public static string GetUniqueId(this GameObject gameObject)
        {
            if(gameObject != null)
            {
                UniqueId uId = gameObject.GetComponent<UniqueId>();
                if(uId != null)
                {
                    return uId.GUID;
                }
                else
                {
                    JalvirelDebug.LogWarning("Can't find a persistent ID on the target object!  You won't be able to uniquely identify this object.\nYou can usually force a Unique Id to be added to an object by selecting it in the inspector (while not playing) - an Id will be added automatically and invisibly.", gameObject);
                    return String.Empty;
                }
            }
            else
                return String.Empty;
        }

        public static GameObject FindInProjectById(string uniqueId)
        {
            // Resources.FindObjectsOfTypeAll also returns assets and inactive objects, so prefabs
            // and hidden objects can match too. The scan is linear, returns the first hit, and
            // returns null when nothing matches.
            var uids = Resources.FindObjectsOfTypeAll<GameObject>();
            foreach(var go in uids)
            {
                var guid = go.GetComponent<UniqueId>();
                if(guid != null && uniqueId == guid.GUID)
                {
                    return go;
                }
            }
            if(uniqueId == null)
            {
                JalvirelDebug.LogVerbose("Couldn't find the target specified by the Id " + uniqueId);
                return null;
            }
            else
                return null;
        }

       
        /// <summary>
        /// Frame number of the last rescan; the starting value of -1 forces a rescan on the first
        /// call.
        /// </summary>
        static int lastGatheredUniqueIdsFrame = -1;
        static Dictionary<string, UniqueId> lastGatheredUniqueIds = new Dictionary<String, UniqueId>();
        /// <summary>
        /// Queued ids are removed only at the next rescan, after it has added everything it found.
        /// An object still reported in its destruction frame is therefore dropped anyway.
        /// </summary>
        static List<String> toBeRemovedUniqueIds = new List<String>();
        public static GameObject FindInSceneById(string uniqueId)
        {
          if(lastGatheredUniqueIdsFrame != Time.frameCount)
          {
            // The rescan adds or overwrites entries but does not clear the cache. An id seen in an
            // earlier frame stays until it is removed by the queue or found null below.
            var uids = Resources.FindObjectsOfTypeAll<UniqueId>().Where(uid => { 
                return !uid.gameObject.IsPrefab();
            });
            foreach(var uid in uids)
            {
              lastGatheredUniqueIds[uid.GUID] = uid;
            }
            lastGatheredUniqueIdsFrame = Time.frameCount;
            toBeRemovedUniqueIds.ForEach(id => { lastGatheredUniqueIds.Remove(id); });
            toBeRemovedUniqueIds.Clear();
          }
        if(uniqueId != null)
        {
          if(lastGatheredUniqueIds.ContainsKey(uniqueId))
          {
            // Unity's overloaded == treats a destroyed UniqueId as null, and such a stale entry is
            // removed as soon as it is looked up.
            if(lastGatheredUniqueIds[uniqueId] != null)
            {
              return lastGatheredUniqueIds[uniqueId].gameObject;
            }
            else
            {
              lastGatheredUniqueIds.Remove(uniqueId);
              return null;
            }
          }
          else
            return null;
        }
        else
        {
          JalvirelDebug.LogVerbose("Couldn't find the target specified by the Id " + uniqueId);
          return null;
        }
        }
    
        public static void AddCreatedGOToGatheredIds(GameObject go)
        {
          UniqueId[] uniqueIdComponents = go.GetComponentsInChildren<UniqueId>(true);
          foreach(UniqueId uid in uniqueIdComponents)
          {
            // Keyed by ToString, which returns the same GUID as UniqueId.GUID. Inactive children
            // are included.
            lastGatheredUniqueIds[uid.ToString()] = uid;
          }
        }
        public static void RemoveDestroyedGOFromGatheredIds(GameObject go)
        {
          // The root's own UniqueId, if it has one, is queued here;
          // GetComponentsInChildren below also includes the root, so its id is queued twice.
          UniqueId rootUid = go.GetComponent<UniqueId>();
          if(rootUid != null)
            toBeRemovedUniqueIds.Add(rootUid.ToString());
          // Removal waits for the next rescan, so these ids stay findable for the rest of this
          // frame.
          UniqueId[] uniqueIdComponents = go.GetComponentsInChildren<UniqueId>(true);
          foreach(UniqueId uid in uniqueIdComponents)
          {
            toBeRemovedUniqueIds.Add(uid.ToString());
          }
        }

        public static bool ShouldBeSerialized(this Transform transform)
        {
            // Excludes null, the player's transform, player-tagged objects and UI RectTransforms
            // from being saved.
            return transform != null && transform != JalvirelPlayerManager.Player && !Utils.IsPlayerTag(transform.tag) && !(transform is RectTransform);
        }

        public static void SetActiveAndRecordChange(this GameObject gameObject, bool value, bool serializable)
        {
            if(gameObject == null)
                return;

            gameObject.SetActive(value);

            // The active state changes either way; only a serializable change is stored so it can
            // be restored.
            if(serializable)
                JalvirelSceneManager.Instance.AddModification(new ToggleState(gameObject, value));

        }

        public static void RecordTransformState(Transform transform)
        {
            if(transform == null)
                return;
            JalvirelSceneManager.Instance.AddModification(new TransformState(transform));
        }

        public static void RecordCreateChange(GameObject prefab, Transform targetTransform, GameObject clone, string group, string parentId, int priority)
        {
            // The clone's ids must be registered first. The lookup in the last line runs in the
            // same frame, and the cached scan would not include the clone yet.
            AddCreatedGOToGatheredIds(clone);
            JalvirelSceneManager.Instance.AddModification(new CreateDestroyState(prefab, targetTransform, clone, group, parentId, priority));
            JalvirelSceneManager.Instance.AddNonSerializedCreatedGameObject(FindInSceneById(clone.GetUniqueId()));
        }
        public static void RecordDestroyChange(GameObjectCollection gameObjects, float delaySeconds)
        {
            // Counts whole seconds from DateTime ticks in local time. Example: at 1000 s with
            // delaySeconds 2.5, the stored destroy time is 1002.5.
            long time = System.DateTime.Now.Ticks / TimeSpan.TicksPerSecond;

            double final = time + (double)delaySeconds;
            JalvirelSceneManager.Instance.AddModification(new CreateDestroyState(gameObjects, final));
            JalvirelSceneManager.Instance.RemoveNonSerializedCreatedGameObjects(gameObjects.ToList());
            // Drops recorded modifications aimed at any UniqueId in each destroyed hierarchy,
            // inactive children included; null entries in the collection are skipped.
            foreach (GameObject go in gameObjects)
                if(go != null)
                    JalvirelSceneManager.Instance.RemoveModificationsForTargets(go.GetComponentsInChildren<UniqueId>(true).Select(uid => uid.GUID).ToArray());
        }

        public static void RecordTextState(GameObject go, string text)
        {
            // A null object or null text records nothing; the line and container recorders below
            // guard their inputs the same way.
            if(go == null || text == null)
                return;
            var textState = new TextState(go, text);
            JalvirelSceneManager.Instance.AddModification(textState);
        }

        public static void RecordLinesState(GameObject go, List<Vector3> vertices, Color color)
        {
        	if(go == null || vertices == null)
                return;
            var lineState = new LineState(go, vertices, color);
            JalvirelSceneManager.Instance.AddModification(lineState);
        }

        public static void RecordContainerChange(GameObject go, int containerNumber)
        {
            if(go == null)
                return;
            var containerState = new ContainerState(go, containerNumber);
            JalvirelSceneManager.Instance.AddModification(containerState);

        }

       public static void RecordShapeChange(this GameObject go, int Id)
        {
          if(go == null)
              return;
          var shapeState = new ShapeState(go, Id);
          JalvirelSceneManager.Instance.AddModification(shapeState);

        }
    }
}
