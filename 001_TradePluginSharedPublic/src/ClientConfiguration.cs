/*
 * Holds one client's settings, with an Id fixed at construction (the setter is private) and
 * settable arrays of securities, symbols, payouts and server URLs. ToString renders the Id,
 * symbols and payouts as numbered text.
 */
using System;
using System.Text;

namespace TradePlugin.Shared.Public
{
    public class ClientConfiguration
    {
        public Guid Id
        {
            get;
            private set;
        }

        public SecurityConfiguration[] Securities
        {
            get;
            set;
        }

        public ClientSymbolConfiguration[] Symbols
        {
            get;
            set;
        }

        public ClientPayoutConfiguration[] PayoutConfigurations
        {
            get;
            set;
        }

        public string[] ServerUrls
        {
            get;
            set;
        }

        public int UtcOffset
        {
            get;
            set;
        }

        public int RequestPeriod
        {
            get;
            set;
        }

        public ClientConfiguration(Guid id)
        {
            Id = id;
            // Every new instance starts with RequestPeriod 10000 until a caller overwrites it
            // through the public setter.
            RequestPeriod = 10000;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();

            // Only Id, Symbols and PayoutConfigurations reach the output, while Securities,
            // ServerUrls, UtcOffset and RequestPeriod are not printed.
            builder.AppendLine($"GUID:{Id}");

            // Each heading is written even when its array is null, so an unset list shows as a
            // bare heading.
            builder.AppendLine("Symbols: ");
            if (Symbols != null)
            {
                for (int i = 0; i < Symbols.Length; i++)
                {
                    // Numbering starts at 1, so Symbols[0] prints as a tab, "1. " and that
                    // element's ToString text.
                    builder.AppendFormat("\t{0}. {1}", i + 1, Symbols[i]);
                    builder.AppendLine();
                }
            }

            builder.AppendLine("Payouts: ");
            if (PayoutConfigurations != null)
            {
                for (int i = 0; i < PayoutConfigurations.Length; i++)
                {
                    builder.AppendFormat("\t{0}. {1}", i + 1, PayoutConfigurations[i]);
                    builder.AppendLine();
                }
            }
            return builder.ToString();
        }
    }
}
