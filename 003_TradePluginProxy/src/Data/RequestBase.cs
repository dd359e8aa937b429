using System;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// A request identified by its Guid; its callback carries the same Guid.
    /// </summary>
    public abstract class RequestBase
    {
        public Guid Guid { get; set; }
        public DateTime Created { get; set; }
    }
}
