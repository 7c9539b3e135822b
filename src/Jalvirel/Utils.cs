/*
 * Static helpers and extension methods for tags, layers, groups, transform hierarchies, bounds and
 * scaling, colour and hex conversion, enum flags and angle clamping. The three FindObjectsWith
 * methods share one flow. Each asks FindObjectsCaching whether the key was already searched this
 * frame; if not, it builds the list and stores it, then returns the stored list. GameObjects come
 * from JalvirelSceneManager's scene list, while components come from
 * Resources.FindObjectsOfTypeAll and are then filtered to scene objects with IsPrefab. Callers in
 * the same frame get the same cached List instance.
 */
using Jalvirel.Assets;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Group = Jalvirel.Assets.Group;

namespace Jalvirel
{
    public static class Utils
    {
        public const string AdvancedTooltip = "This section is used to link the parts of this component together.  You can change these options if you want to customize how the Jalvirel components work.  Don't change these settings if you don't know what you're doing.";
        public const string PlayerTag = "Player";
        public const string MainCameraTag = "MainCamera";
        public const string UntaggedTag = "Untagged";
        public const string DefaultSecondaryCursorTag = "Jalvirel Secondary Cursor";

        /// <summary>
        /// Both the player tag and the main camera tag count, so an object tagged as the main
        /// camera also passes as the player; the comparison is exact and case-sensitive.
        /// </summary>
        public static bool IsPlayerTag(this string tag)
        {
            return tag == PlayerTag || tag == MainCameraTag;
        }

        /// <summary>
        /// A null GameObject gives false. By default a null tag or "Untagged" also gives false, so
        /// untagged objects never match by accident; the flag turns that guard off and defers to
        /// CompareTag.
        /// </summary>
        public static bool HasTag(this GameObject go, string tag, bool untaggedCountsAsTag = false)
        {
            if (go == null)
            {
                return false;
            }
            if (untaggedCountsAsTag == false)
            {
                //If no tag passed or the tag passed is Untagged return false
                if (tag == null || tag == "Untagged")
                {
                    return false;
                }
            }
            return go.CompareTag(tag);
        }

        /// <summary>
        /// Treats any object whose scene has no name as a prefab asset rather than a scene
        /// instance; FindObjectsWith uses this to drop assets that Resources.FindObjectsOfTypeAll
        /// returns.
        /// </summary>
        public static bool IsPrefab(this GameObject go)
        {
            return go.scene.name == null;
        }

        /// <summary>
        /// Reads only the JalvirelGroup on this object itself; groups on parents are not inherited.
        /// </summary>
        public static IEnumerable<Group> GetGroups(this GameObject go)
        {
            JalvirelGroup groupComponent = go.GetComponent<JalvirelGroup>();
            if (groupComponent != null)
            {
                return groupComponent.GetGroups();
            }

            // Objects without an JalvirelGroup get an empty sequence rather than null, so callers
            // can run Contains on it directly.
            return new Group[] { };
        }

        /// <summary>
        /// Group membership is tested through GetGroups, so objects without a JalvirelGroup are
        /// simply excluded.
        /// </summary>
        public static List<T> FindObjectsWithGroup<T>(Group group) where T : UnityEngine.Object
        {
            //Optimization
            //Keep track of our find calls by frame.  If we already did our search this frame, we can just use the results of the last search
            if (FindObjectsCaching.HasCached<T>(group) == false)
            {
                List<T> results;
                if (typeof(T) == typeof(GameObject))
                {
                    // ToList yields a List<GameObject>, which is the same type as List<T> in this
                    // branch, so the cast holds.
                    results = (JalvirelSceneManager.Instance.GameObjectsInScene.Where(
                        delegate (GameObject go)
                        {
                            IEnumerable<Group> goGroups = GetGroups(go);
                            return goGroups.Contains(group);
                        })).ToList() as List<T>;
                }
                else if (typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    // FindObjectsOfTypeAll also returns inactive objects and assets; the IsPrefab
                    // test keeps only components whose GameObject lives in a scene.
                    results = Resources.FindObjectsOfTypeAll<T>().Where(
                    delegate (T component)
                    {
                        return IsPrefab((component as Component).gameObject) == false && GetGroups((component as Component).gameObject).Contains(group);
                    }).ToList();
                }
                else
                {
                    // An unsupported T still caches an empty list, so the warning appears at most
                    // once per group per frame.
                    JalvirelDebug.LogWarning("Attempting to get objects for the group '" + group + "' but the type of object we're looking for was invalid: '" + typeof(T).Name + "'");
                    results = new List<T>();
                }

                FindObjectsCaching.Set(group, results);
            }

            // Returns the cached instance, not a copy, so a caller that changes the list changes
            // what later callers see in the same frame.
            return FindObjectsCaching.Get<T>(group);
        }

