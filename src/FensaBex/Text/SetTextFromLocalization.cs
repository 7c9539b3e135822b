/*
 * Keeps the sibling UI Text showing the localized string for id, optionally upper-cased, and
 * refreshes it on enable and on each language change while enabled.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FensaBex.Text
{
    [RequireComponent(typeof(UnityEngine.UI.Text))]
    public class SetTextFromLocalization : MonoBehaviour
    {
        public string id;
        public bool toUpper;

        protected void OnEnable()
        {
            Localization.LanguageChanged += RefreshText;
            RefreshText();
        }

        protected void OnDisable()
        {
            // Unsubscribing here stops the event from calling into a disabled or destroyed
            // component.
            Localization.LanguageChanged -= RefreshText;
        }

        void RefreshText()
        {
            string transText = Localization.Get(id);
            if (toUpper)
            {
                transText = transText.ToUpper();
            }
            GetComponent<UnityEngine.UI.Text>().text = transText;
        }
    }
}
