namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// The terminal's trading account.
    /// </summary>
    public class AccountInfo
    {
        public int Login { get; set; }
        public string Server { get; set; }
        public string Currency { get; set; }
    }
}