        /// <summary>
        /// Takes a single layer index, 0 to 31, compared with GameObject.layer, not a LayerMask.
        /// </summary>
        public static List<T> FindObjectsWithLayer<T>(int layer) where T : UnityEngine.Object
        {
            //Optimization
            //Keep track of our find calls by frame.  If we already did our search this frame, we can just use the results of the last search
            if (FindObjectsCaching.HasCached<T>(layer) == false)
            {
                List<T> results;
                if (typeof(T) == typeof(GameObject))
                {
                    results = (JalvirelSceneManager.Instance.GameObjectsInScene.Where(
                        delegate (GameObject go)
                        {
                            return go.layer == layer;
                        })).ToList() as List<T>;
                }
                else if (typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    results = Resources.FindObjectsOfTypeAll<T>().Where(
                    delegate (T component)
                    {
                        return IsPrefab((component as Component).gameObject) == false && (component as Component).gameObject.layer == layer;
                    }).ToList();
                }
                else
                {
                    JalvirelDebug.LogWarning("Attempting to get objects for the layer '" + layer + "' but the type of object we're looking for was invalid: '" + typeof(T).Name + "'");
                    results = new List<T>();
                }

                FindObjectsCaching.Set(layer, results);
            }

            return FindObjectsCaching.Get<T>(layer);
        }

        /// <summary>
        /// Same flow as the layer and group searches, matching by CompareTag, with the cache keyed
        /// by the tag string.
        /// </summary>
        public static List<T> FindObjectsWithTag<T>(string tag) where T : UnityEngine.Object
        {
            //Optimization
            //Keep track of our find calls by frame.  If we already did our search this frame, we can just use the results of the last search
            if (FindObjectsCaching.HasCached<T>(tag) == false)
            {
                List<T> results;
                if (typeof(T) == typeof(GameObject))
                {
                    results = JalvirelSceneManager.Instance.GameObjectsInScene.Where(
                        delegate (GameObject go)
                        {
                            return go.CompareTag(tag);
                        }).ToList() as List<T>;
                }
                else if (typeof(Component).IsAssignableFrom(typeof(T)))
                {
                    results = Resources.FindObjectsOfTypeAll<T>().Where(
                    delegate (T component)
                    {
                        return IsPrefab((component as Component).gameObject) == false && (component as Component).gameObject.CompareTag(tag);
                    }).ToList();
                }
                else
                {
                    JalvirelDebug.LogWarning("Attempting to get objects for the tag '" + tag + "' but the type of object we're looking for was invalid: '" + typeof(T).Name + "'");
                    results = new List<T>();
                }

                FindObjectsCaching.Set(tag, results);
            }

            return FindObjectsCaching.Get<T>(tag);
        }

        /// <summary>
        /// Returns the object itself or its nearest ancestor that has a component of type T,
        /// walking up toward the root; null when none is found or go is null.
        /// </summary>
        public static GameObject FindEventReceiverForGameObject<T>(this GameObject go) where T : UnityEngine.EventSystems.IEventSystemHandler
        {
            if (go == null)
            {
                return null;
            }

            if (go.GetComponent<T>() != null)
            {
                return go;
            }

            //Walk up the parents to find the nearest GameObject with this handler component
            for (Transform parent = go.transform; parent != null; parent = parent.parent)
            {
                // The walk starts at go's own transform, so the object is checked again before its
                // parents.
                if (parent.GetComponent<T>() != null)
                {
                    return parent.gameObject;
                }
            }

            return null;
        }

