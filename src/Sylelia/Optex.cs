using System.Threading;

namespace Sylelia
{
    /// <summary>
    /// A thread lock that a thread may enter again while it holds it. Enter and Exit come in
    /// pairs, on the same thread.
    /// </summary>
    public class Optex
    {
        private readonly object m_lock = new object();

        public void Enter()
        {
            Monitor.Enter(m_lock);
        }

        public void Exit()
        {
            Monitor.Exit(m_lock);
        }
    }
}
