namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// Trade error codes of the terminal.
    /// </summary>
    public enum RetCodes
    {
        InvalidArgument = 4003,
        REQUOTE = 10004,
        INVALID = 10013,
        PRICE = 10015,
        TRADE_DISABLED = 10017
    }
}
