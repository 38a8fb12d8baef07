/*
 * A pool that reuses released instances of T and calls new T() only when no free instance remains.
 * Released objects sit on a stack, so the most recently released one is handed out first. Objects
 * keep whatever state they had when released.
 */
using System.Collections.Generic;

namespace Burst.System
{
    public class TObjectPool<T> where T : new()
    {
        public TObjectPool()
        {
        }

        public T CreateObject()
        {
            if (mFreeObjects.Count > 0)
            {
                // Peek and Pop return the same top item, so the tracked object and the returned
                // object are the same.
                mObjects.Add(mFreeObjects.Peek());
                return mFreeObjects.Pop();
            }
            else
            {
                T obj = new T();
                mObjects.Add(obj);
                return obj;
            }
        }

        public void RemoveObject(T obj)
        {
            mObjects.Remove(obj);
            mFreeObjects.Push(obj);
        }

        public int ActiveObjectCount
        {
            get { return mObjects.Count; }
        }

        public int FreeObjectCount
        {
            get { return mFreeObjects.Count; }
        }

        private List<T> mObjects = new List<T>();
        private Stack<T> mFreeObjects = new Stack<T>();
    }
}
