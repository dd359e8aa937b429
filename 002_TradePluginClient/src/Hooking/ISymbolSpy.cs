/*
 * Contract for a source that reports a selected symbol name as a string.
 */
using System;

namespace TradePlugin.Client.Hooking
{
    public interface ISymbolSpy
    {
        event Action<string> SymbolSelected;
    }
}
