using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Jalvirel
{
    /// <summary>
    ///   <para>An option for any kind of popup.</para>
    /// </summary>
    [RequireComponent(typeof(JalvirelCanvas))]
    public class JalvirelPopupOptions : JalvirelComponent
    {
        /// <summary>
        ///   <para>Is this window a modal kind of window?</para>
        /// </summary>
        public bool isModal;
        /// <summary>
        ///   <para>Should the popup get destroyed when you just look away from it?</para>
        /// </summary>
        public BoolOrDefault ShouldHideOnLookAway = BoolOrDefault.DefaultValue;
        /// <summary>
        ///   <para>How much you need to move your head for the popup to close?</para>
        /// </summary>
        public BoolOrDefault ShouldHideOnMove = BoolOrDefault.DefaultValue;
        /// <summary>
        ///   <para>How much after it appeared should the popup close?</para>
        /// </summary>
        public BoolOrDefault ShouldHideAfterTime = BoolOrDefault.DefaultValue;
        [SerializeField]
        private float hideOnMoveDistance = 0f;
        [SerializeField]
        private float hideAfterTimeSeconds = 0f;

        private bool HideOnLookAway
        {
            get
            {
                // DefaultValue defers to the scene-wide setting in JalvirelSceneManager.
                return this.ShouldHideOnLookAway.ValueOrDefault(
                    JalvirelSceneManager.Instance.DefaultPopupCloseIfLookAway);
            }
        }
        /// <summary>
        ///   <para>How much you need to move your head for the popup to close?</para>
        /// </summary>
        public float HideOnMoveDistance
        {
            get
            {
                // The scene default is read at each call, so later changes to it take effect.
                if (this.ShouldHideOnMove == BoolOrDefault.DefaultValue)
                {
                    return JalvirelSceneManager.Instance.DefaultPopupCloseMovement;
                }
                else if (this.ShouldHideOnMove == BoolOrDefault.False)
                {
                    // Zero means never hide on movement; True uses the stored distance, which may
                    // also be 0.
                    return 0;
                }
                else
                {
                    return this.hideOnMoveDistance;
                }
            }
            set { this.hideOnMoveDistance = value; }
        }

        /// <summary>
        ///   <para>How much after it appeared should the popup close?</para>
        /// </summary>
        public float HideAfterTimeSeconds
        {
            get
            {
                if (this.ShouldHideAfterTime == BoolOrDefault.DefaultValue)
                {
                    return JalvirelSceneManager.Instance.DefaultPopupCloseTime;
                }
                else if (this.ShouldHideAfterTime == BoolOrDefault.False)
                {
                    // Zero means no timed close.
                    return 0;
                }
                else
                {
                    return this.hideAfterTimeSeconds;
                }
            }
            set { this.hideAfterTimeSeconds = value; }
        }

        /// <summary>
        ///   <para>Gets attached canvas object.</para>
        /// </summary>
        public JalvirelCanvas canvas { get; private set; }

        private void OnEnable()
        {
            // RequireComponent keeps the canvas on this object, so the null check only matters for
            // unusual setups.
            this.canvas = base.GetComponent<JalvirelCanvas>();
            if (this.canvas != null)
            {
                this.canvas.RegisterForToggleEvents(OnCanvasToggled);
            }
            // The hover handler is only registered if look-away hiding is on when this object is
            // enabled; later changes are still checked in OnHoverChange.
            if (this.HideOnLookAway)
            {
                JalvirelInputManager.Instance.RegisterForInputEvent<IPointerEnterHandler>(
                    this.OnHoverChange);
            }
        }

        private void OnDisable()
        {
            if(this.canvas != null)
            {
                this.canvas.UnRegisterForToggleEvents(OnCanvasToggled);
            }
            JalvirelCanvasManager.OnWindowClosed(this);
            // Skips the lookup when the input manager no longer exists, e.g. during shutdown, so
            // it is not re-created.
            if(JalvirelInputManager.IsInstantiated)
            {
                JalvirelInputManager.Instance.UnregisterForInputEvent<IPointerEnterHandler>(
                    this.OnHoverChange);
            }
        }

        private void OnHoverChange(PointerEventData eventData)
        {
            if(!this.HideOnLookAway)
            {
                return;
            }
            Debug.Log("Getting here?");
            var newObj = eventData.pointerCurrentRaycast.gameObject;
            // Hovering over any child of this popup counts as looking at it.
            if(this.isActiveAndEnabled && (newObj == null || newObj.GetComponentInParent<
                JalvirelPopupOptions>() != this))
            {
                this.canvas.Toggle(false);
            }
        }

        private void OnCanvasToggled(bool toOn)
        {
            // Reports opening and closing to JalvirelCanvasManager so it can track temporary
            // windows.
            if(toOn)
            {
                JalvirelCanvasManager.OnNewTemporaryWindowOpened(this);
            }
            else
            {
                JalvirelCanvasManager.OnWindowClosed(this);
            }
        }
    }
}
