/*
 * Fades the screen to a solid color and back, running a callback at full cover; this is how
 * FadeToScene loads a scene behind the fade. FadeToCallback queues the callback and wraps the
 * performFade coroutine in a Task. performFade attaches a JalvirelCameraFader to each camera, and
 * the fader's OnPostRender calls DrawQuad to paint a quad in the shared fadeColor. The coroutine
 * raises the alpha from 0 to 1 over fadeTime seconds, invokes and clears the callback, then lowers
 * the alpha back to 0. activeFades counts overlapping runs, and only the last run to finish
 * removes the faders and clears FadeTask.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using Jalvirel.Serialization;
using UnityEngine.SceneManagement;


namespace Jalvirel
{
    class JalvirelCameraFader : JalvirelComponent
    {
        /// <summary>
        /// Draws after the camera has rendered, so the quad covers the finished frame.
        /// </summary>
        void OnPostRender()
        {
            JalvirelScreenFadeManager.DrawQuad();
        }
    }
    static public class JalvirelScreenFadeManager
    {
        static Material fadeMaterial;
        static List<JalvirelCameraFader> cameraFaders;  // All cameras that need to fade
        static Color fadeColor = new Color(0, 0, 0, 0);
        /// <summary>
        /// Callbacks are combined with +=, so every callback added before the peak runs together
        /// there, and the whole chain is then cleared.
        /// </summary>
        static GenericDelegate callback = null;
        static Task FadeTask;  // Fading routine object
        static int activeFades = 0;  // Number of fade routines currently running

        static public bool isFading
        {
            get
            {
                return FadeTask != null;
            }
        }
        // Main fade function, called to fade a camera, starting with alpha 0, fading to 1, then back to 0
        static public void FadeToScene(int sceneToLoad, float fadeTime)
        {
            FadeToCallback(() => { SceneManager.LoadScene(sceneToLoad); }, fadeTime);

        }
        static public void FadeToScene(string sceneToLoad, float fadeTime)
        {
            FadeToCallback(() => { SceneManager.LoadScene(sceneToLoad); }, fadeTime);
        }
        static public void FadeToCallback(GenericDelegate callback, float fadeTime)
        {
            if(isFading)
            {
                JalvirelDebug.LogWarning("JalvirelScreenFade has been called while it was already running.  After the screen fade finishes, multiple actions will be taken - this may result in bugs.");
            }

            JalvirelScreenFadeManager.callback += callback;
            FadeTask = new Task(performFade(fadeTime));
        }

        static IEnumerator performFade(float fadeTime)
        {
            if(fadeMaterial == null)
            {
                // Built once and reused. DrawQuad depends on it, and faders exist only after this
                // point.
                fadeMaterial = new Material(Shader.Find("Jalvirel FullscreenColor"));
            }

            activeFades++;
            if(cameraFaders == null)
                cameraFaders = new List<JalvirelCameraFader>(Camera.allCamerasCount);

            // Skips cameras that already carry a fader, so no camera gets two.
            foreach(var camera in Camera.allCameras)
            {
                if(camera.gameObject.GetComponent<JalvirelCameraFader>() != null)
                    continue;
                cameraFaders.Add(camera.gameObject.AddComponent<JalvirelCameraFader>());
            }

            // Fade up
            float startTime = Time.time;
            // Example: with fadeTime 0.5 and 0.25 s elapsed, the alpha is 0.5. With fadeTime 0 the
            // first amount is 0/0, which is NaN, so the loop is skipped and the alpha jumps
            // straight to 1.
            float amount = (Time.time - startTime) / fadeTime;
            while(amount < 1.0F)
            {
                fadeColor.a = amount;
                yield return null;
                amount = (Time.time - startTime) / fadeTime;
            }

            fadeColor.a = 1.0F;
            if(callback != null)
                callback();
            callback = null;
            // Waits one frame, since SceneManager.LoadScene completes on the next frame, so
            // cameras of a newly loaded scene exist when faders are added below.
            yield return null;

                foreach(var camera in Camera.allCameras)
                {
                    if(camera.gameObject.GetComponent<JalvirelCameraFader>() != null)
                        continue;
                    cameraFaders.Add(camera.gameObject.AddComponent<JalvirelCameraFader>());
                }

                // Fade down
                startTime = Time.time;
                amount = (Time.time - startTime) / fadeTime;
                while(amount < 1.0F)
                {
                    fadeColor.a = 1.0F - amount;
                    yield return null;
                    amount = (Time.time - startTime) / fadeTime;
                }
                fadeColor.a = 0;

            // If another fade is still running, this one leaves the faders and FadeTask for that
            // run to clean up.
            activeFades--;
            if(activeFades > 0)
                yield break;

            if(cameraFaders != null)
            {
                foreach(var camera in cameraFaders)
                {
                    GameObject.Destroy(camera);
                }
            }
            cameraFaders = null;

            FadeTask = null;

        }
        static public void DrawQuad()
        {
            // Relies on fadeMaterial set by performFade. The quad spans 0..1 in orthographic
            // space, which is the whole viewport, tinted with the current fadeColor.
            fadeMaterial.SetPass(0);
            GL.PushMatrix();
            GL.LoadOrtho(); // Like GL.Begin with the specifics of the matrix defaulting
            GL.Begin(GL.QUADS);
            GL.Color(fadeColor);
            GL.Vertex3(0, 0, -1);
            GL.Vertex3(0, 1, -1);
            GL.Vertex3(1, 1, -1);
            GL.Vertex3(1, 0, -1);
            GL.End();
            GL.PopMatrix();

        }
    }
}
