/*
 * Three topmost modes: Never, Terminal or Always.
 */
namespace TradePlugin.Client.Data
{
    public enum TopmostType
    {
        Never,
        Terminal,
        Always
    }
}