        /// <summary>
        /// Gets a string representation of the relative path from the rootObject to the child.  Use this when you have a reference to a child object
        /// and later want a referencne to the same object in a copy of the root object (in undo, for example).
        /// </summary>
        /// <param name="rootObject"></param>
        /// <param name="child"></param>
        /// <returns></returns>
        public static string GetPathToChildBySiblingIndex(Transform rootObject, Transform child)
        {
            // Builds the path by prepending each sibling index while climbing from child toward
            // rootObject, so rootObject must be an ancestor of child.
            Transform currentObject = child;
            string indexPath = string.Empty;
            do
            {
                // Example: a child at index 2 under root, with a grandchild at index 0, gives "0,"
                // then "2,0,"; the trailing comma is expected by GetChildBySiblingIndexPath.
                indexPath = currentObject.GetSiblingIndex() + "," + indexPath;
                currentObject = currentObject.parent;
            }
            while (currentObject != rootObject);

            return indexPath;
        }

        /// <summary>
        /// Reverses GetPathToChildBySiblingIndex by descending from rootObject one sibling index
        /// per comma-separated entry; null or empty input throws ArgumentException.
        /// </summary>
        public static Transform GetChildBySiblingIndexPath(Transform rootObject, string siblingIndexPath)
        {
            if (String.IsNullOrEmpty(siblingIndexPath))
            {
                throw new ArgumentException("Null or empty index path", "siblingIndexPath");
            }
            Transform currentObject = rootObject;
            // "2,0," splits into "2", "0" and a final empty entry.
            string[] indexes = siblingIndexPath.Split(',');
            foreach (string i in indexes)
            {
                if (string.IsNullOrEmpty(i))
                {
                    // The empty entry left by the trailing comma ends the walk.
                    break;
                }
                int childIndex;
                if (int.TryParse(i, out childIndex))
                {
                    // A node with no children leaves the index unused, and the walk stays on that
                    // node.
                    if (currentObject.transform.childCount > 0)
                    {
                        // An index at or beyond the child count makes GetChild throw.
                        currentObject = currentObject.GetChild(childIndex);
                    }
                }
                else
                {
                    // Any entry that is not an integer makes the whole path invalid.
                    throw new ArgumentException("Bad index path", "siblingIndexPath");
                }
            }
            return currentObject;
        }

        /// <summary>
        /// Take in a transform and return all of the immediate children transforms within it.  This method does not recursively walk children within children.
        /// </summary>
        /// <param name="transform"></param>
        /// <returns></returns>
        public static List<Transform> GetAllImmediateChildren(this Transform transform, bool includeRoot = false)
        {
            // Capacity is sized exactly for the children plus the optional root, so the list does
            // not reallocate.
            List<Transform> listOfChildren = new List<Transform>(transform.childCount + (includeRoot == true ? 1 : 0));

            //We have to add the root first, otherwise it'll be lower in the array wherever the index of it is and cause problems when
            //we index it for matching objects with uids.  Weird bug because we create the array of all children when we add a new prefab
            //and then use the index in deserialization.
            if (includeRoot == true)
            {
                listOfChildren.Add(transform);
            }

            //Next add in all of the children
            for (int i = 0; i < transform.childCount; i++)
            {
                listOfChildren.Add(transform.GetChild(i));
            }
            return listOfChildren;
        }

        /// <summary>
        /// Returns world-space bounds of every Renderer on the transform and its descendants,
        /// measured while the root is unrotated.
        /// </summary>
        public static Bounds GetBoundsOfObjectAndChildren(this Transform parent)
        {
            Quaternion originalRot = parent.transform.rotation;
            // Zeroing the rotation makes the axis-aligned bounds follow the object's own axes
            // instead of growing to fit the rotated shape; it is restored before returning.
            parent.transform.rotation = Quaternion.Euler(0, 0, 0);

            Bounds combinedBounds;
            // The first renderer found on the transform or a descendant seeds the bounds, so the
            // result is not stretched to include the origin.
            Renderer parentRenderer = parent.GetComponentInChildren<Renderer>();
            if (parentRenderer)
            {
                combinedBounds = parentRenderer.bounds;
            }
            else
            {
                // Without any renderer the result is a zero-size box at the transform's position.
                combinedBounds = new Bounds(parent.position, Vector3.zero);
            }

            var renderers = parent.GetComponentsInChildren<Renderer>();
            foreach (Renderer renderer in renderers)
            {
                // The seed renderer is already included, so it is skipped here.
                if (renderer != parentRenderer)
                {
                    combinedBounds.Encapsulate(renderer.bounds);
                }
            }

            parent.transform.rotation = originalRot;
            return combinedBounds;
        }

