/*
 * Shows a vignette image that fades from transparent to a partial alpha whenever this component is
 * enabled, and hides it when disabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalvirel.VR
{
    public class JalvirelVRMainMenuFader : JalvirelComponent
    {
        // Fades in when the menu is created to vignette

        public Image faderImage;
        public float fadeDuration = 1.0f;
        public float fadeAlpha = 0.75f;

        // Use this for initialization
        void Awake()
        {
             faderImage.enabled = false;      
        }

        public void OnEnable()
        {
            faderImage.enabled = true;
            // The alpha is reset to zero first so every enable fades in from transparent; the
            // final true makes the fade ignore Time.timeScale.
            faderImage.gameObject.GetComponent<CanvasRenderer>().SetAlpha(0f);
            faderImage.CrossFadeAlpha(fadeAlpha, fadeDuration, true);

        }

        public void OnDisable()
        {
            faderImage.enabled = false;
        }

    }

}
