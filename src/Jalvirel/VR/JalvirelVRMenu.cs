using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel.VR
{
    public class JalvirelVRMenu : JalvirelComponent
    {

        // Each VR menu contains an 'JalvirelMenu' component that manages the menu UI.
        // It also contains all corresponding UnityEvenet instances.
        public JalvirelMenu menu;
        public GameObject toggleButton;

        public bool showToggleMenuButton = true;

        public string toggleInputButton = "Fire3";



        private void Start()
        {
            if (JalvirelInputManager.IsInstantiated)
            {
                // The hover callback is only registered when the input manager exists at Start.
                // OnDestroy likewise only unregisters when it still exists.
                JalvirelInputManager.Instance.RegisterForInputEvent<IPointerEnterHandler>(hoverChanged);
            }
            else
            {
                JalvirelDebug.LogError("Can't find the " + typeof(JalvirelInputManager).ToString() + "; is VR mode enabled?", gameObject);
            }
            if (toggleButton != null)
            {
                toggleButton.SetActive(showToggleMenuButton);
            }
        }

        private void OnDestroy()
        {
            if (JalvirelInputManager.IsInstantiated)
            {
                JalvirelInputManager.Instance.UnregisterForInputEvent<IPointerEnterHandler>(hoverChanged);
            }
        }

        // Update is called once per frame
        void LateUpdate()
        {
            // Runs in LateUpdate. The input button or the 1 key on either the top row or the
            // keypad toggles the menu.
            if (Input.GetButtonDown(toggleInputButton) || Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1))
            {
                menu.Toggle();
            }
        }

        void hoverChanged(PointerEventData eventData)
        {
            GameObject o = eventData.pointerCurrentRaycast.gameObject;
            if (menu.expandedUIRoot.activeSelf)
            {
                // While the menu is expanded, hovering anything outside an JalvirelMenu hierarchy,
                // or nothing at all, closes it.
                if (o == null || o.GetComponentInParent<JalvirelMenu>() == null)
                {
                    menu.Toggle(false);
                }
            }
        }

    }

}