        /// <summary>A method to scale a transform around any arbitrary pivot</summary>
        public static void ScaleAroundPivot(ref Transform transformToScale, Vector3 pivot, Vector3 appliedScale)
        {
            //Scaling isn't really applied around a pivot by default.  If you want to do it yourself, this method lets you.
            //Use this to scale a transform around a specific pivot.
            float appliedX = appliedScale.x;
            float appliedY = appliedScale.y;
            float appliedZ = appliedScale.z;

            // Example: position (2,0,0), pivot at the origin and scale (2,1,1) give offset
            // (2,0,0), scaled to (4,0,0), so the new position is (4,0,0).
            Vector3 vectorCenterToObject = transformToScale.position - pivot;

            //Apply the new scaling vector
            Vector3 updatedVector = new Vector3(vectorCenterToObject.x * appliedX, vectorCenterToObject.y * appliedY, vectorCenterToObject.z * appliedZ);

            //Get our new position
            Vector3 newObjectPosition = updatedVector + pivot;

            //Set our scale and position
            Vector3 newScale = new Vector3(transformToScale.localScale.x * appliedScale.x, transformToScale.localScale.y * appliedScale.y, transformToScale.localScale.z * appliedScale.z);
            // Each axis of the resulting scale is limited to the range 0.01 to 40; the position
            // move uses the unclamped factor.
            transformToScale.localScale = ClampVector(newScale, 0.01f, 40f);
            transformToScale.position = newObjectPosition;
        }

        /// <summary>
        /// Clamps x, y and z on their own against the same min and max.
        /// </summary>
        public static Vector3 ClampVector(Vector3 vectorToClamp, float min, float max)
        {
            return new Vector3(Mathf.Clamp(vectorToClamp.x, min, max), Mathf.Clamp(vectorToClamp.y, min, max), Mathf.Clamp(vectorToClamp.z, min, max));
        }

        /// <summary>
        /// Returns -1 when value is not in the array.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T value)
        {
            return Array.IndexOf(array, value);
        }

        /// <summary>
        /// The regex splits before every capital letter except one at the start, so "HelloWorld"
        /// becomes "Hello World" and "ABC" becomes "A B C".
        /// </summary>
        public static string SplitCamelCase(string source)
        {
            return string.Join(" ", Regex.Split(source, @"(?<!^)(?=[A-Z])"));
        }

        /// <summary>
        /// Joins each float's own ToString, so the components are not rounded to Vector3.ToString's
        /// fixed decimal format.
        /// </summary>
        public static string ToStringVerbose(this UnityEngine.Vector3 vector3)
        {
            return "(" + vector3.x + ", " + vector3.y + ", " + vector3.z + ")";
        }

        /// <summary>
        /// Wraps the action's Invoke method, so the returned delegate calls the same action.
        /// </summary>
        public static GenericDelegate<T> DelegateFromAction<T>(Action<T> action)
        {
            return new GenericDelegate<T>(action.Invoke);
        }

        /// <summary>
        /// Example: 3.14159 with 2 places uses multiplier 100, rounds 314.159 to 314 and returns
        /// 3.14; the multiplier is an int, so numDecimalPlaces must stay small enough for 10 to
        /// that power to fit.
        /// </summary>
        public static float RoundToDecimalPlaces(float number, int numDecimalPlaces)
        {
            int decimalMultiplier = (int)Mathf.Pow(10, numDecimalPlaces);
            return (Mathf.Round(number * decimalMultiplier) / decimalMultiplier);
        }

        /// <summary>
        /// Moves the value to toKey and overwrites any value already there; the first read throws
        /// on a Dictionary if fromKey is missing.
        /// </summary>
        public static void ReplaceKey<TKey, TValue>(this IDictionary<TKey, TValue> dic, TKey fromKey, TKey toKey)
        {
            TValue value = dic[fromKey];
            dic.Remove(fromKey);
            dic[toKey] = value;
        }

        /// <summary>
        /// newIndex refers to positions after the removal. Example: moving 0 to 2 in [a,b,c]
        /// removes a to give [b,c], then inserts it to give [b,c,a].
        /// </summary>
        public static void ReorderEntry(this IList list, int oldIndex, int newIndex)
        {
            object val = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, val);
        }

