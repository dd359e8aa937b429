/*
 * Contract for a BoRequest: showing progress, awaiting a boolean confirmation, and delivering a
 * callback.
 */
using System.Threading.Tasks;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.ViewModels {
    public interface IProgressViewModel {
        void Callback(BoRequest request, BoRequestCallback callback);
        Task<bool> Confirm(BoRequest request);
        void ShowProgress(BoRequest request);
    }
}
