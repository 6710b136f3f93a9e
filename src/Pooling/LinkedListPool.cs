/*
 * Holds idle objects in a linked list. GetInstance takes from the front or, when nothing is idle,
 * calls the factory; Consume appends returned objects at the back, so reuse is first-in first-out.
 */
using System;
using System.Collections.Generic;

namespace Pooling
{
    public class LinkedListPool<T> : IPool<T> where T : class
    {
        private Func<T> produce;

        private LinkedList<T> inactiveObjects;

        public LinkedListPool(Func<T> factoryMethod)
        {
            produce = factoryMethod;
            inactiveObjects = new LinkedList<T>();
        }

        public T GetInstance()
        {
            if (inactiveObjects.Count > 0)
            {
                T instance = inactiveObjects.First.Value;
                inactiveObjects.RemoveFirst();
                return instance;
            }
            else
            {
                T instance = produce();
                return instance;
            }
        }

        public void Consume(T obj)
        {
            inactiveObjects.AddLast(obj);
        }

        /// <summary>
        /// Counts only idle objects waiting for reuse, not those handed out.
        /// </summary>
        public int GetCount()
        {
            return inactiveObjects.Count;
        }

        public void Clear()
        {
            inactiveObjects.Clear();
        }
    }
}
