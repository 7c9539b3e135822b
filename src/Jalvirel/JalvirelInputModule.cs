/*
 * Abstract base for an EventSystem input module that keeps a static instance of the derived type
 * and, around each processing pass, points world-space canvases at the event camera.
 * OnBeforeProcess records and reassigns each differing canvas camera; OnAfterProcess restores
 * them, so calls must pair in that order.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace Jalvirel
{
    /// <summary>
    /// Singleton module to specify that a JalvirelRaycaster is being used.
    /// </summary>
    public abstract class JalvirelInputModule<T> : BaseInputModule, ICoreSystem, IInputModule
        where T : BaseInputModule
    {
        private static T instance;

        List<KeyValuePair<Canvas, Camera>> modifiedCamerasPerCanvas;

        /// <summary>
        /// Get the currently running input module
        /// </summary>
        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    // Scene search fallback when Awake, Setup or OnBeforeProcess has not set the
                    // instance; the result can still be null.
                    instance = (T)FindObjectOfType(typeof(JalvirelInputModule<T>));
                }

                return instance;
            }
        }

        public virtual void Setup()
        {
            // Yields null if the concrete class is not T.
            instance = this as T;
        }

        protected override void Awake()
        {
            instance = this as T;

            base.Awake();
        }

        protected virtual void OnBeforeProcess(Camera eventCamera)
        {
            instance = this as T;

            Canvas[] canvases = JalvirelSceneManager.ActiveCanvases;
            // Rebuilt every pass, so only the latest pass's changes get restored.
            modifiedCamerasPerCanvas = new List<KeyValuePair<Canvas, Camera>>(canvases.Length);
            foreach (Canvas canvas in canvases)
            {
                if (canvas.renderMode == RenderMode.WorldSpace && canvas.worldCamera != eventCamera)
                {
                    // The original camera is saved before being overwritten so OnAfterProcess can
                    // put it back.
                    modifiedCamerasPerCanvas.Add(new KeyValuePair<Canvas, Camera>(canvas, canvas.worldCamera));
                    canvas.worldCamera = eventCamera;
                }
            }
        }

        protected virtual void OnAfterProcess()
        {
            // Requires a prior OnBeforeProcess call, since the list is null until then.
            foreach (KeyValuePair<Canvas, Camera> pair in modifiedCamerasPerCanvas)
                pair.Key.worldCamera = pair.Value;
        }
    }
}
