/*
 * Animates an object between a resting pose captured in Start and a raised, rescaled hover pose,
 * and spins it around its local Y axis while it is active. ToggleTurntable runs toggleState as a
 * one-second coroutine task whose finish callback snaps the final pose. The currentRotationSpeed
 * setter starts or stops the performAutoRotate task as the speed crosses 0.1. Axis input, dragging
 * and scrolling act only while the turntable is activated. Axis or drag input sets autoRotate to
 * null, which ends the automatic spin until the next activation restores it.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityEngine.EventSystems;

namespace Jalvirel.Widgets {
    public class JalvirelTurntable : JalvirelComponent, IActionOriginator, IScrollHandler, IDragHandler {
        public enum InputMode {
            None,
            Mouse,
            Axis,
            Both,
            GearVR,
        }

        float _currentRotationSpeed;
        float currentRotationAcceleration;

        /// <summary>
        /// The resting pose, which turning off returns to and which hoverRelativePosition is added
        /// to.
        /// </summary>
        Vector3 baseLocalPosition;
        Quaternion baseLocalRotation;
        Vector3 baseLocalScale;
        /// <summary>
        /// Velocity reference for SmoothDamp, cleared when a toggle ends or is cancelled.
        /// </summary>
        Vector3 currentMovementSpeed = Vector3.zero;

        Task toggleStateTask, performAutoRotateTask;

        public JalvirelActionCollection onAwakeActions = new JalvirelActionCollection();

        [Header("Core Settings")]
        public float yawSpeed = 90;
        public Vector3 hoverRelativePosition = Vector3.up;
        public Vector3 hoverScale = Vector3.one;
        /// <summary>
        /// Null and false both count as off through the ?? false checks; activation turns only null
        /// back into true.
        /// </summary>
        public bool? autoRotate = true;

        [Header("Interaction Settings")]
        public InputMode inputMode = InputMode.Both;
        public string inputAxis = "Horizontal";
        public Range scaleRange = Range.Range1to1;

        public bool isActivated { get; private set; }

        public float currentRotationSpeed {
            get { return _currentRotationSpeed; }
            private set {
                _currentRotationSpeed = value;
                // Any speed below 0.1, negative ones included, stops the spin task.
                if (currentRotationSpeed < 0.1f) {
                    TaskUtils.StopIfExists(performAutoRotateTask);
                } else {
                    performAutoRotateTask = TaskUtils.StartIfNotRunning(performAutoRotateTask, performAutoRotate(), true);
                }
            }
        }

        float currentZoomMultiplier = 1;

        public System.Collections.Generic.IEnumerable<JalvirelAction> GetActions() {
            return onAwakeActions;
        }

        void Start() {
            baseLocalPosition = transform.localPosition;
            baseLocalRotation = transform.localRotation;
            baseLocalScale = transform.localScale;

            // GearVR reads horizontal mouse movement through the axis path, and OnDrag ignores it.
            if (inputMode == InputMode.GearVR) {
                inputAxis = "Mouse X";
            }

            if (onAwakeActions != null) {
                onAwakeActions.PerformActions();
            }
        }

        public void StartTurntable() {
            ToggleTurntable(true);
        }

        public void StopTurntable() {
            ToggleTurntable(false);
        }

        public void ToggleTurntable() {
            ToggleTurntable(!isActivated);
        }

        public void ToggleTurntable(bool toOn) {
            isActivated = toOn;
            // Restores automatic spin that user input had set to null.
            if (isActivated && !autoRotate.HasValue) {
                autoRotate = true;
            }

            toggleStateTask = TaskUtils.StartOrRestart(toggleStateTask, toggleState(isActivated), true, OnToggleStateFinished, isActivated);
        }

        System.Collections.IEnumerator toggleState(bool toOn) {
            // If auto spin is on when turning off, it is set to null, so the loop's speed drops to
            // zero at once and the spin task stops.
            const bool cachedAutoRotate = true; //always move it back into autorotation if disabling

            Vector3 targetPos = baseLocalPosition + (toOn ? hoverRelativePosition : Vector3.zero);
            Vector3 targetScale = toOn ? hoverScale : baseLocalScale;
            Vector3 startScale = transform.localScale;
            Quaternion startRot = transform.localRotation;

            if (!toOn && autoRotate == cachedAutoRotate) { autoRotate = null; }

            // The animation lasts one second; SmoothDamp's smooth time shrinks with remainingTime,
            // and the lerps use 1 - remainingTime. After 0.25 s, the scale is a quarter of the way
            // to its target.
            float remainingTime = 1;
            while ((remainingTime -= Time.deltaTime) > 0) {
                transform.localPosition = Vector3.SmoothDamp(transform.localPosition, targetPos, ref currentMovementSpeed, remainingTime);
                if (!toOn) {
                    transform.localRotation = Quaternion.Slerp(startRot, baseLocalRotation, 1 - remainingTime);
                }
                if (!(autoRotate ?? false)) { currentRotationSpeed = 0; }
                else if (isActivated) { currentRotationSpeed = Mathf.SmoothDamp(currentRotationSpeed, yawSpeed, ref currentRotationAcceleration, remainingTime); }
                else { currentRotationSpeed = Mathf.SmoothDamp(currentRotationSpeed, 0, ref currentRotationAcceleration, remainingTime); }
                transform.localScale = Vector3.Lerp(startScale, targetScale, 1 - remainingTime);
                yield return null;
            }
        }

        /// <summary>
        /// A cancelled run, replaced by a newer toggle, only clears speeds; a completed run snaps
        /// the exact target pose so that frame-time rounding leaves no gap.
        /// </summary>
        void OnToggleStateFinished(bool canceled, bool toOn) {
            currentMovementSpeed = Vector3.zero;
            currentRotationAcceleration = 0;
            if (!canceled) {
                Vector3 targetPos = baseLocalPosition + (toOn ? hoverRelativePosition : Vector3.zero);
                Vector3 targetScale = toOn ? hoverScale : baseLocalScale;
                if (!toOn) { transform.localRotation = baseLocalRotation; }
                transform.localScale = targetScale;
                transform.localPosition = targetPos;
                toggleStateTask = null;
            }
        }

        System.Collections.IEnumerator performAutoRotate() {
            while (autoRotate ?? false) {
                // Spins at half the current speed: with yawSpeed 90, the spin settles at 45
                // degrees per second.
                Rotate(currentRotationSpeed / 2);
                yield return null;
            }
        }

        void Rotate(float amount) {
            // Multiplies on the right, so the turn is about the object's own up axis, in degrees
            // per second.
            transform.localRotation *= Quaternion.Euler(0, amount * Time.deltaTime, 0);
        }

        void Update() {
            if (Input.GetKeyDown(KeyCode.Space)) { ToggleTurntable(); }

            // Only Axis, Both and GearVR read the axis, and values within 0.1 of zero are ignored.
            // An axis value of 0.5 with yawSpeed 90 turns 45 degrees per second.
            if (isActivated && inputMode != InputMode.None && inputMode != InputMode.Mouse) {
                float moveAmt = Input.GetAxis(inputAxis);

                if (Mathf.Abs(moveAmt) > 0.1f) {
                    autoRotate = null;
                    Rotate(moveAmt * yawSpeed);
                }
            }
        }

        public void OnScroll(PointerEventData eventData) {
            if (!isActivated || TaskUtils.IsRunning(toggleStateTask)) { return; }

            // Zoom compounds multiplicatively: if 10 × delta × deltaTime is 0.05, the multiplier
            // grows 5 percent. The scale is set relative to hoverScale.
            currentZoomMultiplier *= 1 + 10 * JalvirelInputManager.smoothedScrollDelta() * Time.deltaTime;
            currentZoomMultiplier = Mathf.Clamp(currentZoomMultiplier, scaleRange.Min, scaleRange.Max);

            transform.localScale = hoverScale * currentZoomMultiplier;
        }

        public void OnDrag(PointerEventData eventData) {
            if (!isActivated || TaskUtils.IsRunning(toggleStateTask) || inputMode == InputMode.GearVR) { return; }

            autoRotate = null;
            // With a screen width of 1000, a 10-pixel drag and yawSpeed 90, the amount is -324,
            // and at 60 frames per second Rotate turns the object by -5.4 degrees.
            Rotate(-eventData.delta.x * 360 / Screen.width * yawSpeed);
        }
    }
}
