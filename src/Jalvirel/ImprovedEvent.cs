/*
 * Keeps ordered listener lists for events with zero to three arguments. Each class stores one
 * combined delegate per integer order slot. Register adds a listener to its slot, Unregister
 * strips it from every slot, and Invoke walks the slots in ascending key order, calling each
 * slot's delegates in the order they were added. The generic versions also accept parameterless
 * listeners by wrapping each one in a cached adapter that drops the arguments, so the same wrapper
 * can later be found and removed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalvirel
{
    public class ImprovedEvent
    {
        /// <summary>
        /// Maps an order value to the combined delegate for that slot; a slot emptied by Unregister
        /// keeps its key with a null value.
        /// </summary>
        Dictionary<int, GenericDelegate> callbacks = new Dictionary<int, GenericDelegate>();

        public ImprovedEvent() { }

        public void Register(GenericDelegate listener, int orderOverride = 0)
        {
            if (callbacks.ContainsKey(orderOverride))
            {
                // Removing before adding keeps a listener from being listed twice in one slot and
                // moves it to the end of that slot's call order. If it was the only entry, the
                // removal yields null and the addition restores it. A listener already registered
                // in another slot stays there as well.
                callbacks[orderOverride] = callbacks[orderOverride] - listener;
                callbacks[orderOverride] = callbacks[orderOverride] + listener;
            }
            else
            {
                callbacks[orderOverride] = listener;
            }
        }

        public void Unregister(GenericDelegate listener)
        {
            // Keys are copied to an array first because the loop assigns into the dictionary while
            // going through them.
            foreach (int key in callbacks.Keys.ToArray())
            {
                callbacks[key] = callbacks[key] - listener;
            }
        }

        public void Invoke()
        {
            // Slots run in ascending key order, so with keys 5, -1 and 0 the order is -1, 0, 5; an
            // exception from any listener propagates and the remaining listeners are not called.
            foreach (int key in callbacks.Keys.OrderBy(index => index))
            {
                // Needed because Unregister can leave a key mapped to null.
                if (callbacks[key] != null)
                    callbacks[key]();
            }
        }
    }

    public class ImprovedEvent<T>
    {
        /// <summary>
        /// Caches the argument-dropping wrapper made for each parameterless listener, keyed by
        /// delegate equality, so Unregister can pass the exact wrapper that was registered; a
        /// freshly built lambda would not compare equal and nothing would be removed.
        /// </summary>
        Dictionary<GenericDelegate, GenericDelegate<T>> simplifiedCallbacks = new Dictionary<GenericDelegate, GenericDelegate<T>>();
        Dictionary<int, GenericDelegate<T>> callbacks = new Dictionary<int, GenericDelegate<T>>();

        public ImprovedEvent() { }

        public void Register(GenericDelegate<T> listener, int orderOverride = 0)
        {
            if (callbacks.ContainsKey(orderOverride))
            {
                callbacks[orderOverride] = callbacks[orderOverride] - listener;
                callbacks[orderOverride] = callbacks[orderOverride] + listener;
            }
            else
            {
                callbacks[orderOverride] = listener;
            }
        }

        public void Unregister(GenericDelegate<T> listener)
        {
            foreach (int key in callbacks.Keys.ToArray())
            {
                callbacks[key] = callbacks[key] - listener;
            }
        }

        public void Register(GenericDelegate listener, int orderOverride = 0)
        {
            GenericDelegate<T> simplifiedCallback;
            // A listener seen before reuses its wrapper; the cache entry is kept after Unregister,
            // so registering the same listener again finds it.
            if (simplifiedCallbacks.ContainsKey(listener))
            {
                simplifiedCallback = simplifiedCallbacks[listener];
            }
            else
            {
                simplifiedCallback = ((T value) => { listener(); });
                simplifiedCallbacks.Add(listener, simplifiedCallback);
            }
            Register(simplifiedCallback, orderOverride);
        }

        public void Unregister(GenericDelegate listener)
        {
            GenericDelegate<T> simplifiedCallback;
            // A parameterless listener never registered here has no wrapper, so the call does
            // nothing.
            if (simplifiedCallbacks.TryGetValue(listener, out simplifiedCallback))
            {
                Unregister(simplifiedCallback);
            }
        }

        public void Invoke(T value)
        {
            foreach (int key in callbacks.Keys.OrderBy(index => index))
            {
                // Every listener in a slot receives the same value, including wrapped
                // parameterless ones, which ignore it.
                if (callbacks[key] != null)
                    callbacks[key](value);
            }
        }
    }

    public class ImprovedEvent<T, U>
    {
        /// <summary>
        /// Same wrapper cache as the one-argument version, with wrappers that take and ignore two
        /// values.
        /// </summary>
        Dictionary<GenericDelegate, GenericDelegate<T, U>> simplifiedCallbacks = new Dictionary<GenericDelegate, GenericDelegate<T, U>>();
        Dictionary<int, GenericDelegate<T, U>> callbacks = new Dictionary<int, GenericDelegate<T, U>>();

        public ImprovedEvent() { }

        public void Register(GenericDelegate<T, U> listener, int orderOverride = 0)
        {
            if (callbacks.ContainsKey(orderOverride))
            {
                callbacks[orderOverride] = callbacks[orderOverride] - listener;
                callbacks[orderOverride] = callbacks[orderOverride] + listener;
            }
            else
            {
                callbacks[orderOverride] = listener;
            }
        }

        public void Unregister(GenericDelegate<T, U> listener)
        {
            foreach (int key in callbacks.Keys.ToArray())
            {
                callbacks[key] = callbacks[key] - listener;
            }
        }

        public void Register(GenericDelegate listener, int orderOverride = 0)
        {
            GenericDelegate<T, U> simplifiedCallback;
            if (simplifiedCallbacks.ContainsKey(listener))
            {
                simplifiedCallback = simplifiedCallbacks[listener];
            }
            else
            {
                // The lambda captures listener, so each distinct listener gets its own wrapper
                // instance.
                simplifiedCallback = ((T val1, U val2) => { listener(); });
                simplifiedCallbacks.Add(listener, simplifiedCallback);
            }
            Register(simplifiedCallback, orderOverride);
        }

        public void Unregister(GenericDelegate listener)
        {
            GenericDelegate<T, U> simplifiedCallback;
            if (simplifiedCallbacks.TryGetValue(listener, out simplifiedCallback))
            {
                Unregister(simplifiedCallback);
            }
        }

        public void Invoke(T value1, U value2)
        {
            // Same ordering as the other Invoke methods: ascending keys, then registration order
            // within a slot.
            foreach (int key in callbacks.Keys.OrderBy(index => index))
            {
                if (callbacks[key] != null)
                    callbacks[key](value1, value2);
            }
        }
    }

    public class ImprovedEvent<T, U, V>
    {
        /// <summary>
        /// Same cache again, for wrappers that take and ignore three values.
        /// </summary>
        Dictionary<GenericDelegate, GenericDelegate<T, U, V>> simplifiedCallbacks = new Dictionary<GenericDelegate, GenericDelegate<T, U, V>>();
        Dictionary<int, GenericDelegate<T, U, V>> callbacks = new Dictionary<int, GenericDelegate<T, U, V>>();

        public ImprovedEvent() { }

        public void Register(GenericDelegate<T, U, V> listener, int orderOverride = 0)
        {
            if (callbacks.ContainsKey(orderOverride))
            {
                callbacks[orderOverride] = callbacks[orderOverride] - listener;
                callbacks[orderOverride] = callbacks[orderOverride] + listener;
            }
            else
            {
                callbacks[orderOverride] = listener;
            }
        }

        public void Unregister(GenericDelegate<T, U, V> listener)
        {
            foreach (int key in callbacks.Keys.ToArray())
            {
                callbacks[key] = callbacks[key] - listener;
            }
        }

        public void Register(GenericDelegate listener, int orderOverride = 0)
        {
            GenericDelegate<T, U, V> simplifiedCallback;
            if (simplifiedCallbacks.ContainsKey(listener))
            {
                simplifiedCallback = simplifiedCallbacks[listener];
            }
            else
            {
                simplifiedCallback = ((T val1, U val2, V val3) => { listener(); });
                simplifiedCallbacks.Add(listener, simplifiedCallback);
            }
            Register(simplifiedCallback, orderOverride);
        }

        public void Unregister(GenericDelegate listener)
        {
            GenericDelegate<T, U, V> simplifiedCallback;
            if (simplifiedCallbacks.TryGetValue(listener, out simplifiedCallback))
            {
                Unregister(simplifiedCallback);
            }
        }

        public void Invoke(T value1, U value2, V value3)
        {
            // Null slots left by Unregister are skipped here just as in the other Invoke methods.
            foreach (int key in callbacks.Keys.OrderBy(index => index))
            {
                if (callbacks[key] != null)
                    callbacks[key](value1, value2, value3);
            }
        }
    }
}
