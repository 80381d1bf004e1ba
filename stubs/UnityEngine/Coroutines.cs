// Stand-in for UnityEngine's coroutines (Coroutine and the yield instructions), stepped by the EngineHost frame loop.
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
    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (m_Until < 0f) m_Until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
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

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { None, Frame, Seconds, Fixed, EndOfFrame, Routine, Async }
        internal MonoBehaviour m_Owner;
        internal IEnumerator m_Root;
        internal string m_MethodName;
        internal bool m_Done;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal Wait m_Wait;
        internal double m_Until;
        internal int m_YieldFrame;
        internal long m_YieldPass;
        internal Coroutine m_WaitRoutine;
        internal AsyncOperation m_WaitAsync;

        Coroutine() { }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (!Object.IsAlive(owner) || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (Object.IsAlive(owner) ? owner.name : "null") + "' is inactive!");
                return null;
            }
            var c = new Coroutine { m_Owner = owner, m_Root = routine, m_MethodName = methodName };
            c.m_Stack.Push(routine);
            EngineHost.AddCoroutine(c);
            c.Step();
            return c;
        }

        internal void Stop() { m_Done = true; m_Stack.Clear(); }

        internal bool Ready(Wait stage)
        {
            if (m_Done) return false;
            switch (m_Wait)
            {
                case Wait.Frame: return stage == Wait.Frame && Time.frameCount > m_YieldFrame;
                case Wait.Seconds: return stage == Wait.Frame && Time.frameCount > m_YieldFrame && Time.s_Time >= m_Until;
                case Wait.Routine: return stage == Wait.Frame && (m_WaitRoutine == null || m_WaitRoutine.m_Done);
                case Wait.Async: return stage == Wait.Frame && (m_WaitAsync == null || m_WaitAsync.isDone);
                case Wait.Fixed: return stage == Wait.Fixed && m_YieldPass < EngineHost.s_Pass;
                // Unity resumes WaitForEndOfFrame after the frame is rendered. Nothing is rendered
                // here, so it resumes in the end-of-frame pass that RunFrame runs after
                // LateUpdate.
                case Wait.EndOfFrame: return stage == Wait.EndOfFrame && m_YieldPass < EngineHost.s_Pass;
                default: return false;
            }
        }

        internal void Step()
        {
            m_Wait = Wait.None;
            while (!m_Done)
            {
                var top = m_Stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e, m_Owner); Stop(); return; }
                if (m_Done) return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Stop(); return; }
                    continue;
                }
                object y = top.Current;
                m_YieldFrame = Time.frameCount;
                m_YieldPass = EngineHost.s_Pass;
                switch (y)
                {
                    case null: m_Wait = Wait.Frame; return;
                    case IEnumerator nested: m_Stack.Push(nested); continue;
                    case Coroutine other:
                        if (other.m_Done) { m_Wait = Wait.Frame; return; }
                        m_Wait = Wait.Routine; m_WaitRoutine = other; return;
                    case WaitForSeconds w: m_Wait = Wait.Seconds; m_Until = Time.s_Time + w.m_Seconds; return;
                    case WaitForFixedUpdate _: m_Wait = Wait.Fixed; return;
                    case WaitForEndOfFrame _: m_Wait = Wait.EndOfFrame; return;
                    case AsyncOperation op: m_Wait = Wait.Async; m_WaitAsync = op; return;
                    default: m_Wait = Wait.Frame; return;
                }
            }
        }
    }
}
