/*
 * Shows a cursor over whatever GameObject ShowCursor is given and, when gaze-to-click is on, runs
 * the click callback after waitTimeForClick seconds unless the target changes or the component is
 * disabled first. ShowCursor toggles the first child as the visible cursor, stops any running
 * countdown and starts a new Task around the waitToClick coroutine. OnEnable scales the animator
 * so one pass of its clip lasts as long as that countdown.
 */
using UnityEngine;
using UnityEngine.VR;
using System.Collections;

namespace Jalvirel
{
    public class JalvirelHoverCursor : JalvirelComponent, ICoreSystem
	{
        public Animator animator;
        public AnimationClip animationClip;
        public float waitTimeForClick = 3f;

        private GameObject hoveredGO;
        private bool gazeToClick;
        private Task waitTask;

        public void SetGazeToClick(bool toOn)
        {
            gazeToClick = toOn;
        }

        public void ShowCursor(GameObject hoveredGO, GenericDelegate<GameObject> OnHoverClick = null)
        {
            // Repeated calls with the same target return here, so a running countdown is not
            // restarted.
            if (hoveredGO == this.hoveredGO) return;
            this.hoveredGO = hoveredGO;

            // The previous countdown is stopped before a new one starts, so the old target's
            // callback cannot fire after the hover has moved.
            if (gazeToClick) StopCurrentCursorAnimation();

            bool isHovering = hoveredGO != null;
            transform.GetChild(0).gameObject.SetActive(isHovering);

            if (!gazeToClick) return;

            if (isHovering)
            {
                JalvirelDebug.LogVerbose("Starting countdown on " + hoveredGO.name + "...", gameObject);
                if (gazeToClick)
                    waitTask = new Task(waitToClick(new GenericCallbackHolder<GameObject>(OnHoverClick, hoveredGO)), true, null);
                
                // Calling OnEnable by hand restarts the cursor animation in step with the
                // countdown just begun.
                if (isActiveAndEnabled) OnEnable();
            }
            else
            {
                JalvirelDebug.LogVerbose("Stopping countdown on " + (hoveredGO != null ? hoveredGO.name : "null"), gameObject);
            }
        }

        void OnEnable()
        {
            if (!gazeToClick)
            {
                // A cursor that never clicks by gaze needs no animator.
                if (animator != null)
                {
                    animator.speed = 1f;
                    animator.SetBool("Gaze To Click", false);
                }
                return;
            }

            float clipLength = animationClip.length;

            if (gazeToClick)
            {
                // One pass of the clip spans the wait: a 1.5 s clip with the default 3 s wait
                // gives speed 0.5.
                animator.speed = clipLength / waitTimeForClick;
            }
            else
            {
                animator.speed = 1f;
            }
            animator.SetTrigger("Reset");
            animator.SetBool("Gaze To Click", gazeToClick);
        }

        void OnDisable()
        {
            if (!gazeToClick) return;

            StopCurrentCursorAnimation();
        }

        private void StopCurrentCursorAnimation()
        {
            if (waitTask != null) waitTask.Stop();
            waitTask = null;
        }

        IEnumerator waitToClick(GenericCallbackHolder OnHoverClick)
        {
            yield return new WaitForSeconds(waitTimeForClick);
            OnHoverClick.DoCallback();
            // hoveredGO is left set, so hovering the same object again returns early in ShowCursor
            // and does not start a new countdown.
            transform.GetChild(0).gameObject.SetActive(false);
        }
	}
}
