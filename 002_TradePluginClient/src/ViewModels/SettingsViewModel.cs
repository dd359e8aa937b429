/*
 * Exposes the settings model's Settings for binding. Reads and writes go straight to the model,
 * with no copy kept here.
 */
using TradePlugin.Client.Data;
using TradePlugin.Client.Models;

namespace TradePlugin.Client.ViewModels
{
    class SettingsViewModel : ISettingsViewModel
    {
        private readonly ISettingsModel _model;

        public SettingsViewModel(ISettingsModel model)
        {
            _model = model;
        }

        public Settings Settings
        {
            get { return _model.Settings; }
            set { _model.Settings = value; }
        }
    }
}
