namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// What the client gets at its start: the account and the amount range of each symbol.
    /// </summary>
    public class ClientInfo
    {
        public AccountInfo AccountInfo { get; set; }
        public AmountInfo[] Symbols { get; set; }
    }
}
