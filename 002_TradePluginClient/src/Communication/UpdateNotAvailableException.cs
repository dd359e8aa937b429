/*
 * An internal exception type that carries a message and, through the second constructor, the
 * exception that caused it.
 */
using System;

namespace TradePlugin.Client.Communication {
    internal class UpdateNotAvailableException : Exception {
        public UpdateNotAvailableException(string message) : base(message) {
        }

        public UpdateNotAvailableException(string message, Exception inner) : base(message, inner) {
        }
    }
}
