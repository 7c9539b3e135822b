using Jalvirel.Serialization;
using System.Collections;
using UnityEngine;

namespace Jalvirel
{
    /// <summary>
    /// This class wraps up some functions for working with GameObjects.  It is being used to speed up
    /// development time by not requiring searching multiple classes for game object functionality.
    /// </summary>
    public static class JalvirelGameObject
    {

        public static void Destroy(GameObject go, float delay = 0.0f)
        {
            if (delay > 0.0f)
            {
                // The Task is started by its constructor here and is not kept; the wait runs as a
                // coroutine.
                new Task(WaitThenDestroy(go, delay));
            }
            else if (go != null && go.Equals(null) == false)
            {
                // The object's id is dropped from the serialization records before destruction so
                // they do not point at a removed object.
                SerializationUtils.RemoveDestroyedGOFromGatheredIds(go);
                UnityEngine.Object.Destroy(go);
            }
        }

        private static IEnumerator WaitThenDestroy(GameObject go, float delay)
        {
            // go.name is read before any null check, so a null object throws here.
            Debug.Log("Destroying Object: " + go.name + " Delay: " + delay);
            yield return new WaitForSeconds(delay);

            // The object may have been destroyed during the wait, so it is checked again.
            if (go != null && go.Equals(null) == false)
            {
                SerializationUtils.RemoveDestroyedGOFromGatheredIds(go);
                UnityEngine.Object.Destroy(go);
            }
        }
    }
}
