using System;

namespace TradePlugin.Client.Data
{
    /// <summary>
    /// A message that a model asks the view to show.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(string title, string message)
        {
            Title = title;
            Message = message;
        }

        public string Title { get; private set; }

        public string Message { get; private set; }
    }
}
