/*
 * Hands out objects from a fixed ring of maxSize slots in turn, filling an empty slot from the
 * factory. So call number maxSize+1 returns the first object again, whether or not it is still in
 * use.
 */
using System;

namespace Pooling
{
    public class ObjectPool<T> : IPool<T>
    {
        private Func<T> produce;
        private int capacity;
        private T[] objects;
        private int _index;

        public ObjectPool(Func<T> factoryMethod, int maxSize)
        {
            produce = factoryMethod;
            capacity = maxSize;
            _index = -1;
            objects = new T[maxSize];
        }

        public T GetInstance()
        {
            _index = (_index + 1) % capacity;
            if (objects[_index] == null)
                objects[_index] = produce();
            return objects[_index];
        }

        public void Consume(T obj)
        {
            
        }

        public int GetCount()
        {
            return objects.Length;
        }

        public void Clear()
        {
            // Drops all references, while the ring index carries on from where it was.
            objects = new T[capacity];
        }
    }
}
