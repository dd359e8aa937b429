namespace TradePlugin.Client.Data
{
    /// <summary>
    /// User settings, kept in settings.json by SettingsModel.
    /// </summary>
    public class Settings
    {
        public bool OneClickEnabled { get; set; }

        public TopmostType TopmostType { get; set; }
    }
}
