/*
 * Contract for a view model holding the symbol, action type, interval, amount and deviation chosen
 * for a request, together with a command, currency, current price, and IsAuto and CanChangeSymbol
 * flags.
 */
using System.Collections.Generic;
using System.Windows.Input;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.ViewModels
{
    public interface IActionViewModel
    {
        IEnumerable<SymbolInfo> Symbols { get; }
        SymbolInfo SelectedSymbol { get; set; }
        BinaryActionType SelectedActionType { get; set; }
        IntervalPayout SelectedInterval { get; set; }
        double SelectedAmount { get; set; }
        int SelectedDeviation { get; set; }
        int DeviationInterval { get; }
        string Currency { get; }
        ICommand Command { get; }
        bool CanChangeSymbol { get; set; }
        bool IsAuto { get; set; }

        void Callback(BoRequest request, BoRequestCallback callback);
        event System.Action<BoRequest> RequestSubmitted;

        void DoRequest(BoRequest request);

        decimal CurrentPrice { get; set; }
    }
}
