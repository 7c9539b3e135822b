// Stand-in for Unity's coroutines and yield instructions: a coroutine runs to its first yield at once, then resumes in the frame phase its yield asks for.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitUntil(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;
        public WaitWhile(Func<bool> predicate) { m_Predicate = predicate; }
        public override bool keepWaiting => m_Predicate();
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntilTime = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntilTime < 0f) m_WaitUntilTime = Time.realtimeSinceStartup + waitTime;
                bool wait = Time.realtimeSinceStartup < m_WaitUntilTime;
                if (!wait) m_WaitUntilTime = -1f;
                return wait;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Routine;
        internal string m_Method;
        internal bool m_Done;
        internal Native.Wait m_Kind;
        internal int m_Frame;
        internal float m_Until;
        internal object m_Wait;
        internal List<Coroutine> m_Waiters;
        internal Coroutine() { }
    }

    // Base of every asynchronous operation; subclasses override Poll to check their work and call Complete when done.
    public class AsyncOperation : YieldInstruction
    {
        [NonSerialized] internal bool m_Done;
        [NonSerialized] internal float m_Progress;
        [NonSerialized] bool m_AllowSceneActivation = true;
        [NonSerialized] Action<AsyncOperation> m_Completed;

        public AsyncOperation() { }

        public bool isDone { get { if (!m_Done) Poll(); return m_Done; } }
        public float progress { get { if (!m_Done) Poll(); return m_Done ? 1f : m_Progress; } }
        /// <summary>
        /// Priority is only stored here and nothing in this class acts on it, while Unity uses it
        /// to order queued asynchronous operations.
        /// </summary>
        public int priority { get; set; }
        public bool allowSceneActivation { get => m_AllowSceneActivation; set => m_AllowSceneActivation = value; }

        public event Action<AsyncOperation> completed
        {
            add { if (m_Done) value?.Invoke(this); else m_Completed += value; }
            remove { m_Completed -= value; }
        }

        internal virtual void Poll() { }

        internal void Complete()
        {
            if (m_Done) return;
            m_Done = true;
            m_Progress = 1f;
            var c = m_Completed;
            m_Completed = null;
            if (c == null) return;
            foreach (Action<AsyncOperation> h in c.GetInvocationList())
            {
                try { h(this); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }

    internal static partial class Native
    {
        internal enum Wait { NextFrame, Seconds, Fixed, EndOfFrame, Child, Custom, Async }
        internal enum Phase { Fixed, Update, EndOfFrame }

        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Routine = routine, m_Method = method };
            s_Coroutines.Add(c);
            Advance(c);
            return c;
        }

        // Runs the routine to its next yield and records what it waits for.
        static void Advance(Coroutine c)
        {
            if (c.m_Done) return;
            bool more;
            try { more = c.m_Routine.MoveNext(); }
            catch (Exception e)
            {
                Debug.LogException(e, c.m_Owner);
                FinishCoroutine(c);
                return;
            }
            if (c.m_Done) return;
            if (!more) { FinishCoroutine(c); return; }
            var y = c.m_Routine.Current;
            c.m_Frame = Time.s_FrameCount;
            c.m_Wait = y;
            switch (y)
            {
                case WaitForSeconds w:
                    c.m_Kind = Wait.Seconds;
                    c.m_Until = Time.s_Time + w.m_Seconds;
                    break;
                case WaitForFixedUpdate _: c.m_Kind = Wait.Fixed; break;
                case WaitForEndOfFrame _: c.m_Kind = Wait.EndOfFrame; break;
                case Coroutine child:
                    if (child.m_Done) c.m_Kind = Wait.NextFrame;
                    else { c.m_Kind = Wait.Child; (child.m_Waiters ??= new List<Coroutine>()).Add(c); }
                    break;
                case CustomYieldInstruction _: c.m_Kind = Wait.Custom; break;
                case AsyncOperation _: c.m_Kind = Wait.Async; break;
                case IEnumerator nested:
                    {
                        var child = new Coroutine { m_Owner = c.m_Owner, m_Routine = nested, m_Waiters = new List<Coroutine> { c } };
                        c.m_Kind = Wait.Child;
                        c.m_Wait = child;
                        s_Coroutines.Add(child);
                        Advance(child);
                        break;
                    }
                default: c.m_Kind = Wait.NextFrame; break;
            }
        }

        // A finished coroutine resumes the ones waiting for it at once.
        static void FinishCoroutine(Coroutine c)
        {
            c.m_Done = true;
            var waiters = c.m_Waiters;
            c.m_Waiters = null;
            if (waiters == null) return;
            foreach (var w in waiters)
                if (!w.m_Done && w.m_Kind == Wait.Child && ReferenceEquals(w.m_Wait, c) && Alive(w)) Advance(w);
        }

        static bool Alive(Coroutine c) =>
            !c.m_Owner.m_Destroyed && c.m_Owner.m_GameObject != null && c.m_Owner.m_GameObject.activeInHierarchy;

        internal static void ResumeCoroutines(Phase phase)
        {
            int frame = Time.s_FrameCount;
            foreach (var c in s_Coroutines.ToArray())
            {
                if (c.m_Done) continue;
                if (!Alive(c)) { c.m_Done = true; continue; }
                bool ready;
                switch (c.m_Kind)
                {
                    case Wait.NextFrame: ready = phase == Phase.Update && c.m_Frame < frame; break;
                    case Wait.Seconds: ready = phase == Phase.Update && c.m_Frame < frame && Time.s_Time >= c.m_Until; break;
                    case Wait.Fixed: ready = phase == Phase.Fixed && c.m_Frame < frame; break;
                    case Wait.EndOfFrame: ready = phase == Phase.EndOfFrame; break;
                    case Wait.Custom: ready = phase == Phase.Update && c.m_Frame < frame && !KeepWaiting(c); break;
                    case Wait.Async: ready = phase == Phase.Update && c.m_Frame < frame && ((AsyncOperation)c.m_Wait).isDone; break;
                    default: ready = false; break;
                }
                if (ready && !c.m_Done) Advance(c);
            }
        }

        static bool KeepWaiting(Coroutine c)
        {
            try { return ((CustomYieldInstruction)c.m_Wait).keepWaiting; }
            catch (Exception e)
            {
                Debug.LogException(e, c.m_Owner);
                c.m_Done = true;
                return true;
            }
        }

        internal static void StopCoroutines(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (var c in s_Coroutines)
                if (!c.m_Done && ReferenceEquals(c.m_Owner, owner) && (match == null || match(c))) c.m_Done = true;
        }
    }
}
