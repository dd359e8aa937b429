/*
 * Contract exposing a readable and replaceable Settings object to a settings view.
 */
using TradePlugin.Client.Data;

namespace TradePlugin.Client.ViewModels {
    public interface ISettingsViewModel {
        Settings Settings { get; set; }
    }
}
