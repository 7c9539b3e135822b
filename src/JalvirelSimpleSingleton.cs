/*
 * A lazy MonoBehaviour singleton. Instance returns the cached T, otherwise finds an existing T in
 * the scene, otherwise creates a new GameObject named after T's full type name and adds T to it.
 * Once any instance is destroyed or the application quits, a static flag makes Instance return
 * null for the rest of the run.
 */
using UnityEngine;

public abstract class JalvirelSimpleSingleton<T> : MonoBehaviour where T : MonoBehaviour
{
    private static bool applicationIsQuitting = false;

    private static T _instance;
    protected JalvirelSimpleSingleton() {
    }

    public static T Instance
    {
        get
        {
            // The flag is set in OnDestroy and OnApplicationQuit and is never cleared in this
            // class, so null is returned from then on.
            if(applicationIsQuitting)
            {
                return null;
            }

            if(_instance == null)
            {
                _instance = FindObjectOfType(typeof(T)) as T;
                if(_instance == null)
                {
                    _instance = new GameObject().AddComponent<T>();
                    _instance.gameObject.name = _instance.GetType().FullName;
                }
            }

            return _instance;
        }
    }

    /// <summary>
    /// Checks without creating anything. It also reports false when an instance exists in the scene
    /// but Instance has not been read yet.
    /// </summary>
    public static bool HasInstance
    {
        get
        {
            return !IsDestroyed;
        }
    }

    public static bool IsDestroyed {  get
        {
            if(_instance == null)
                return true;
            else
                return false;
        }
    }

    protected virtual void OnDestroy()
    {

        _instance = null;
        applicationIsQuitting = true;
    }
    protected virtual void OnApplicationQuit()
    {
        _instance = null;
        applicationIsQuitting = true;
    }
}
