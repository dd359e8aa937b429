/*
 * Connects a NewOrderModel to the shared action view model. Requests submitted through Base go to
 * model.SendRequest, and the model's callbacks are passed back to Base.Callback. Its message
 * requests appear as dialogs. All wiring happens once, in the constructor.
 */
using MahApps.Metro.Controls.Dialogs;
using TradePlugin.Client.Extensions;
using TradePlugin.Client.Models;
using TradePlugin.Proxy.Data;

namespace TradePlugin.Client.ViewModels
{
    public class NewOrderViewModel
    {
        private readonly IDialogCoordinator _dialogCoordinator;
        public IActionViewModel Base { get; private set; }

        public NewOrderViewModel(NewOrderModel model, IActionViewModel baseViewModel, IDialogCoordinator dialogCoordinator)
        {
            Base = baseViewModel;
            _dialogCoordinator = dialogCoordinator;
            Base.RequestSubmitted += model.SendRequest;
            model.Callback += ModelOnCallback;
            model.MessageRequest += ModelOnMessageRequest;
        }

        private void ModelOnMessageRequest(object sender, Data.MessageEventArgs e)
        {
            _dialogCoordinator.ShowDefaultMessageAsync(this, e.Title, e.Message);
        }

        /// <summary>
        /// Forwards unchanged, so the progress and result handling stays in Base.
        /// </summary>
        private void ModelOnCallback(BoRequest request, BoRequestCallback callback)
        {
            Base.Callback(request, callback);
        }
    }
}
