using System.Collections.Generic;

namespace Jalvirel.Serialization
{
    /// <summary>
    /// Lets an action say whether its current state is already serialized and hand back the state
    /// of every target it affects.
    /// </summary>
    internal interface ISerializableAction
    {
        /// <summary>
        ///  Have we already been serialized with our currentstate?
        /// </summary>
        bool IsSerialized { get; }

        /// <summary>
        /// Retrieve the current states for every item and property of items that we will affect.
        /// </summary>
        /// <returns>A collection of every affected item with all its property states</returns>
        IEnumerable<ItemState> GetCurrentStateOfAllTargets();
    }
}
