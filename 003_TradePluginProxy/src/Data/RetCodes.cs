namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// Trade error codes of the terminal; None is the code of a callback without error.
    /// </summary>
    public enum RetCodes
    {
        None = 0,
        InvalidArgument = 4003,
        REQUOTE = 10004,
        INVALID = 10013,
        PRICE = 10015,
        TRADE_DISABLED = 10017
    }
}
