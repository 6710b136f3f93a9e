namespace Pooling
{
    /// <summary>
    /// A pool hands out instances and takes them back; how it reuses them is up to each pool.
    /// </summary>
    public interface IPool<T>
    {
        T GetInstance();

        void Consume(T obj);

        int GetCount();

        void Clear();
    }
}
