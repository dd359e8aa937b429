/*
 * Runs auto trading on top of an action view model, which it switches to auto mode. When that view
 * model raises RequestSubmitted, the current balance is saved as InitialBalance and the trade
 * model is started with the request, stop loss and take profit. Status changes from the trade
 * model set IsRunning, which locks symbol changes, and rebuild the request description. Balance
 * updates from the proxy client are mirrored here and raised again through BalanceChanged. Trade
 * results are forwarded to the action view model, and message requests are shown as dialogs.
 */
using System;
using System.Windows.Input;
using MahApps.Metro.Controls.Dialogs;
using Microsoft.Expression.Interactivity.Core;
using TradePlugin.Client.Data;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Models;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.ViewModels
{
	// логика авторежима, запуск и остановка автоторговли по заданным параметрам сделки
	public class AutoTradeViewModel : BindableBaseExt
	{
		public IActionViewModel Base { get; private set; }

		public bool IsRunning
		{
			get { return _isRunning; }
			set
			{
				// Symbol changes are locked while running and unlocked when stopped.
				Base.CanChangeSymbol = !value;
				SetProperty(ref _isRunning, value);
			}
		}

		public double StopLoss
		{
			get { return _stopLoss; }
			set { SetProperty(ref _stopLoss, value); }
		}

		public double TakeProfit
		{
			get { return _takeProfit; }
			set { SetProperty(ref _takeProfit, value); }
		}

		public string RequestDescription
		{
			get { return _requestDescription; }
			private set { SetProperty(ref _requestDescription, value); }
		}

		public double Balance
		{
			get { return _balance; }
			private set
			{
				SetProperty(ref _balance, value);
				// Raised on every assignment, even when the value is unchanged.
				BalanceChanged(value);
			}
		}

		public double InitialBalance
		{
			get { return _initialBalance; }
			private set { SetProperty(ref _initialBalance, value); }
		}

		public event Action<double> BalanceChanged = b => { };

		public ICommand StopCommand { get; private set; }

		public AutoTradeViewModel(AutoTradeModel tradeModel, IActionViewModel actionViewModel, IDialogCoordinator dialogCoordinator)
		{
			// Setting IsAuto reloads the action view model's symbol list for auto mode.
			actionViewModel.IsAuto = true;

			_tradeModel = tradeModel;
			_tradeModel.StatusChanged += StatusChanged;
			_tradeModel.MessageRequest += TradeModelMessageRequest;
			_tradeModel.ProxyClient.BalanceUpdated += balance => { Balance = balance; };
			_tradeModel.Callback += actionViewModel.Callback;
			Base = actionViewModel;
			_dialogCoordinator = dialogCoordinator;

			// Seeds the balance from the proxy client before any update event arrives.
			Balance = _tradeModel.ProxyClient.Balance;

			Base.RequestSubmitted += OnSubmit;

			StopCommand = new ActionCommand(_tradeModel.Stop);
		}

		private void TradeModelMessageRequest(object sender, MessageEventArgs e)
		{
			_dialogCoordinator.ShowDefaultMessageAsync(this, e.Title, e.Message);
		}

		private void StatusChanged()
		{
			IsRunning = _tradeModel.IsRunning;
			if (IsRunning)
			{
				var rd = _tradeModel.Request.ToStringLocalized();
				// The ticket is added only when positive: ticket 0 gives no suffix, ticket 15
				// gives ": #15".
				if (_tradeModel.Ticket > 0)
					rd += ": #" + _tradeModel.Ticket;
				RequestDescription = rd;
			}
			else
			{
				RequestDescription = null;
			}
		}

		private readonly AutoTradeModel _tradeModel;
		private readonly IDialogCoordinator _dialogCoordinator;
		private bool _isRunning;
		private double _stopLoss;
		private double _takeProfit;
		private string _requestDescription;
		private double _balance;
		private double _initialBalance;

		private void OnSubmit(BoRequest request)
		{
			// The snapshot is taken before Start, so it holds the balance from before this run.
			InitialBalance = Balance;
			_tradeModel.Start(request, StopLoss, TakeProfit);
		}
	}
}
