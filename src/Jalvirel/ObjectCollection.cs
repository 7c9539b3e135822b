using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// Non-generic base of the object collections, so the target type can be named without the
    /// element type.
    /// </summary>
    [Serializable]
    public abstract class ObjectCollection
    {
        public enum TargetType { Single, List, ByLayer, ByTag, ByGroup }

        /// <summary>
        /// How the collection picks its objects. Single is the default, so a collection made with
        /// only SingleObject set targets that one object.
        /// </summary>
        public TargetType targetType = TargetType.Single;
    }

    /// <summary>
    /// The objects an action works on: one object, a list, or every object in the scene on a layer,
    /// with a tag or in a group. Enumerating it gives the objects for the current target type.
    /// </summary>
    [Serializable]
    public class ObjectCollection<T> : ObjectCollection, IEnumerable<T> where T : UnityEngine.Object
    {
        public List<T> Objects = new List<T>();

        public string Tag = Utils.UntaggedTag;

        public int Layer;

        /// <summary>
        /// Full path name of the group, such as "Root/Level1/Level2".
        /// </summary>
        public string Group;

        /// <summary>
        /// The first entry of Objects, which is the target in Single mode. Setting it on an empty
        /// collection adds the entry.
        /// </summary>
        public T SingleObject
        {
            get
            {
                return (Objects != null && Objects.Count > 0) ? Objects[0] : null;
            }
            set
            {
                if (Objects == null)
                {
                    Objects = new List<T>();
                }

                if (Objects.Count > 0)
                {
                    Objects[0] = value;
                }
                else
                {
                    Objects.Add(value);
                }
            }
        }

        /// <summary>
        /// Converts the legacy target fields of an action (target type, single target, tag and layer)
        /// into this collection. A legacy None leaves the collection as it is, and so does a legacy
        /// SingleObject with no target, since that is the default of the legacy fields when the
        /// collection was set up directly.
        /// </summary>
        public void Upgrade(JalvirelAction.TargetType oldTargetType, T oldSingleTarget, string oldTag, int oldLayer)
        {
            switch (oldTargetType)
            {
                case JalvirelAction.TargetType.SingleObject:
                    if (oldSingleTarget != null)
                    {
                        targetType = TargetType.Single;
                        SingleObject = oldSingleTarget;
                    }
                    break;
                case JalvirelAction.TargetType.ByLayer:
                    targetType = TargetType.ByLayer;
                    Layer = oldLayer;
                    break;
                case JalvirelAction.TargetType.ByTag:
                    targetType = TargetType.ByTag;
                    Tag = oldTag;
                    break;
            }
        }

        /// <summary>
        /// Single gives the first entry of Objects (null included, so callers can report a missing
        /// target), List gives every entry, and ByLayer, ByTag and ByGroup give the scene's objects
        /// found through Utils.FindObjectsWithLayer/Tag/Group (nothing while no tag or group is set).
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            switch (targetType)
            {
                case TargetType.Single:
                    if (Objects != null && Objects.Count > 0)
                    {
                        yield return Objects[0];
                    }
                    break;
                case TargetType.List:
                    if (Objects != null)
                    {
                        foreach (T obj in Objects)
                        {
                            yield return obj;
                        }
                    }
                    break;
                case TargetType.ByLayer:
                    foreach (T obj in Utils.FindObjectsWithLayer<T>(Layer))
                    {
                        yield return obj;
                    }
                    break;
                case TargetType.ByTag:
                    if (Tag == null)
                    {
                        break;
                    }
                    foreach (T obj in Utils.FindObjectsWithTag<T>(Tag))
                    {
                        yield return obj;
                    }
                    break;
                case TargetType.ByGroup:
                    if (Group == null)
                    {
                        break;
                    }
                    foreach (T obj in Utils.FindObjectsWithGroup<T>(Assets.GroupsDatabase.groupDatabaseInstance.GetOrAddGroupByName(Group)))
                    {
                        yield return obj;
                    }
                    break;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    [Serializable]
    public class GameObjectCollection : ObjectCollection<GameObject>
    {
    }

    [Serializable]
    public class TransformCollection : ObjectCollection<Transform>
    {
    }

    [Serializable]
    public class CanvasCollection : ObjectCollection<JalvirelCanvas>
    {
    }

    [Serializable]
    public class VideoCollection : ObjectCollection<Renderer>
    {
    }
}
