/*
 * Pins the text formats and rules of the shared public types. It covers request comments ("type
 * interval payout flags") and trade comments ("action payout% expiration flags"), both written and
 * parsed back, along with the outcome of each binary action. It also covers the mapping between
 * actions and action types, compact TimeSpan text, and ClientConfiguration's text. Each case fixes
 * a concrete string or result, so any format change breaks a test.
 */
using System;
using System.Globalization;
using System.Threading;
using TradePlugin.Shared.Public;
using Xunit;

namespace TradePlugin.Tests
{
    public class RequestCommentTests
    {
        [Fact]
        public void ToStringAndParseKeepTheComment()
        {
            // Written as "aw": "a" for automatic, then "w" for Webtrader; payout 80.5 is written
            // with a dot.
            var comment = new BoRequestComment { ActionType = BinaryActionType.OddEven, Interval = 60, Payout = 80.5m, IsAutomatic = true, CreatedBy = ClientType.Webtrader };

            var text = comment.ToString();
            var parsed = BoRequestComment.Parse(text);

            Assert.Equal("OddEven 60 80.5 aw", text);
            Assert.Equal(BinaryActionType.OddEven, parsed.ActionType);
            Assert.Equal(60, parsed.Interval);
            Assert.Equal(80.5m, parsed.Payout);
            Assert.True(parsed.IsAutomatic);
            Assert.Equal(ClientType.Webtrader, parsed.CreatedBy);
        }

        /// <summary>
        /// No creator letter means ExpertAdvisor, and "a" only sets automatic; with "wm" the result
        /// is Webtrader, not MobileWebtrader.
        /// </summary>
        [Theory]
        [InlineData("UpDown 60 80", false, ClientType.ExpertAdvisor)]
        [InlineData("UpDown 60 80 a", true, ClientType.ExpertAdvisor)]
        [InlineData("UpDown 60 80 m", false, ClientType.MobileWebtrader)]
        [InlineData("UpDown 60 80 n", false, ClientType.AndroidWebtrader)]
        [InlineData("UpDown 60 80 ai", true, ClientType.IosWebtrader)]
        [InlineData("UpDown 60 80 h", false, ClientType.HApp)]
        [InlineData("UpDown 60 80 wm", false, ClientType.Webtrader)]
        public void ParseReadsTheFlags(string text, bool automatic, ClientType createdBy)
        {
            var parsed = BoRequestComment.Parse(text);

            Assert.Equal(automatic, parsed.IsAutomatic);
            Assert.Equal(createdBy, parsed.CreatedBy);
        }

        [Fact]
        public void ToStringWithoutFlagsEndsWithSpace()
        {
            // Unlike the trade comment, a request comment without flags keeps its trailing space.
            Assert.Equal("UpDown 60 80 ", new BoRequestComment { ActionType = BinaryActionType.UpDown, Interval = 60, Payout = 80 }.ToString());
        }

        /// <summary>
        /// Null, a missing part, an unknown type, and a non-numeric interval or payout each raise
        /// ArgumentException.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("UpDown 60")]
        [InlineData("Sideways 60 80")]
        [InlineData("UpDown sixty 80")]
        [InlineData("UpDown 60 eighty")]
        public void ParseRejectsBadComments(string text)
        {
            Assert.Throws<ArgumentException>(() => BoRequestComment.Parse(text));
        }
    }

