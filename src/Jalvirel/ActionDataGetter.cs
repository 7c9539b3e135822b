/*
 * Builds a catalogue of the public instance fields of JalvirelAction whose types derive from
 * JalvirelBaseActionType, once per run, from a static constructor. The catalogue is kept as two
 * parallel lists of types and display names, plus maps from type and from display name to the
 * field. A display name starts from the type name passed through Utils.SplitCamelCase and can be
 * replaced and moved by ActionDisplayNameAttribute. Each instance wraps one JalvirelAction and
 * reads, creates or replaces its action-type field values by reflection. The Get*Tuple lookups
 * hand out ActionDataTuple views keyed by index, type or name, and fall back to entry 0 on a miss.
 */
using System;
using System.Collections.Generic;
using Jalvirel.Serialization;
using System.Linq;
using System.Reflection;

namespace Jalvirel
{
    /// <summary>
    /// Catalogue of the action-type fields on JalvirelAction, built once by reflection, plus
    /// per-instance access to one action's field values.
    /// </summary>
    public class ActionDataGetter
    {
        JalvirelAction action;

        static Dictionary<Type, FieldInfo> actionMetadataByType = null;
        static Dictionary<string, FieldInfo> actionMetadataByNiceName = null;

        /// <summary>
        /// actionTypes and actionNiceNames are parallel: index i of each describes the same
        /// catalogue entry. Add appends to both, and reorders move both with the same indices,
        /// which every index-based lookup relies on.
        /// </summary>
        static List<Type> actionTypes = new List<Type>();
        static List<string> actionNiceNames = new List<string>();

        static ActionDataGetter()
        {
            // Runs once, before the class is first used, so every instance and static accessor
            // sees a filled catalogue.
            CacheReflectionMetadata();
        }

        /// <summary>
        /// Holds the action whose fields the indexers and setters read and write; the catalogue
        /// itself is static and shared.
        /// </summary>
        public ActionDataGetter(JalvirelAction action)
        {
            this.action = action;

            if(actionMetadataByType == null)
            {
                UnityEngine.Debug.LogError("Error in Jalvirel Actions Database");
                return;
            }
        }

        /// <summary>
        /// Every public instance field of JalvirelAction whose type derives from
        /// JalvirelBaseActionType becomes one catalogue entry. If two fields share a type, the later
        /// field wins in the type map, but the type is still listed twice.
        /// </summary>
        static void CacheReflectionMetadata()
        {
            // Only types strictly derived from JalvirelBaseActionType count. A field declared as
            // the base type itself is skipped, because IsSubclassOf is false for a type compared
            // with itself.
            FieldInfo[] actionFields = typeof(JalvirelAction)
                .GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(field => { return field.FieldType.IsSubclassOf(typeof (JalvirelBaseActionType)); })
                .ToArray();

            actionMetadataByType = new Dictionary<Type, FieldInfo>();

            for(int i = 0; i < actionFields.Length; i++)
            {
                JalvirelDebug.LogVerbose("Adding action type to database: " + actionFields[i].Name);
                Add(actionFields[i]);
            }
            // Display names are settled and reordered before the name map is built, so the map
            // sees the final names.
            GatherActionNiceNames();
            actionMetadataByNiceName = new Dictionary<string, FieldInfo>();
            for(int i = 0; i < actionTypes.Count; i++)
            {
                // Pairs each name with its type by shared index, which still holds after
                // reordering because both lists were moved together.
                actionMetadataByNiceName[ActionNiceNames[i]] = actionMetadataByType[actionTypes[i]];
            }
        }


        static void Add(Type type, string niceName, FieldInfo metadata)
        {
            actionMetadataByType[type] = metadata;
            actionTypes.Add(type);
            actionNiceNames.Add(niceName);
        }
        public static void Add(FieldInfo metadata)
        {
            // The starting display name comes from the field's type name, not from the field name.
            Add(metadata.FieldType, Utils.SplitCamelCase(metadata.FieldType.Name), metadata);
        }
        public static void GatherActionNiceNames()
        {
          List<Type> actionsWithNiceNameAttributes = new List<Type>();
          Dictionary<Type, ActionDisplayNameAttribute> customDisplayNames = new Dictionary<Type, ActionDisplayNameAttribute>();

          for(int i = 0; i < actionTypes.Count; i++)
          {
            // With inherit set to false, only an attribute declared on the type itself is read, so
            // a subclass does not take its base type's display name.
            var attributes = actionTypes[i].GetCustomAttributes(typeof(ActionDisplayNameAttribute), false);
            if(attributes.Length > 0)
            {
              actionsWithNiceNameAttributes.Add(actionTypes[i]);
              customDisplayNames.Add(actionTypes[i], attributes[0] as ActionDisplayNameAttribute);
            }
          }
          var orderedActionsWithNiceNameAttributes = actionsWithNiceNameAttributes.OrderBy(a=> { return customDisplayNames[a].OrderOverride;} );


          // Entries are handled in catalogue order, and each one's index is looked up again with
          // IndexOf because earlier reorders may have shifted it.
          foreach(var actionType in actionsWithNiceNameAttributes)
          {
            var customDisplayName = customDisplayNames[actionType];
            int indexInActions = actionTypes.IndexOf(actionType);
            actionNiceNames[indexInActions] = customDisplayName.DisplayName;
            // An OrderOverride of -1 or lower leaves the entry where it is. Otherwise names and
            // types get the same indices, so the two lists stay aligned.
            if(customDisplayName.OrderOverride > -1)
            {
              Utils.ReorderEntry(actionNiceNames, indexInActions, customDisplayName.OrderOverride);
              Utils.ReorderEntry(actionTypes, indexInActions, customDisplayName.OrderOverride);
            }
          }
        }


