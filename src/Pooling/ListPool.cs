/*
 * Keeps every object it has created and hands out the first one that the inUse predicate reports
 * as free. Callers release an object by changing the state that predicate tests; Consume keeps no
 * record.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Pooling
{
    public class ListPool<T> : IPool<T> where T : class
    {
        private Func<T> produce;
        private int capacity;
        private List<T> objects;
        private Func<T, bool> useTest;
        private bool expandable;

        public ListPool(Func<T> factoryMethod, int maxSize, Func<T, bool> inUse, bool expandable = true)
        {
            produce = factoryMethod;
            capacity = maxSize;
            objects = new List<T>(maxSize);
            useTest = inUse;
            this.expandable = expandable;
        }

        public T GetInstance()
        {
            int initialCount = objects.Count;
            foreach (var obj in objects)
            {
                if (!useTest(obj))
                {
                    return obj;
                }
            }

            // A full, non-expandable pool returns null. When expandable, maxSize is only the
            // list's starting capacity and the pool keeps growing.
            if (initialCount >= capacity && !expandable)
                return null;

            T result = produce();
            objects.Add(result);
            return result;
        }

        public void Consume(T obj)
        {

        }

        public int GetCount()
        {
            // Counts all created objects, free or in use.
            return objects.Count;
        }

        public void Clear()
        {
            objects.Clear();
        }
    }
}
