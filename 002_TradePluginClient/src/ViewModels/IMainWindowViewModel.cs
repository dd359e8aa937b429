/*
 * Contract for the main window's bindable state and commands, with change notification through
 * INotifyPropertyChanged.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Input;
using TradePlugin.Client.Data;

namespace TradePlugin.Client.ViewModels {
    public interface IMainWindowViewModel : INotifyPropertyChanged {
        string Version { get; }
        string Title { get; }

        Icon Icon { get; }

        TopmostType TopmostType { get; }

        Boolean IsTopmost { get; }
        ICommand SettingsClick { get; }
        ICommand UpdateClick { get; }
        ICommand WindowLoading { get; }

        /// <summary>
        /// Fits the CancelEventHandler signature, so it can handle a Closing event and cancel it
        /// through e.Cancel.
        /// </summary>
        void OnWindowClosing(object sender, CancelEventArgs e);

        bool IsBusy { get; set; }
    }
}