    public class TradeCommentTests
    {
        [Fact]
        public void ToStringAndParseKeepTheComment()
        {
            var comment = new BoTradeComment
            {
                Action = BinaryAction.Small,
                Payout = 75,
                Expiration = new DateTime(2024, 3, 5, 14, 30, 0),
                IsAutomatic = true,
                CreatedBy = ClientType.HApp
            };

            // BoTradeComment converts implicitly to string, and a null comment converts to null,
            // as checked further down.
            string text = comment;
            var parsed = BoTradeComment.Parse(text);

            // The expiration is written as two-digit year, month and day, a dash, then the time
            // with colons; "ah" means automatic and HApp.
            Assert.Equal("Small 75% 24.03.05-14:30:00 ah", text);
            Assert.Equal(BinaryAction.Small, parsed.Action);
            Assert.Equal(75m, parsed.Payout);
            Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), parsed.Expiration);
            // The parsed expiration is marked neither UTC nor local.
            Assert.Equal(DateTimeKind.Unspecified, parsed.Expiration.Kind);
            Assert.True(parsed.IsAutomatic);
            Assert.Equal(ClientType.HApp, parsed.CreatedBy);
        }

        [Fact]
        public void ToStringWritesTheExpirationWithColonsInAnyCulture()
        {
            // InvariantCulture is read-only, so a clone is changed to use "." as time separator,
            // proving the expiration text ignores the current culture.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.DateTimeFormat.TimeSeparator = ".";
            var previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
            try
            {
                var text = new BoTradeComment { Action = BinaryAction.Up, Payout = 80, Expiration = new DateTime(2024, 3, 5, 14, 30, 0) }.ToString();

                Assert.Equal("Up 80% 24.03.05-14:30:00", text);
                Assert.Equal(new DateTime(2024, 3, 5, 14, 30, 0), BoTradeComment.Parse(text).Expiration);
            }
            finally
            {
                // Restored in finally so later tests on this thread see the old culture even if an
                // assertion fails.
                Thread.CurrentThread.CurrentCulture = previous;
            }
        }

        [Fact]
        public void WithoutFlagsNothingTrailsAndNullConvertsToNull()
        {
            var comment = new BoTradeComment { Action = BinaryAction.Up, Payout = 80, Expiration = new DateTime(2024, 1, 2, 3, 4, 5) };

            Assert.Equal("Up 80% 24.01.02-03:04:05", comment.ToString());
            Assert.Null((string)(BoTradeComment)null);
            // An unknown flag letter falls back to ExpertAdvisor instead of failing.
            Assert.Equal(ClientType.ExpertAdvisor, BoTradeComment.Parse("Up 80% 24.01.02-03:04:05 x").CreatedBy);
        }

        [Fact]
        public void ParseRejectsBadComments()
        {
            // Null raises ArgumentNullException here, while a missing part or unknown action
            // raises ArgumentException, and an unreadable date raises FormatException.
            Assert.Throws<ArgumentNullException>(() => BoTradeComment.Parse(null));
            Assert.Throws<ArgumentException>(() => BoTradeComment.Parse("Up 80%"));
            Assert.Throws<ArgumentException>(() => BoTradeComment.Parse("Sideways 80% 24.01.02-03:04:05"));
            Assert.Throws<FormatException>(() => BoTradeComment.Parse("Up 80% 2024-01-02"));
        }
    }

    public class OutcomeRuleTests
    {
        [Theory]
        [InlineData(BinaryAction.Up, 1.1, 1.2, BinaryResult.Win)]
        [InlineData(BinaryAction.Up, 1.2, 1.1, BinaryResult.Loss)]
        [InlineData(BinaryAction.Down, 1.2, 1.1, BinaryResult.Win)]
        [InlineData(BinaryAction.Down, 1.1, 1.2, BinaryResult.Loss)]
        [InlineData(BinaryAction.Up, 1.1, 1.1, BinaryResult.Draw)]
        [InlineData(BinaryAction.Down, 1.1, 1.1, BinaryResult.Draw)]
        public void UpDownComparesOpenAndClose(BinaryAction action, double open, double close, BinaryResult result)
        {
            // Up wins on a higher close and Down on a lower one; equal prices give Draw for both.
            Assert.Equal(result, action.GetResult(open, close, 5));
        }

        /// <summary>
        /// 1.23457 at 5 digits ends in 7, so Odd and Big win; at 4 digits it reads 1.2346, so Even
        /// wins. 1.23454 ends in 4, so Small wins, and 54321.12345 ends in 5, which is odd and
        /// already counts as big.
        /// </summary>
        [Theory]
        [InlineData(BinaryAction.Odd, 1.23457, 5, BinaryResult.Win)]
        [InlineData(BinaryAction.Even, 1.23457, 5, BinaryResult.Loss)]
        [InlineData(BinaryAction.Even, 1.23457, 4, BinaryResult.Win)]
        [InlineData(BinaryAction.Big, 1.23457, 5, BinaryResult.Win)]
        [InlineData(BinaryAction.Small, 1.23457, 5, BinaryResult.Loss)]
        [InlineData(BinaryAction.Small, 1.23454, 5, BinaryResult.Win)]
        [InlineData(BinaryAction.Big, 1.23454, 5, BinaryResult.Loss)]
        [InlineData(BinaryAction.Odd, 54321.12345, 5, BinaryResult.Win)]
        [InlineData(BinaryAction.Small, 54321.12345, 5, BinaryResult.Loss)]
        public void OddEvenAndBigSmallReadTheLastVisibleDigit(BinaryAction action, double close, int digits, BinaryResult result)
        {
            // The open price does not count, so an equal open is no draw.
            Assert.Equal(result, action.GetResult(close, close, digits));
        }

        [Fact]
        public void ActionsAndTypesMatch()
        {
            // Both actions of every action type map back to that type.
            foreach (BinaryActionType type in Enum.GetValues(typeof(BinaryActionType)))
            {
                var actions = type.GetActions();
                Assert.Equal(type, actions.Item1.ToActionType());
                Assert.Equal(type, actions.Item2.ToActionType());
            }

            Assert.Equal(Tuple.Create(BinaryAction.Big, BinaryAction.Small), BinaryActionType.BigSmall.GetActions());
            // An undefined action value and an OddEven action given to the UpDown rule both raise
            // ArgumentOutOfRangeException.
            Assert.Throws<ArgumentOutOfRangeException>(() => ((BinaryAction)9).ToActionType());
            Assert.Throws<ArgumentOutOfRangeException>(() => BinaryAction.Odd.GetResultUpDown(1, 2));
        }

        /// <summary>
        /// Zero parts are dropped and "0s" is written only when all are zero; 90061 = 86400 + 3600
        /// + 60 + 1 gives "1d 1h 1m 1s".
        /// </summary>
        [Theory]
        [InlineData(0, "0s")]
        [InlineData(90, "1m 30s")]
        [InlineData(3600, "1h")]
        [InlineData(90061, "1d 1h 1m 1s")]
        public void ToStringExtShowsNonZeroParts(int seconds, string text)
        {
            Assert.Equal(text, TimeSpan.FromSeconds(seconds).ToStringExt());
        }
    }

    public class ClientConfigurationTests
    {
        [Fact]
        public void ToStringListsSymbolsAndPayouts()
        {
            var id = Guid.NewGuid();
            var configuration = new ClientConfiguration(id)
            {
                Symbols = new[] { new ClientSymbolConfiguration { Name = "EURUSD", ActionTypes = new[] { BinaryActionType.UpDown, BinaryActionType.OddEven } } },
                PayoutConfigurations = new[]
                {
                    new ClientPayoutConfiguration
                    {
                        Symbols = new[] { "EURUSD" },
                        Intervals = new[] { 90 },
                        PayoutInfo = new PayoutInfo { WinPayout = 80 },
                        AutoTradeEnabled = true
                    }
                }
            };

            var lines = configuration.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            Assert.Equal("GUID:" + id, lines[0]);
            Assert.Equal("Symbols: ", lines[1]);
            Assert.Equal("\t1. EURUSD (UpDown, OddEven)", lines[2]);
            Assert.Equal("Payouts: ", lines[3]);
            // Interval 90 seconds is shown as 00:01:30, and the refunds not set print as 0%.
            Assert.Equal("\t1. Symbols: EURUSD, Payouts: Payout(Win 80%, DrawRefund 0%, LossRefund 0%), Intervals = 00:01:30, AutoTrade = True", lines[4]);
        }

        [Fact]
        public void ToStringWithoutArraysKeepsTheHeadings()
        {
            var id = Guid.NewGuid();
            // Without symbols or payouts, all three headings are still written, each ending in a
            // new line.
            Assert.Equal("GUID:" + id + Environment.NewLine + "Symbols: " + Environment.NewLine + "Payouts: " + Environment.NewLine,
                new ClientConfiguration(id).ToString());
        }
    }
}
