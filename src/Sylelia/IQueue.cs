using System.Threading;

namespace Sylelia
{
    /// <summary>
    /// A queue that many threads put into and one thread takes from (see TSQue).
    /// </summary>
    public interface IQueue<T>
    {
        void Put(T _element);
        T Get();
        bool Wait(out T _element, int _timeout);
        bool Wait(out T _element, WaitHandle _cancelEvent);
        T Head();
        bool IsEmpty();
        bool Contains(T _element);
        void Clear();
    }
}
