// Stand-in for Unity's BaseInputModule and BaseInput: the overridable input-module base with Unity's enter/exit bookkeeping.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    // Unity's indirection over UnityEngine.Input used by the input modules.
    public class BaseInput : UIBehaviour
    {
        public virtual Vector2 mousePosition => Input.mousePosition;
        public virtual Vector2 mouseScrollDelta => Input.mouseScrollDelta;
        /// <summary>
        /// Always true in this stub, unlike Unity, which returns Input.mousePresent, so a machine
        /// with no mouse still reports one here.
        /// </summary>
        public virtual bool mousePresent => true;
        public virtual bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
        public virtual bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
        public virtual bool GetMouseButton(int button) => Input.GetMouseButton(button);
        public virtual float GetAxisRaw(string axisName) => Input.GetAxisRaw(axisName);
        public virtual bool GetButtonDown(string buttonName) => Input.GetButtonDown(buttonName);
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        [NonSerialized] protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        [NonSerialized] private AxisEventData m_AxisEventData;
        [NonSerialized] private EventSystem m_EventSystem;
        [NonSerialized] private BaseEventData m_BaseEventData;
        [NonSerialized] protected BaseInput m_InputOverride;
        [NonSerialized] private BaseInput m_DefaultInput;

        protected BaseInputModule() { }

        public BaseInput input
        {
            get
            {
                if (m_InputOverride != null) return m_InputOverride;
                if (m_DefaultInput == null)
                {
                    foreach (var baseInput in GetComponents<BaseInput>())
                        if (baseInput != null && baseInput.GetType() == typeof(BaseInput)) { m_DefaultInput = baseInput; break; }
                    if (m_DefaultInput == null) m_DefaultInput = gameObject.AddComponent<BaseInput>();
                }
                return m_DefaultInput;
            }
        }

        public BaseInput inputOverride { get => m_InputOverride; set => m_InputOverride = value; }

        protected EventSystem eventSystem => m_EventSystem;

        protected override void OnEnable()
        {
            base.OnEnable();
            m_EventSystem = GetComponent<EventSystem>();
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
        }

        protected override void OnDisable()
        {
            if (m_EventSystem != null) m_EventSystem.UpdateModules();
            base.OnDisable();
        }

        public abstract void Process();

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            for (var i = 0; i < candidates.Count; ++i)
                if (candidates[i].gameObject != null) return candidates[i];
            return new RaycastResult();
        }

        protected static MoveDirection DetermineMoveDirection(float x, float y) => DetermineMoveDirection(x, y, 0.6f);
        protected static MoveDirection DetermineMoveDirection(float x, float y, float deadZone)
        {
            if (new Vector2(x, y).sqrMagnitude < deadZone * deadZone) return MoveDirection.None;
            if (Mathf.Abs(x) > Mathf.Abs(y)) return x > 0 ? MoveDirection.Right : MoveDirection.Left;
            return y > 0 ? MoveDirection.Up : MoveDirection.Down;
        }

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        // Sends exit to the old hover chain up to the common root with newEnterTarget, then enter down the new chain, keeping
        // pointerEnter and hovered up to date (Unity's logic).
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (var hovered in currentPointerData.hovered.ToArray())
                    ExecuteEvents.Execute(hovered, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null)
                {
                    currentPointerData.pointerEnter = null;
                    return;
                }
            }

            if (currentPointerData.pointerEnter == newEnterTarget && newEnterTarget) return;

            GameObject commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);

            if (currentPointerData.pointerEnter != null)
            {
                for (var t = currentPointerData.pointerEnter.transform; t != null; t = t.parent)
                {
                    if (commonRoot != null && commonRoot.transform == t) break;
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            }

            currentPointerData.pointerEnter = newEnterTarget;
            if (newEnterTarget != null)
            {
                for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                    currentPointerData.hovered.Add(t.gameObject);
                }
            }
        }

        protected virtual AxisEventData GetAxisEventData(float x, float y, float moveDeadZone)
        {
            m_AxisEventData ??= new AxisEventData(eventSystem);
            m_AxisEventData.Reset();
            m_AxisEventData.moveVector = new Vector2(x, y);
            m_AxisEventData.moveDir = DetermineMoveDirection(x, y, moveDeadZone);
            return m_AxisEventData;
        }

        protected virtual BaseEventData GetBaseEventData()
        {
            m_BaseEventData ??= new BaseEventData(eventSystem);
            m_BaseEventData.Reset();
            return m_BaseEventData;
        }

        public virtual bool IsPointerOverGameObject(int pointerId) => false;
        public virtual bool ShouldActivateModule() => enabled && gameObject.activeInHierarchy;
        public virtual void DeactivateModule() { }
        public virtual void ActivateModule() { }
        public virtual void UpdateModule() { }
        public virtual bool IsModuleSupported() => true;
    }
}
