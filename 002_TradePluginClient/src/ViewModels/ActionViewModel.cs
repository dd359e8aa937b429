/*
 * Holds the trade form's state and turns a button press into a confirmed BoRequest. The symbol
 * list is reloaded from the configuration storage whenever the configuration or the auto flag
 * changes. CurrentPrice follows the bid of quotes for the selected symbol, and an external symbol
 * pick changes the selection unless CanChangeSymbol is off. On submit, OnSubmit builds the
 * request, DoRequest asks the progress view model for confirmation, and OnSubmitConfirmed shows
 * progress, stamps Created and raises RequestSubmitted. Any exception on this path is logged and
 * reported through the progress view model as an error callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Practices.Prism.Commands;
using NLog;
using TradePlugin.Client.Data;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Models;
using TradePlugin.Client.Properties;
using TradePlugin.Proxy.Data;
using TradePlugin.Shared.Public;

namespace TradePlugin.Client.ViewModels
{
	// логика основной формы и отправка запросов на сделки
	internal sealed class ActionViewModel : BindableBaseExt, IActionViewModel
	{
		public SymbolInfo SelectedSymbol
		{
			get { return _selectedSymbol; }
			set
			{
				// The price is cleared before switching so the old symbol's bid is not shown; the
				// next quote whose Symbol matches the new configuration name fills it again.
				CurrentPrice = 0;
				SetProperty(ref _selectedSymbol, value);
			}
		}

		public BinaryActionType SelectedActionType
		{
			get { return _selectedActionType; }
			set { SetProperty(ref _selectedActionType, value); }
		}

		public IntervalPayout SelectedInterval
		{
			get { return _selectedInterval; }
			set { SetProperty(ref _selectedInterval, value); }
		}

		public double SelectedAmount
		{
			get { return _selectedAmount; }
			set { SetProperty(ref _selectedAmount, value); }
		}

		public int SelectedDeviation
		{
			get { return _selectedDeviation; }
			set { SetProperty(ref _selectedDeviation, value); }
		}

		public decimal CurrentPrice
		{
			get { return _currentPrice; }
			set { SetProperty(ref _currentPrice, value); }
		}


		public int DeviationInterval
		{
			get { return 1; }
		}

		/// <summary>
		/// The empty default handler lets RequestSubmitted be raised with no subscribers and not
		/// throw.
		/// </summary>
		public event Action<BoRequest> RequestSubmitted = arg => { };

		public IEnumerable<SymbolInfo> Symbols
		{
			get { return _symbols; }
			private set { SetProperty(ref _symbols, value); }
		}

		public string Currency
		{
			get { return _configurationStorage.ClientInfo.AccountInfo.Currency; }
		}

		public ICommand Command { get; private set; }

		public bool IsAuto
		{
			get { return _isAuto; }
			set
			{
				// The symbol list depends on this flag, so setting it reloads Symbols; no
				// SetProperty call is made for the flag itself.
				_isAuto = value;
				UpdateConfiguration();
			}
		}

		/// <summary>
		/// Passes trade results straight to the progress view model; AutoTradeViewModel subscribes
		/// this method to its trade model's Callback.
		/// </summary>
		public void Callback(BoRequest request, BoRequestCallback callback)
		{
			_progress.Callback(request, callback);
		}

		public bool CanChangeSymbol
		{
			get { return _canChangeSymbol; }
			set { SetProperty(ref _canChangeSymbol, value); }
		}

		public ActionViewModel(IConfigurationStorage configurationStorage, Hooking.ISymbolSpy symbolSpy, IProgressViewModel progressViewModel, OrdersModel model)
		{
			_configurationStorage = configurationStorage;
			_progress = progressViewModel;
			_model = model;

			configurationStorage.ConfigurationUpdated += UpdateConfiguration; // model subs

			// Symbols must be loaded before the symbol spy is subscribed, because
			// SymbolSpyOnSymbolSelected searches it.
			UpdateConfiguration();

			_model.QuotesUpdated += ModelOnQuotesUpdated;

			symbolSpy.SymbolSelected += SymbolSpyOnSymbolSelected;
			// The form starts unlocked; AutoTradeViewModel clears this while auto trading runs.
			CanChangeSymbol = true;
			Command = new DelegateCommand<object>(OnSubmit);
		}

		private void ModelOnQuotesUpdated(BoQuote quote)
		{
			// Only the bid of a quote for the selected symbol's configured name updates the price.
			if (SelectedSymbol?.Configuration?.Name == quote?.Symbol)
			{
				CurrentPrice = quote.Bid;
			}
		}

		private void SymbolSpyOnSymbolSelected(string symbol)
		{
			// While locked, symbol picks from outside are ignored.
			if (!CanChangeSymbol)
				return;

			// A name not found in Symbols leaves the current selection unchanged.
			var sym = Symbols.FirstOrDefault(s => s.Configuration.Name == symbol);
			if (sym != null)
			{
				SelectedSymbol = sym;
			}
		}

		private void UpdateConfiguration()
		{
			Symbols = _configurationStorage.GetSymbols(IsAuto);
		}

		// получает данные с формы
		private void OnSubmit(object arg)
		{
			// Declared outside the try so the handler can log it; it is still null if the failure
			// came before Create.
			BoRequest request = null;
			try
			{
				if (SelectedSymbol == null)
					throw new InvalidOperationException("SelectedSymbol == null");
				// The command parameter must be a BinaryAction; any other value fails the cast and
				// goes to SubmitExceptionHandler, as does a null SelectedInterval.
				var action = (BinaryAction)arg;

				request = BoRequest.Create(action, (decimal)SelectedAmount, SelectedSymbol.Configuration.Name, SelectedInterval.Interval, SelectedInterval.PayoutInfo.WinPayout,
										    SelectedDeviation, IsAuto);
				// логируем запрос
				Logger.Info("Action button pressed: " + request);
				// отправляем запрос на подтверждение
				DoRequest(request);
			}
			catch (Exception ex)
			{
				SubmitExceptionHandler(request, ex);
			}
		}

		// вызывается когда была нажата клавиша подтверждения сделки
		public void DoRequest(BoRequest request)
		{
			try
			{
				// Confirm yields a bool task and the continuation runs OnSubmitConfirmed with its
				// result; this try only covers starting the confirmation.
				_progress.Confirm(request).ContinueWith(t => OnSubmitConfirmed(t.Result, request));
				// запускает диалог подтверждения, и по ответу будет продолжена работа 
			}
			catch (Exception ex)
			{
				SubmitExceptionHandler(request, ex);
			}
		}

		private void OnSubmitConfirmed(bool confirmed, BoRequest request)
		{
			// A declined confirmation sends nothing and produces no callback.
			if (!confirmed)
				return;

			try
			{
				// отображаем прогресс
				_progress.ShowProgress(request);
				// дата и время создания запроса
				request.Created = DateTime.Now;
				// передаем запрос в модель
				RequestSubmitted(request);
			}
			catch (Exception ex)
			{
				SubmitExceptionHandler(request, ex);
			}

		}

		private void SubmitExceptionHandler(BoRequest request, Exception ex)
		{
			Logger.Warn("Unable to open trade " + request, ex);
			// The error always carries an empty Guid, InvalidArgument and the InvalidData text,
			// whatever the exception was.
			_progress.Callback(request, BoRequestCallback.CreateError(Guid.Empty, RetCodes.InvalidArgument, Translations.InvalidData));
		}


		private readonly IConfigurationStorage _configurationStorage;
		private readonly IProgressViewModel _progress;
		private readonly OrdersModel _model;

		private SymbolInfo _selectedSymbol;
		private BinaryActionType _selectedActionType;
		private IntervalPayout _selectedInterval;
		private double _selectedAmount;
		private int _selectedDeviation;
		private IEnumerable<SymbolInfo> _symbols;
		private bool _isAuto;
		private decimal _currentPrice;
		private bool _canChangeSymbol;
	}
}
