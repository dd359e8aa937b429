/*
 * Minimal queue contract: add values, or try to remove one.
 */
namespace TradePlugin.Proxy.Queues
{
    public interface IQueue<T>
    {
        void Enqueue(T value);
        bool TryDequeue(out T value);
    }
}
