using System;
using System.Runtime.Serialization;

namespace TradePlugin.Proxy.Data
{
    /// <summary>
    /// The terminal's answer to a request: the opened ticket, or an error.
    /// </summary>
    public class BoRequestCallback
    {
        public Guid Guid { get; set; }
        public int Ticket { get; set; }
        public bool IsError { get; set; }
        /// <summary>
        /// Crosses WCF as ErrorCode, so that a code the enum does not name still arrives.
        /// </summary>
        [IgnoreDataMember]
        public RetCodes Error { get; set; }
        public int ErrorCode { get { return (int)Error; } set { Error = (RetCodes)value; } }
        public string ErrorDescription { get; set; }

        public static BoRequestCallback CreateError(Guid guid, RetCodes error, string errorDescription)
        {
            return new BoRequestCallback { Guid = guid, IsError = true, Error = error, ErrorDescription = errorDescription };
        }

        public override string ToString()
        {
            return IsError
                ? string.Format("#{0} error {1} ({2}): {3}", Guid, Error, (int)Error, ErrorDescription)
                : string.Format("#{0} ticket {1}", Guid, Ticket);
        }
    }
}
