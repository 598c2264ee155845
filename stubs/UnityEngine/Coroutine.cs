// Stand-in for Unity (UnityEngine): coroutines. The first step runs at once; later steps run once a
// frame after Update, honouring null, WaitForSeconds (scaled time), nested enumerators and Coroutines.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Runs coroutines by hand. Start pushes the routine onto that coroutine's own stack and steps
    /// it at once. StepAll then resumes each live coroutine at most once a frame, holding any that
    /// wait on a time or on another unfinished coroutine. Stop, StopAllOf and StopAll end them
    /// early, and a step that throws is logged and stopped.
    /// </summary>
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        static readonly List<Coroutine> s_Running = new List<Coroutine>();

        readonly MonoBehaviour m_Owner;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        float m_WaitUntil;
        int m_StepFrame;
        Coroutine m_WaitFor;
        bool m_Done;

        Coroutine(MonoBehaviour owner) { m_Owner = owner; }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{owner.name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(owner);
            coroutine.m_Stack.Push(routine);
            s_Running.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal static void StepAll()
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                // A step taken this frame (StartCoroutine during Update) waits for the next one.
                if (c.m_Done || c.m_StepFrame == Time.frameCount)
                    continue;
                if (c.m_WaitFor != null && !c.m_WaitFor.m_Done)
                    continue;
                if (Time.time < c.m_WaitUntil)
                    continue;
                c.Advance();
            }
        }

        void Advance()
        {
            m_WaitFor = null;
            m_WaitUntil = 0f;
            m_StepFrame = Time.frameCount;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool more = false;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_Done)
                    return;
                if (!more)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0)
                        Finish();
                    continue;
                }

                switch (top.Current)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        m_WaitFor = other;
                        return;
                    case WaitForSeconds wait:
                        m_WaitUntil = Time.time + wait.m_Seconds;
                        return;
                    default:
                        return;
                }
            }
        }

        void Finish()
        {
            m_Done = true;
            s_Running.Remove(this);
        }

        /// <summary>Disposes every enumerator still running, so their finally blocks run.</summary>
        internal void Stop()
        {
            if (m_Done)
                return;
            Finish();
            while (m_Stack.Count > 0)
            {
                if (m_Stack.Pop() is IDisposable disposable)
                    Simulation.Invoke(disposable.Dispose);
            }
        }

        internal static void StopAllOf(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_Running.ToArray())
            {
                if (c.m_Owner == (object)owner)
                    c.Stop();
            }
        }

        internal static void StopAll()
        {
            foreach (Coroutine c in s_Running.ToArray())
                c.Stop();
        }
    }
}
