using System.Diagnostics;

namespace Sylelia
{
    /// <summary>
    /// Measures the time since it was started.
    /// </summary>
    public class Clock
    {
        private readonly Stopwatch m_watch = new Stopwatch();

        public Clock(bool _start)
        {
            if (_start)
                m_watch.Start();
        }

        public double TotalMilliseconds
        {
            get { return m_watch.Elapsed.TotalMilliseconds; }
        }
    }
}