        public static IList<Type> ActionTypes
        {
            // Read-only wrappers over the live lists: callers see later changes but cannot alter
            // the order.
            get { return actionTypes.AsReadOnly(); }
        }

        public static IList<string> ActionNiceNames
        {
            get { return actionNiceNames.AsReadOnly(); }
        }
        /// <summary>
        /// An out-of-range index is logged and replaced by 0, so the caller gets the first
        /// catalogue entry instead of an exception.
        /// </summary>
        public ActionDataTuple GetTupleByIndex(int index)
        {
            if(index >= actionNiceNames.Count || index >= actionTypes.Count || index < 0)
            {
                JalvirelDebug.LogError("Invalid action database request for index " + index);
                index = 0;
            }
            Type key = actionTypes[index];
            return new ActionDataTuple(this, key, actionNiceNames[index]);
        }
        public ActionDataTuple GetTupleByType(Type key)
        {
            // IndexOf returns -1 for an uncatalogued type, which takes the fallback to the first
            // entry.
            int index = actionTypes.IndexOf(key);
            if(index >= actionNiceNames.Count || index < 0)
            {
                JalvirelDebug.LogError("Invalid action database request for key " + key);
                key = actionTypes[0];
                index = 0;
            }
            return new ActionDataTuple(this, key, actionNiceNames[index]);
        }
        public ActionDataTuple GetTupleByName(string key)
        {
            // Example: a key that matches no current display name, but is the oldName of a
            // ClassFormerlySerializedAsAttribute on the type at index 4, resolves to index 4, and
            // the tuple carries that entry's current name.
            int index = actionNiceNames.IndexOf(key);
            // handle old names that may have since changed
            if(index >= actionTypes.Count || index < 0)
            {
                for(int i = 0; i < actionTypes.Count; i++)
                {
                    if(actionTypes[i].GetCustomAttributes(typeof(ClassFormerlySerializedAsAttribute), false)
                        .Any(att => { return (att as ClassFormerlySerializedAsAttribute).oldName == key; }))
                    {
                        JalvirelDebug.LogVerbose("Noted name change of action " + actionNiceNames[i] + " (formerly " + key + ")");
                        index = i;
                        key = actionNiceNames[i];
                        break;
                    }
                }
            }
            // If the former-name search also fails, the miss is logged and entry 0 is used with
            // its name.
            if(index >= actionTypes.Count || index < 0)
            {
                JalvirelDebug.LogError("Invalid action database request for key " + key);
                key = actionNiceNames[0];
                index = 0;
            }
            return new ActionDataTuple(this, actionTypes[index], key);
        }
        public bool ActionHasData(Type type)
        {
            // Goes through the type indexer, so an uncatalogued type throws KeyNotFoundException
            // instead of returning false.
            return this[type] != null;

        }



        /// <summary>
        /// Fills an empty field with a new instance made by the type's parameterless constructor; a
        /// value already there is left alone.
        /// </summary>
        public void EnsureActionHasData(Type type)
        {
            if(!ActionHasData(type))
            {
                FieldInfo metadata = actionMetadataByType[type];
                metadata.SetValue(action, System.Activator.CreateInstance(type));
            }
        }

        /// <summary>
        /// Reads the field from the wrapped action; the as cast yields null when the field is
        /// unset.
        /// </summary>
        public JalvirelBaseActionType this[Type key]
        {
            get {
                FieldInfo metadata = actionMetadataByType[key];
                return metadata.GetValue(action) as JalvirelBaseActionType; }
        }
        // relies on niceNames being the same across both tables
        public JalvirelBaseActionType this[string key]
        {
            get {
                FieldInfo metadata = actionMetadataByNiceName[key];
                return metadata.GetValue(action) as JalvirelBaseActionType; }
        }

        /// <summary>
        /// The index follows the catalogue's current display order, after any OrderOverride moves.
        /// </summary>
        public JalvirelBaseActionType GetDataByIndex(int index)
        {
            return this[actionTypes[index]];
        }

        /// <summary>
        /// Logs which index failed before rethrowing, for example an ArgumentOutOfRangeException
        /// for an index past the end.
        /// </summary>
        public Type GetTypeByIndex(int index)
        {
            try
            {
                return actionTypes[index];
            }
            catch(Exception ex)
            {
                UnityEngine.Debug.Log("Exception with " + index);
                throw ex;
            }
        }

        public FieldInfo GetMetadataByType<T>()
            where T : JalvirelBaseActionType
        {
            return actionMetadataByType[typeof(T)];
        }

        public FieldInfo GetMetadataByType(Type actionType)
        {
            return actionMetadataByType[actionType];
        }

        /// <summary>
        /// Chooses the field by the value's runtime type, so the value must be exactly a catalogued
        /// type. A subclass of one throws KeyNotFoundException, and a null value throws on GetType.
        /// </summary>
        public void SetData(JalvirelBaseActionType actionData)
        {
            actionMetadataByType[actionData.GetType()].SetValue(action, actionData);
        }
    }
}