        /// <summary>
        /// Runs eagerly over the whole sequence and calls the action once per element.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (T element in source)
            {
                action(element);
            }
        }

        /// <summary>
        /// Any stops at the first element, so non-empty sequences are not fully enumerated.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Returns the member name from a lambda such as x =&gt; x.Name; a body that is not a plain
        /// member access, such as a method call or a boxing conversion, fails the cast.
        /// </summary>
        public static string GetMemberName<T, TValue>(Expression<Func<T, TValue>> memberAccess)
        {
            return ((MemberExpression)memberAccess.Body).Member.Name;
        }

        /// <summary>
        /// Looks only at attributes declared on the type itself (inherit is false) and throws when
        /// none is present.
        /// </summary>
        public static T GetSingleAttribute<T>(this Type type) where T : Attribute
        {
            return type.GetCustomAttributes(typeof(T), false)[0] as T;
        }

        /// <summary>
        /// Same lookup as GetSingleAttribute, but gives null instead of throwing when the attribute
        /// is missing.
        /// </summary>
        public static T GetSingleAttributeIfDefined<T>(this Type type) where T : Attribute
        {
            object[] attributes = type.GetCustomAttributes(typeof(T), false);
            if (attributes.Length > 0)
            {
                return attributes[0] as T;
            }

            return null;
        }

        /// <summary>
        /// Accepts a component, GameObject or transform and returns the nearest transform, starting
        /// with the object itself, whose tag equals any of the given tags; null when no ancestor
        /// matches.
        /// </summary>
        public static Transform GetParentWithTag(this UnityEngine.Object obj, params string[] tags)
        {
            Transform parent;
            if (obj is Component)
            {
                parent = (obj as Component).transform;
            }
            else if (obj is GameObject)
            {
                parent = (obj as GameObject).transform;
            }
            else if (obj is Transform)
            {
                parent = (obj as Transform);
            }
            else
            {
                throw new ArgumentException("Attempting to find parent with tag, but invalid object was passed.");
            }

            if (tags.Any(tag => tag == parent.tag))
            {
                return parent;
            }
            while (parent.parent != null)
            {
                parent = parent.parent;
                if (tags.Any(tag => tag == parent.tag))
                {
                    return parent;
                }
            }
            return null;
        }

        /// <summary>
        /// True when obj's own transform is parent or when parent appears anywhere above it in the
        /// hierarchy.
        /// </summary>
        public static bool HasParent(this UnityEngine.Object obj, Transform parent)
        {
            Transform currentParent;
            if (obj is Component)
            {
                currentParent = (obj as Component).transform;
            }
            else if (obj is GameObject)
            {
                currentParent = (obj as GameObject).transform;
            }
            else if (obj is Transform)
            {
                currentParent = (obj as Transform);
            }
            else
            {
                throw new ArgumentException("Attempting to find parent, but invalid object was passed.");
            }

            if (currentParent == parent)
            {
                return true;
            }
            while (currentParent.parent != null)
            {
                if (currentParent.parent == parent)
                {
                    return true;
                }
                currentParent = currentParent.parent;
            }
            return false;
        }

        /// <summary>
        /// Sets a uniform local scale, replacing any non-uniform scale already there.
        /// </summary>
        public static void Scale(this Transform t, float scale)
        {
            t.localScale = Vector3.one * scale;
        }

        /// <summary>
        /// Given a ToggleType and the current value, gets the toggle target for the type.  ToggleType.SetOn is interpreted as 'true' and ToggleType.SetOff is interpreted
        /// as 'false'.  ToggleType.Toggle will take the opposite of currentValue.
        /// </summary>
        /// <param name="toggleType"></param>
        /// <param name="currentValue"></param>
        /// <returns></returns>
        public static bool GetToggleTarget(JalvirelAction.ToggleType toggleType, bool currentValue)
        {
            // Any value other than SetOn or SetOff falls through to toggling.
            switch (toggleType)
            {
                case JalvirelAction.ToggleType.SetOn:
                    return true;
                case JalvirelAction.ToggleType.SetOff:
                    return false;
                case JalvirelAction.ToggleType.Toggle:
                default:
                    return !currentValue;
            }
        }

        /// <summary>
        /// Only the explicit True and False values override; every other value returns
        /// defaultValue.
        /// </summary>
        public static bool ValueOrDefault(this BoolOrDefault boolOrDefault, bool defaultValue)
        {
            if (boolOrDefault == BoolOrDefault.True)
            {
                return true;
            }
            else if (boolOrDefault == BoolOrDefault.False)
            {
                return false;
            }

            return defaultValue;
        }

        /// <summary>
        /// Converts a screen position into the rect's normalized space, where (0,0) is the rect's
        /// min corner and (1,1) its max corner; returns false with a zero fraction when the point
        /// cannot be projected onto the rect's plane.
        /// </summary>
        public static bool ScreenPositionToFraction(this RectTransform rectTransform, Vector2 screenPosition, Camera camera, out Vector2 fraction)
        {
            Vector2 localCursor;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition, camera, out localCursor) == false)
            {
                fraction = Vector2.zero;
                return false;
            }

            var rect = rectTransform.rect;
            // Example: a rect from (-50,-50) sized 100×100 with local point (0,25) gives a
            // fraction of (0.5, 0.75).
            fraction = Rect.PointToNormalized(rect, localCursor);
            return true;
        }

        /// <summary>
        /// Hue is wrapped by Frac rather than clamped, so 1.25 behaves like 0.25; saturation and
        /// value are clamped to 0 through 1.
        /// </summary>
        public static Color HSV2RGB(Vector3 hsv)
        {
            //HSL.x: Hue [0,1]
            //HSL.y: Saturation [0,1]
            //HSL.z: Value [0,1]
            //return: [0,1]
            hsv = new Vector3(hsv.x, Mathf.Clamp01(hsv.y), Mathf.Clamp01(hsv.z));

            Vector4 K = new Vector4(1.0f, 2.0f / 3, 1.0f / 3, 3.0f);
            // Example for hue 0: the three terms are |0·6−3|=3, |(2/3)·6−3|=1 and |(1/3)·6−3|=1,
            // giving p = (3,1,1).
            Vector3 p = new Vector3(Mathf.Abs(Frac(hsv.x + K.x) * 6 - K.w), Mathf.Abs(Frac(hsv.x + K.y) * 6 - K.w), Mathf.Abs(Frac(hsv.x + K.z) * 6 - K.w));
            // Continuing the example, p minus one clamped gives pure red, lerped from white by
            // saturation 1 and multiplied by value 1.
            return hsv.z * Color.Lerp(Color.white, ToColor(ClampVector01(p - Vector3.one)), hsv.y);
        }

        /// <summary>
        /// Keeps the fractional part in [0,1) even for negatives: -0.25 gives 0.75.
        /// </summary>
        public static float Frac(float v)
        {
            return v - Mathf.Floor(v);
        }

        public static Vector3 ClampVector01(Vector3 vector)
        {
            return new Vector3(Mathf.Clamp01(vector.x), Mathf.Clamp01(vector.y), Mathf.Clamp01(vector.z));
        }

        public static Color ToColor(this Vector3 vector)
        {
            return new Color(vector.x, vector.y, vector.z);
        }

        /// <summary>
        /// Bit-flag test: e=5 (binary 101) contains 4, but not 6; a zero value always returns
        /// false.
        /// </summary>
        public static bool ContainsValue<T>(this T e, T value) where T : struct, IComparable, IFormattable, IConvertible
        {
            int valueAsInt = Convert.ToInt32(value);
            if (valueAsInt == 0)
            {
                return false;
            }

            return (Convert.ToInt32(e) & valueAsInt) == valueAsInt;
        }

        public static T ParseToEnum<T>(string value) where T : struct, IComparable, IFormattable, IConvertible
        {
            // Throws for names not defined in the enum; matching is case-sensitive.
            return (T)Enum.Parse(typeof(T), value);
        }

        /// <summary>
        /// Produces uppercase RRGGBBAA, e.g. Color32(255,128,0,255) gives "FF8000FF".
        /// </summary>
        public static string ColorToHex(Color32 color)
        {
            string hex = color.r.ToString("X2") + color.g.ToString("X2") + color.b.ToString("X2") + color.a.ToString("X2");
            return hex;
        }

        /// <summary>
        /// Expects at least eight hex digits in RRGGBBAA order; null gives white, while shorter
        /// strings throw.
        /// </summary>
        public static Color HexToColor(string hexString)
        {
            if (hexString == null)
            {
                return Color.white;
            }

            byte r = byte.Parse(hexString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber);
            byte g = byte.Parse(hexString.Substring(2, 2), System.Globalization.NumberStyles.HexNumber);
            byte b = byte.Parse(hexString.Substring(4, 2), System.Globalization.NumberStyles.HexNumber);
            byte a = byte.Parse(hexString.Substring(6, 2), System.Globalization.NumberStyles.HexNumber);
            return new Color32(r, g, b, a);
        }

        /// <summary>
        /// Writes the float's four bytes in BitConverter's machine order, e.g. 1.0f gives
        /// "0000803F" on a little-endian machine.
        /// </summary>
        public static string FloatToHex(float value)
        {
            byte[] bytes = System.BitConverter.GetBytes(value);
            string hex = bytes[0].ToString("X2") + bytes[1].ToString("X2") + bytes[2].ToString("X2") + bytes[3].ToString("X2");
            return hex;
        }

        /// <summary>
        /// Reverses FloatToHex using the same byte order, so a string written on one machine
        /// decodes correctly only where BitConverter's byte order matches.
        /// </summary>
        public static float HexToFloat(string hexString)
        {
            byte[] floatBytes = new byte[] { byte.Parse(hexString.Substring(0, 2), System.Globalization.NumberStyles.HexNumber),
                byte.Parse(hexString.Substring(2, 2), System.Globalization.NumberStyles.HexNumber), byte.Parse(hexString.Substring(4, 2), System.Globalization.NumberStyles.HexNumber),
            byte.Parse(hexString.Substring(6, 2), System.Globalization.NumberStyles.HexNumber)};
            return System.BitConverter.ToSingle(floatBytes, 0);
        }

        /// <summary>
        /// Accepts double, float or int; other types log an error and yield 0, and a null argument
        /// reaches GetType.
        /// </summary>
        public static float ObjectToFloat(object obj)
        {
            if (obj is double)
            {
                return (float)((double)obj);
            }
            else if (obj is float)
            {
                return (float)obj;
            }
            else if (obj is int)
            {
                return (int)obj;
            }

            Debug.LogError("Couldn't convert object to a float: " + obj.GetType());
            return 0;
        }

        /// <summary>
        /// Clamps an angle into an arc that may cross 0/360. The arc is rotated so its midpoint
        /// sits at 180, the angle is wrapped to 0–360 and clamped, then rotated back. Example: min
        /// -30 and max 30 give offset 180; angle 350 becomes 530, then 170, stays in [150,210], and
        /// returns -10.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            while (max < min) max += 360;

            float halfWay = (min + max) / 2.0f;
            float halfRange = (max - min) / 2.0f;
            float offset = 180 - halfWay;

            angle += offset;

            while (angle < 0) angle += 360;
            while (angle > 360) angle -= 360;

            angle = Mathf.Clamp(angle, 180 - halfRange, 180 + halfRange);
            angle -= offset;

            return angle;
        }

        /// <summary>
        /// The layer is in the mask when setting its bit changes nothing.
        /// </summary>
        public static bool ContainsLayer(this LayerMask layermask, int layer)
        {
            return layermask == (layermask | (1 << layer));
        }

        /// <summary>
        /// Applies scale, then rotation, then translation from the stored world values.
        /// </summary>
        public static Vector3 TransformPointLocalToWorld(Vector3 localPoint, TransformValues relativeToTransform)
        {
            return relativeToTransform.worldPosition + relativeToTransform.worldRotation * Vector3.Scale(relativeToTransform.lossyScale, localPoint);
        }

        /// <summary>
        /// Undoes the local-to-world steps in reverse order; a zero lossy scale component divides
        /// by zero.
        /// </summary>
        public static Vector3 TransformPointWorldToLocal(Vector3 worldPoint, TransformValues relativeToTransform)
        {
            Vector3 localScale = relativeToTransform.lossyScale;
            return Vector3.Scale(new Vector3(1f / localScale.x, 1f / localScale.y, 1f / localScale.z), Quaternion.Inverse(relativeToTransform.worldRotation) * (worldPoint - relativeToTransform.worldPosition));
        }

        /// <summary>
        /// This class exists to cache the results of find object calls so that we can share the results of a call with every object if it happens each
        /// frame.  Normally, objects perform find calls every Awake, which doesn't work when the overwhelming majority of our objects are pooled (will only
        /// Awake once). This also fixes a problem where Resources.FindObjectsOfTypeAll will return objects from a previous load (scene or additive), which
        /// causes issues if we've Destroyed that object (we can't access it).  How often do find calls happen? On Awake, so the frame they happen is an easy
        /// way to track when the last time we asked.
        /// </summary>
        private static class FindObjectsCaching
        {
            /// <summary>
            /// Starting at -1 means the first HasCached call, on frame 0 or later, always clears
            /// the cache.
            /// </summary>
            private static int lastCheckedFrame = -1;
            /// <summary>
            /// Maps each searched type to its per-type tag, layer and group lists.
            /// </summary>
            private static Dictionary<Type, CachedObjects> cachedObjects = new Dictionary<Type, CachedObjects>();

            /// <summary>
            /// Non-generic base so lists for different T can share one dictionary.
            /// </summary>
            private abstract class CachedObjects
            {
                protected CachedObjects() { }
            }

            private class CachedObjects<T> : CachedObjects
            {
                public Dictionary<string, List<T>> objectsByTag = new Dictionary<string, List<T>>();
                public Dictionary<int, List<T>> objectsByLayer = new Dictionary<int, List<T>>();
                public Dictionary<Group, List<T>> objectsByGroup = new Dictionary<Group, List<T>>();
            }

            /// <summary>
            /// Clearing happens only here, so Get and Set rely on a HasCached call earlier in the
            /// same frame.
            /// </summary>
            public static bool HasCached<T>(int layer)
            {
                //Check the frame count and reset our cached objects if we're on a new frame
                if (lastCheckedFrame != Time.frameCount)
                {
                    cachedObjects = new Dictionary<Type, CachedObjects>();
                    lastCheckedFrame = Time.frameCount;
                }

                return (cachedObjects.ContainsKey(typeof(T)) && (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByLayer.ContainsKey(layer));
            }

            public static bool HasCached<T>(string tag)
            {
                //Check the frame count and reset our cached objects if we're on a new frame
                if (lastCheckedFrame != Time.frameCount)
                {
                    cachedObjects = new Dictionary<Type, CachedObjects>();
                    lastCheckedFrame = Time.frameCount;
                }

                return (cachedObjects.ContainsKey(typeof(T)) && (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByTag.ContainsKey(tag));
            }

            public static bool HasCached<T>(Group group)
            {
                //Check the frame count and reset our cached objects if we're on a new frame
                if (lastCheckedFrame != Time.frameCount)
                {
                    cachedObjects = new Dictionary<Type, CachedObjects>();
                    lastCheckedFrame = Time.frameCount;
                }

                return (cachedObjects.ContainsKey(typeof(T)) && (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByGroup.ContainsKey(group));
            }

            public static List<T> Get<T>(int layer)
            {
                // Throws if the type or layer was never Set this frame.
                return (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByLayer[layer];
            }

            /// <summary>
            /// Replaces any list already stored for this layer.
            /// </summary>
            public static void Set<T>(int layer, List<T> objects)
            {
                if (!cachedObjects.ContainsKey(typeof(T)))
                {
                    cachedObjects.Add(typeof(T), new CachedObjects<T>());
                }

                (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByLayer[layer] = objects;
            }

            public static List<T> Get<T>(string tag)
            {
                return (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByTag[tag];
            }

            public static void Set<T>(string tag, List<T> objects)
            {
                if (!cachedObjects.ContainsKey(typeof(T)))
                {
                    cachedObjects.Add(typeof(T), new CachedObjects<T>());
                }

                (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByTag[tag] = objects;
            }

            public static List<T> Get<T>(Group group)
            {
                return (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByGroup[group];
            }

            public static void Set<T>(Group group, List<T> objects)
            {
                if (!cachedObjects.ContainsKey(typeof(T)))
                {
                    cachedObjects.Add(typeof(T), new CachedObjects<T>());
                }

                (cachedObjects[typeof(T)] as CachedObjects<T>).objectsByGroup[group] = objects;
            }
        }
    }
}
