// Stand-in for Unity's UnityEngine: coroutines (Coroutine, YieldInstruction, WaitForSeconds), advanced once a frame.
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_seconds;

        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal bool m_done;
        IEnumerator m_routine;
        object m_wait;
        int m_frame;
        float m_until;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal bool Ready()
        {
            if (m_wait is WaitForSeconds) return Time.time >= m_until;
            if (m_wait is WWW) return ((WWW)m_wait).isDone;
            if (m_wait is Coroutine) return ((Coroutine)m_wait).m_done;
            return Engine.FrameCount > m_frame;
        }

        internal void Advance()
        {
            try
            {
                if (!m_routine.MoveNext())
                {
                    m_done = true;
                    return;
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError(e.ToString());
                m_done = true;
                return;
            }
            object wait = m_routine.Current;
            m_frame = Engine.FrameCount;
            if (wait is IEnumerator && !(wait is WWW)) wait = Engine.StartCoroutine(m_owner, (IEnumerator)wait);
            if (wait is WaitForSeconds) m_until = Time.time + ((WaitForSeconds)wait).m_seconds;
            m_wait = wait;
        }
    }
}
