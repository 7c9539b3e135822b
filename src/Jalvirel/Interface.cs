/*
 * Finds a component on a GameObject by an interface type, which GetComponent over MonoBehaviour
 * alone cannot filter on.
 */
using UnityEngine;

namespace Jalvirel {
    /// <summary>
    /// Attempt to find the specified MonoBehaviour that implements the specified interface.
    /// </summary>
    public static class Interface
    {
        /// <summary>
        /// Searches only the components on gameObject itself, not its children or parents, and
        /// returns the first one in component order that matches.
        /// </summary>
        public static T Find<T>(GameObject gameObject, bool debug = false) where T : class
        {
            var monoBehaviours = gameObject.GetComponents<MonoBehaviour>();
            foreach (MonoBehaviour monoBehaviour in monoBehaviours)
            {
                if (debug)
                {
                    Debug.Log("Component is " + monoBehaviour.GetType().Name + ", enabled: " + monoBehaviour.isActiveAndEnabled);
                }

                // Disabled behaviours, or ones on an inactive object, are skipped even if they
                // implement T; with no match the result is null.
                if (monoBehaviour.isActiveAndEnabled && monoBehaviour is T)
                {
                    return monoBehaviour as T;
                }
            }

            return null;
        }
    }
}
