/*
 * Wraps a Queue<T> so that clearing, counting, enqueuing and dequeuing each run under a lock on
 * the wrapper itself, letting threads share one queue.
 */
using System.Collections.Generic;

public sealed class SynchronizedQueue<T> {
    private Queue<T> m_Queue = new Queue<T>();

    public SynchronizedQueue() { }

    public void Clear() {
        lock (this) {
            m_Queue.Clear();
        }
    }

    public int Count {
        get {
            lock (this) {
                int retval = m_Queue.Count;
                return retval;
            }
        }
    }

    public void Enqueue(T item) {
        lock (this) {
            m_Queue.Enqueue(item);
        }
    }

    /// <summary>
    /// The emptiness check and the Dequeue share one lock, so no other thread can empty the queue
    /// between them; on an empty queue it returns false with default(T).
    /// </summary>
    public bool TryDequeue(out T result) {
        lock (this) {
            if (m_Queue.Count == 0) {
                result = default(T);
                return false;
            }
            result = m_Queue.Dequeue();
            return true;
        }
    }
}
