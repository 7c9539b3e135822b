using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Jalvirel
{
	/// <summary>
	/// One fade runs at a time. Each Fade call creates a new "Screen Fade" object with this
	/// component, and its Awake starts the coroutine. Fade settings live in static fields shared by
	/// every instance.
	/// </summary>
	public class JalvirelScreenFade : MonoBehaviour
	{
		/// <summary>
		/// The fade type. Either a scene change by number, a scene change by name or a callback
		/// </summary>
		enum Type { SceneChangeNum, SceneChangeName, Callback };
		/// <summary>
		/// The fading material.
		/// </summary>
		static Material fadeMaterial;
		/// <summary>
		/// The scene to load if the type is a number.
		/// </summary>
		static int sceneToLoad;
		/// <summary>
		/// The scene name to load if the type is a name.
		/// </summary>
		static string sceneNameToLoad;
		/// <summary>
		/// The callback to use once everything is faded to black.
		/// </summary>
		static GenericDelegate callback;
		/// <summary>
		/// An instance of JalvirelScreenFade. There should be ONLY ONE of these.
		/// </summary>
		public static JalvirelScreenFade Instance;
		/// <summary>
		/// The camera faders.
		/// </summary>
		List<JalvirelCameraFader> cameraFaders;

		// MEMBERS
		/// <summary>
		/// The color of the fader.
		/// </summary>
		Color color = new Color(0, 0, 0, 0);


		/// <summary>
		/// Gets the fade color.
		/// </summary>
		/// <value>The fade color.</value>
		public Color FadeColor
		{
			get
			{
				return color;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="Jalvirel.JalvirelScreenFade"/> is fading.
		/// </summary>
		/// <value><c>true</c> if is fading; otherwise, <c>false</c>.</value>
		public static bool isFading { get; private set; }

		/// <summary>
		/// The internal fade time.
		/// </summary>
		static float fadeTime = 0.5f;

		/// <summary>
		/// The type of the fade.
		/// </summary>
		static Type type;

		/// <summary>
		/// Awake this instance and set the fade material, add a fader to the cameras, set all essential
		/// members and start the fade coroutine.
		/// </summary>
		void Awake()
		{
			// Set the fade material
			if (fadeMaterial == null)
			{
				// The material is static, so it is created once and reused by later fades. The
				// shader has to be findable by this exact name at runtime.
				fadeMaterial = new Material(Shader.Find("Jalvirel FullscreenColor"));
			}

			// add a fade material to all the cameras in the scene
			cameraFaders = new List<JalvirelCameraFader>(Camera.allCamerasCount);
			// Cameras that exist at this moment get a fader here. Cameras that already have one
			// are left out of the list, so the cleanup at the end does not destroy their fader.
			foreach (Camera camera in Camera.allCameras)
			{
				// if it isn't already present, add a new fader to the scene
				if (camera.gameObject.GetComponent<JalvirelCameraFader>() == null)
				{
					cameraFaders.Add(camera.gameObject.AddComponent<JalvirelCameraFader>());
				}
			}

			// keep the fader alive across scene loads
			DontDestroyOnLoad(this);
			// start the fade coroutine
			StartCoroutine(performFade());
			// set the instance property to this instance
			Instance = this;
		}

		/// <summary>
		/// Fades to scene from current level.
		/// </summary>
		/// <param name="sceneToLoad">Scene to load by number.</param>
		/// <param name="fadeTime">Fade time.</param>
		public static void FadeToScene(int sceneToLoad, float fadeTime)
		{
			if (isFading) return;
			type = Type.SceneChangeNum;
			JalvirelScreenFade.sceneToLoad = sceneToLoad;
			Fade(fadeTime);
		}

		/// <summary>
		/// Fades to scene from current level. Not recommended unless you have the exact name.
		/// </summary>
		/// <param name="sceneToLoad">Scene to load by name.</param>
		/// <param name="fadeTime">Fade time.</param>
		public static void FadeToScene(string sceneToLoad, float fadeTime)
		{
			if (isFading) return;
			type = Type.SceneChangeName;
			JalvirelScreenFade.sceneNameToLoad = sceneToLoad;
			Fade(fadeTime);
		}

		/// <summary>
		/// Fade to any callback method instead of to a scene.
		/// </summary>
		/// <param name="callback">The callback delegate.</param>
		/// <param name="fadeTime">Fade time.</param>
		public static void FadeToCallback(GenericDelegate callback, float fadeTime)
		{
			if (isFading) return;
			type = Type.Callback;
			JalvirelScreenFade.callback = callback;
			Fade(fadeTime);
		}

		/// <summary>
		/// General private fade method that would be called after any of the public methods are used.
		/// </summary>
		/// <param name="fadeTime">Fade time.</param>
		static void Fade(float fadeTime)
		{
			// Only call if the last fading has finished.
			if (isFading)
			{
				// A request made during a running fade is dropped, including its fade time.
				return;
			}

			// we are now about to fade and so we can declare that we have started a fade
			isFading = true;

			// set the internal fade time to the method specified fade time
			JalvirelScreenFade.fadeTime = fadeTime;

			// instantiate an instance of this script
			new GameObject("Screen Fade", new System.Type[]{typeof(JalvirelScreenFade)});
		}

		/// <summary>
		/// Performs the fade and calls the change scene or callback.
		/// </summary>
		/// <returns>The fade.</returns>
		IEnumerator performFade()
		{
			// get the current time and amount
			float time = Time.time;
			// Alpha is elapsed time over fadeTime. For example, with fadeTime 0.5 and 0.25 s
			// elapsed, alpha is 0.5. A fadeTime of zero gives Infinity or NaN, both of which fail
			// the < 1 test, so the fade jumps straight to full.
			float amount;

			// do the fading
			while ((amount = (Time.time - time) / fadeTime) < 1f)
			{
				// raise the alpha channel
				color.a = amount;
				// Waits one frame between alpha steps.
				yield return null;
			}

			// make sure we are at the end    
			color.a = 1f;
            
			// change the scene or call the callback    
			if (type == Type.SceneChangeNum)
			{
				// load the scene by number
                SceneManager.LoadScene(sceneToLoad);
			}
			else if (type == Type.SceneChangeName)
			{
				// load the scene by name (should only be used if you know the exact name)
                SceneManager.LoadScene(sceneNameToLoad);
			}
			else if (callback != null)
			{
				// invoke the callback
				callback();
			}

			// fade-back-in-sequence

			// allow for the scene to load
			yield return null;
			// give the cameras of a newly loaded scene a fader as well
			foreach (Camera camera in Camera.allCameras)
			{
				if (camera.gameObject.GetComponent<JalvirelCameraFader>() == null)
				{
					cameraFaders.Add(camera.gameObject.AddComponent<JalvirelCameraFader>());
				}
			}
			// DontDestroyOnLoad keeps this coroutine running through LoadScene. This gives the new
			// scene a short pause before fading in. For example, fadeTime 0.5 gives 0.02 + 0.005 =
			// 0.025 s.
			yield return new WaitForSeconds(0.02f + 0.01f * fadeTime);

			// reset the ending detectors
			time = Time.time;

			// perform the fade back in
			while ((amount = (Time.time - time) / fadeTime) < 1f)
			{
				// lower the alpha channel
				color.a = 1 - amount;
				yield return null;
			}

			// make sure we are at the end    
			color.a = 0f;
            
			// indicate to the world that we are done fading    
			isFading = false;

			// destroy all the fading apparatuses
			foreach (JalvirelCameraFader cameraFader in cameraFaders)
			{
				// Destroys only the faders this instance added, in Awake and after the scene load.
				Destroy(cameraFader);
			}

			// set the camera faders to null because they have been destroyed
			cameraFaders = null;
            
			// destroy this script    
			Destroy(gameObject);
		}

		/// <summary>
		/// Draws the quad.
		/// </summary>
		public static void DrawQuad()
		{
			// set the pass of the material
			fadeMaterial.SetPass(0);

			// save the matrix and load an orthogonal projection
			GL.PushMatrix();
			// LoadOrtho maps 0..1 to the whole viewport, so this unit quad covers the screen.
			GL.LoadOrtho();

			// start a quad
			GL.Begin(GL.QUADS);

			// set the color
			GL.Color(Instance.color);

			// draw a quad on the face of the camera
			GL.Vertex3(0, 0, -1);
			GL.Vertex3(0, 1, -1);
			GL.Vertex3(1, 1, -1);
			GL.Vertex3(1, 0, -1);

			// end the quad and restore the matrix
			GL.End();
			GL.PopMatrix();
		}
	}
}
