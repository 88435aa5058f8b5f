/*
 * Queue whose Enqueue and DeQueue run under one private lock, so two threads calling them do not
 * interleave their changes.
 */
using System;
using System.Collections.Generic;

namespace Alpha.Generic
{
    public class ThreadSafeQueue<T>:Queue<T>
    {
        readonly Object syncObj = new object();
        public new void Enqueue(T item)
        {
            lock (syncObj)
            {
                base.Enqueue(item);
            }
        }
        public T DeQueue()
        {
            lock (syncObj)
            {
                return this.Dequeue();
            }
        }
    }
}
