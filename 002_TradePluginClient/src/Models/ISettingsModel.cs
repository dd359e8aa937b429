/*
 * Holds the current Settings and raises Updated carrying a Settings value.
 */
using System;
using TradePlugin.Client.Data;

namespace TradePlugin.Client.Models
{
    public interface ISettingsModel
    {
        event Action<Settings> Updated;

        Settings Settings { get; set; }
    }
}
