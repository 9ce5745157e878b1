/*
 * Runs CapitalBroker through BrokerHost, which builds the broker, calls Connect, Send and
 * CancelOrder on it, and records each report as a text line such as "STATE ...", "ORDER ...",
 * "DEAL ..." or "INVENTORY ...". The tests block on those lines with WaitFor, or read them back
 * with After and Logged. SKServer.Instance is the server the broker talks to, and the tests steer
 * it with Drop, Fill, Announce and HoldSendReplies. The static constructor writes short timeouts
 * into the registry before any broker is built. The later tests reach private members by
 * reflection to check parsing, price and account rules directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Core;
using Core.BaseBroker;
using Microsoft.Win32;
using PopupNotification;
using SKCOMLib;
using Xunit;
using Broker = CapitalBroker.CapitalBroker;

namespace Backend.Tests
{
    /// <summary>CapitalBroker's jobs, started as the platform starts them, on the SKCOMLib stand-in.</summary>
    public class CapitalBrokerTests
    {
        /// <summary>
        /// The static constructor, the first test and every broker the tests build all read or
        /// write this key, so a value written here holds for the whole class.
        /// </summary>
        private static readonly string REG_PATH = GlobalData.GetInstance().ApplicationRegPath + @"\Broker\CapitalBroker";
        private static readonly Symbol TX = new Symbol("202703.TX", "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_FUTURE);
        private static readonly Symbol ZB = new Symbol("202703.ZB.CBT");
        private static readonly Symbol STOCK = new Symbol("2330", "TWSE", MarketType.TW_STOCK, CommodityCategory.Stock);
        /// <summary>
        /// These act both as the order kind passed to host.Send and as indexes into AccRecs. A
        /// normal login is therefore expected to list its futures, overseas futures and stock
        /// accounts in that order.
        /// </summary>
        private const int TF = 0, OF = 1, TS = 2;

        /// <summary>
        /// A static constructor runs once, before the class is first used, so every broker sees a 3
        /// connect timeout and a 2 ack timeout.
        /// </summary>
        static CapitalBrokerTests()
        {
            // Short timeouts, so that a test sees the reconnect loop and the ack check act.
            RegistryKey key = Registry.CurrentUser.CreateSubKey(REG_PATH);
            key.SetValue(Broker.CON_TIME_OUT_KEY, 3);
            key.SetValue(Broker.ACK_TIME_OUT_KEY, 2);
        }

        /// <summary>
        /// Returns only once the login has reached LoginOK. The caller owns the host and disposes
        /// it with using.
        /// </summary>
        private static BrokerHost<Broker> Connected(string id = "A123456789", string password = "pass1234")
        {
            var host = new BrokerHost<Broker>(() => new Broker());
            host.Connect("", id, password);
            host.WaitFor($"STATE {StateFlag.LoginOK}");
            return host;
        }

        [Fact]
        public void CreatingReadsTheTimeoutsWritesThemBackAndLoadsTheConverter()
        {
            // A value that does not parse must be replaced. The assertion below expects the broker
            // to write 10 back, while the connect timeout of 3 is kept as it is.
            Registry.CurrentUser.CreateSubKey(REG_PATH).SetValue(Broker.ACK_TIME_OUT_KEY, "not a number");
            try
            {
                using (var host = new BrokerHost<Broker>(() => new Broker()))
                {
                    Assert.Equal("10", Registry.CurrentUser.OpenSubKey(REG_PATH).GetValue(Broker.ACK_TIME_OUT_KEY).ToString());
                    Assert.Equal("3", Registry.CurrentUser.OpenSubKey(REG_PATH).GetValue(Broker.CON_TIME_OUT_KEY).ToString());
                    // The description must be the fixed prefix followed by exactly three digits.
                    Assert.Matches(@"^群益期貨-\d{3}$", host.Broker.BrokerDesc);
                    // SymbolConverter is a non-public instance property of BaseBroker, so it is
                    // read by reflection. Non-null means construction loaded the converter.
                    Assert.NotNull(typeof(BaseBroker).GetProperty("SymbolConverter", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Broker));
                }
            }
            finally
            {
                // Restores the 2 second ack timeout even when an assertion fails, so that later
                // tests still see the ack check act quickly.
                Registry.CurrentUser.CreateSubKey(REG_PATH).SetValue(Broker.ACK_TIME_OUT_KEY, 2);
            }
        }

        /// <summary>
        /// Each row gives the id, the password, param1, the number of accounts expected and the
        /// expected SubNo. A normal id yields 3 accounts, a SELF id yields 1, and a SUB id yields 1
        /// whose SubNo is the id itself.
        /// </summary>
        [Theory]
        [InlineData("A123456789", "pass1234", "TEST", 3, "")]
        [InlineData("SELF1234", "self1234", "", 1, "")]
        [InlineData("SUB12345678", "sub12345", "", 1, "SUB12345678")]
        public void ConnectsWithANormalASelfAndASubID(string id, string password, string param1, int accounts, string subNo)
        {
            using (var host = new BrokerHost<Broker>(() => new Broker()))
            {
                host.Connect("", id, password, param1);
                host.WaitFor($"STATE {StateFlag.LoginOK}");
                Assert.Equal(subNo, host.Broker.AccRecs[0].SubNo);
                // After with a wait of 0 gives the lines recorded so far. No certificate-failure
                // state may appear for any of the three logins.
                Assert.Empty(host.After(0, $"STATE {StateFlag.CapitalCertFailed}"));

                // A second login lists each account once, to the broker and to the platform.
                host.Broker.Disconnect();
                host.WaitFor($"STATE {StateFlag.Disconnected}");
                host.Connect("", id, password, param1);
                host.WaitFor($"STATE {StateFlag.LoginOK}");
                // Distinct and Count must both match, so the second login does not add the
                // accounts to AccRecs a second time. The last ACCOUNTS line must carry the same
                // count.
                Assert.Equal(accounts, host.Broker.AccRecs.Distinct().Count());
                Assert.Equal(accounts, host.Broker.AccRecs.Count);
                Assert.Equal($"ACCOUNTS {accounts}", host.After(0, "ACCOUNTS").Last());
            }
        }

        [Fact]
        public void AWrongPasswordFailsAndTheTimeoutLoopTriesAgain()
        {
            using (var host = new BrokerHost<Broker>(() => new Broker()))
            {
                host.Connect("", "A123456789", "wrong");
                // The failure must be seen twice: with the 3 connect timeout the loop tries again
                // and fails again.
                host.WaitFor($"STATE {StateFlag.AccountConnectFailed}");
                host.WaitFor($"STATE {StateFlag.AccountConnectFailed}");
                host.Broker.Disconnect();
                // Disconnecting while the loop is still connecting must give this
                // forced-disconnect message instead of the plain one.
                host.WaitFor($"STATE {StateFlag.Disconnected}: 連線途中執行強制斷線");
            }
        }

        [Fact]
        public void AMemberWithoutTheDeclarationIsRefusedAndNotTriedAgain()
        {
            using (var host = new BrokerHost<Broker>(() => new Broker()))
            {
                host.Connect("", "B223456789", "pass1234");
                host.WaitFor($"STATE {StateFlag.CapitalCertFailed}: 驗證會員資格失敗");
                // Waiting 4 seconds, longer than the 3 connect timeout, with no further STATE line
                // shows that a refused membership is not retried.
                Assert.Empty(host.After(4000, "STATE"));
            }
        }

        [Fact]
        public void DisconnectsWhenTheUserAsks()
        {
            using (var host = Connected())
            {
                host.Broker.Disconnect();
                host.WaitFor($"STATE {StateFlag.Disconnected}: 中斷連線");
            }
        }

        [Fact]
        public void ADrop3021ClearsTheAccountMarketsAndDisconnectsAfterThreeSeconds()
        {
            using (var host = Connected("SELF1234", "self1234"))
            {
                // The server drops the line with code 3021. No STATE may appear for 2 seconds,
                // then Disconnected must arrive within 5.
                SKServer.Instance.Drop(3021);
                Assert.Empty(host.After(2000, "STATE"));
                host.WaitFor($"STATE {StateFlag.Disconnected}", 5);
                // After the drop the account's market must be cleared to None.
                Assert.Equal(AccMarket.None, host.Broker.AccRecs[0].AccMarket);
            }
        }

        [Fact]
        public void SendsStockFuturesOptionsAndOverseasOrders()
        {
            using (var host = Connected())
            {
                // The sign of the quantity gives the side, so -1 sends a sell.
                Order stock = host.Send(TS, STOCK, 1000, 600);
                Order future = host.Send(TF, TX, 2, 18000);
                Order option = host.Send(TF, new Symbol("TXO18000C7", "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_OPTION), -1, 50);
                Order oversea = host.Send(OF, ZB, -1, 120.5);
                // NQ has no entry in the overseas product list, so the send fails with a message
                // that names the key NQ2703 (code plus yyMM).
                Order unknown = host.Send(OF, new Symbol("202703.NQ.CME"), 1, 15000);
                foreach (Order order in new[] { stock, future, option, oversea })
                {
                    host.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.ORDER_SEND_OK}");
                    host.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.ORDER_ORDER_OK} {OrderState.Ordered}");
                    Assert.False(string.IsNullOrEmpty(order.OrderNo));
                }
                host.WaitFor($"ORDER {unknown.OrderID} {OrderReplyFlag.ORDER_SEND_FAILED} {OrderState.New} qty=1 找不到指定外期商品NQ2703");
                // The logged API call shows that 202703.TX reaches the server as TXFC7.
                Assert.Single(host.Logged("bstrStockNo=TXFC7"));
                // With a denominator of 32, the price 120.5 is sent as the whole part 120 and the
                // numerator 16 (0.5 × 32).
                Assert.Single(host.Logged("bstrOrder=120, bstrOrderNumerator=16, bstrStockNo=ZB"));
                // TTime must consist of digits only.
                Assert.Matches(@"^\d+$", future.TTime);
            }
        }

        [Fact]
        public void StopOrdersGoThroughTheSmartOrderPathAndCancelInTheirFirstStage()
        {
            using (var host = Connected())
            {
                // A StopMarket order with a trigger of 17100 goes the smart-order way. Its replies
                // carry qty=0 until the cancel, which reports qty=1.
                Order stop = host.Send(TF, TX, 1, 17000, OrderPType.StopMarket, 17100);
                host.WaitFor($"ORDER {stop.OrderID} {OrderReplyFlag.ORDER_SEND_OK} {OrderState.SendOK} qty=0 智慧單送單成功");
                host.WaitFor($"ORDER {stop.OrderID} {OrderReplyFlag.ORDER_ORDER_OK} {OrderState.Ordered} qty=0 智慧單第一階段委託成功");
                host.Broker.CancelOrder(stop);
                host.WaitFor($"ORDER {stop.OrderID} {OrderReplyFlag.ORDER_CANCEL_OK} {OrderState.Canceled} qty=1 智慧單刪單成功");

                Order triggered = host.Send(TF, TX, 1, 17000, OrderPType.StopLimit, 17100);
                host.WaitFor($"ORDER {triggered.OrderID} {OrderReplyFlag.ORDER_ORDER_OK}");
                // Filling the triggered stop through its AmendOrderKey must first give a plain
                // order-OK and then the deal.
                Assert.True(SKServer.Instance.Fill(triggered.AmendOrderKey, 1, 17000));
                host.WaitFor($"ORDER {triggered.OrderID} {OrderReplyFlag.ORDER_ORDER_OK} {OrderState.Ordered} qty=0 委託成功");
                host.WaitFor($"DEAL {triggered.OrderID} {DealReplyFlag.DealFilled} 1@17000");

                // An overseas stop does not use the smart-order path. It gets the ordinary send
                // reply, state Sending, with a thread id in the message.
                Order overseaStop = host.Send(OF, new Symbol("202703.ES.CME"), 1, 4500.25, OrderPType.StopLimit, 4400);
                host.WaitFor($"ORDER {overseaStop.OrderID} {OrderReplyFlag.ORDER_SEND_OK} {OrderState.Sending} qty=0 送單成功: nThreaID=");
                host.WaitFor($"ORDER {overseaStop.OrderID} {OrderReplyFlag.ORDER_ORDER_OK}");
            }
        }

        [Fact]
        public void CancelsFuturesOverseasAndStockOrders()
        {
            using (var host = Connected())
            {
                // One order of each kind. Each cancel must report the order's full original
                // quantity, for example qty=1000 for the stock order.
                var orders = new[] { host.Send(TF, TX, 3, 18000), host.Send(OF, ZB, 2, 120), host.Send(TS, STOCK, 1000, 600) };
                foreach (Order order in orders)
                {
                    host.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.ORDER_ORDER_OK}");
                    host.Broker.CancelOrder(order);
                    host.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.ORDER_CANCEL_OK} {OrderState.Canceled} qty={order.O_Quantity} 刪單成功");
                }
                // Cancelling an order that is already cancelled must fail with Code=104, and the
                // order stays Canceled.
                host.Broker.CancelOrder(orders[0]);
                host.WaitFor($"ORDER {orders[0].OrderID} {OrderReplyFlag.ORDER_CANCEL_FAILED} {OrderState.Canceled} qty=0 刪單委託送出失敗: Code=104");
            }
        }

        [Fact]
        public void FillsReachTheHostAsDealsAndTheInventoryAsPositions()
        {
            // Two logins are open at once against the same server: a sub account and a normal
            // account.
            using (var host = Connected("SUB12345678", "sub12345"))
            using (var normal = Connected())
            {
                Order future = host.Send(TF, new Symbol("202706.MTX", "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_FUTURE), 3, 18000);
                host.WaitFor($"ORDER {future.OrderID} {OrderReplyFlag.ORDER_ORDER_OK}");
                SKServer.Instance.Fill(future.AmendOrderKey, 1, 18000);
                // Partial fills report a running total. Here 1 lot, then 2 more, gives filled=3
                // and the Filled state.
                host.WaitFor($"DEAL {future.OrderID} {DealReplyFlag.DealPartialFilled} 1@18000 single filled=1");
                SKServer.Instance.Fill(future.AmendOrderKey, 2, 18003);
                host.WaitFor($"DEAL {future.OrderID} {DealReplyFlag.DealFilled} 2@18003 single filled=3");
                Assert.Equal(OrderState.Filled, future.State);

                host.Broker.QueryInventory(host.Broker.AccRecs[0]);
                // The inventory price is the average of the fills: (1×18000 + 2×18003) / 3 =
                // 18002. The account shows as the account number joined to the sub id.
                host.WaitFor("INVENTORY 1234567-SUB12345678 202706.MTX.TAIFEX BUY 3@18002");

                Order oversea = normal.Send(OF, new Symbol("202706.ES.CME"), -2, 4500.25);
                normal.WaitFor($"ORDER {oversea.OrderID} {OrderReplyFlag.ORDER_ORDER_OK}");
                // Overseas fills are looked up by OrderNo, not by AmendOrderKey.
                SKServer.Instance.Fill(oversea.OrderNo, 2, 4500.25);
                normal.WaitFor($"DEAL {oversea.OrderID} {DealReplyFlag.DealFilled} 2@4500.25");
                normal.Broker.QueryInventory(normal.Broker.AccRecs[OF]);
                normal.WaitFor("INVENTORY 7654321- 202706.ES.CME SELL 2@4500.25");
                // A stock inventory query must add no INVENTORY line within 500 ms. It is only
                // logged, with Code=0.
                int inventory = normal.After(0, "INVENTORY").Count;
                normal.Broker.QueryInventory(normal.Broker.AccRecs[TS]);
                Assert.Equal(inventory, normal.After(500, "INVENTORY").Count);
                Assert.Single(normal.Logged("庫存查詢 TwStock: Account=9A950123456, Code=0"));
            }
        }

        [Fact]
        public void QueryingOrdersIsLoggedAsNotOffered()
        {
            using (var host = Connected())
            {
                // QueryOrder reports nothing to the host; it only writes this log line.
                host.Broker.QueryOrder(host.Broker.AccRecs[TF]);
                Assert.Single(host.Logged("群益下單無查詢委託單功能"));
            }
        }

        [Fact]
        public void ASendWithNoReplyPastTheAckTimeoutForcesADisconnect()
        {
            using (var host = Connected())
            {
                // The server holds back send replies, so with the 2 second ack timeout the broker
                // must disconnect within 6 seconds. The finally block releases the replies so that
                // later tests are not stalled.
                SKServer.Instance.HoldSendReplies(true);
                try
                {
                    host.Send(TF, TX, 1, 18000);
                    host.WaitFor($"STATE {StateFlag.Disconnected}", 6);
                    Assert.Single(host.Logged("沒有收到下單回報(Ack)，執行斷線"));
                }
                finally
                {
                    SKServer.Instance.HoldSendReplies(false);
                }
            }
        }

        [Fact]
        public void AnAnnouncementShowsAsAPopupThatTheNextConnectCloses()
        {
            using (var host = Connected())
            {
                // Reads the private popup list by reflection and keeps the same list object, so
                // the later checks see its contents after the reconnect.
                var notifications = (List<NotificationForm>)typeof(Broker).GetField("_notifications", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host.Broker);
                SKServer.Instance.Announce("maintenance at 18:00");
                // Used only as a 500 ms pause so the announcement can turn into a popup.
                host.After(500, "");
                NotificationForm popup = Assert.Single(notifications);
                Assert.Equal("maintenance at 18:00", popup.Controls[0].Text);

                // Connecting again must empty the list and dispose the popup that was open.
                host.Connect("", "A123456789", "pass1234");
                host.WaitFor($"STATE {StateFlag.LoginOK}");
                Assert.Empty(notifications);
                Assert.True(popup.IsDisposed);
            }
        }

        [Fact]
        public void TheOverseaProductListReceivedAtLoginIsSavedAtDisposeAndReadAtTheNextStart()
        {
            // The list is static and shared by every broker in the process. Clearing it after
            // dispose means the entry can only come back from the file read when the next broker
            // is built.
            var products = (Dictionary<string, string>)typeof(Broker).GetField("_OVERSEA_PRODUCTS", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Connected().Dispose();
            products.Clear();
            using (new BrokerHost<Broker>(() => new Broker()))
            {
                Assert.Equal("CBT;US Treasury Bond;ZB;30 Year Treasury Bond;202703;32;1", products["ZB2703"]);
            }
        }

        // The rules that the jobs rest on.

        [Fact]
        public void NewDataParsesFullLinesOnlyAndField48WhenPresent()
        {
            // Builds 48 comma-separated fields, each padded with spaces. The expected values show
            // that NewData trims them and reads fields 0, 2, 20 and 47.
            string line = string.Join(",", Enumerable.Range(0, 48).Select(i => " f" + i + " "));
            // 47 fields are too few, so nothing is parsed. A null line also leaves the fields null
            // instead of throwing.
            Assert.Null(new Broker.NewData(string.Join(",", Enumerable.Range(0, 47))).Type);
            Assert.Null(new Broker.NewData(null).KeyNo);
            var full = new Broker.NewData(line);
            Assert.Equal(("f0", "f2", "f20", "f47", null), (full.KeyNo, full.Type, full.Qty, full.SeqNo, full.OFSTPFlag));
            // A 49th field, when present, becomes OFSTPFlag.
            Assert.Equal("STP", new Broker.NewData(line + ", STP").OFSTPFlag);
        }

        [Fact]
        public void APreOrderOkReplyWithCode5TakesTheThirdKeyAndCancelsTheOrder()
        {
            using (var host = Connected())
            {
                Order working = host.Send(OF, ZB, 1, 120);
                host.WaitFor($"ORDER {working.OrderID} {OrderReplyFlag.ORDER_ORDER_OK}");
                Order stop = host.Broker.CreateOrder(host.Broker.AccRecs[OF], ZB, 120, 1, OrderPType.StopLimit, OrderEType.NewPosition, TimeInForce.RestOfDay);
                // The message is split on the full-width colon, and its third piece is the working
                // order's key.
                string message = "PRE ORDER OK#a：b：" + working.AmendOrderKey;
                // Calls the private ProcessSendReply with code 5 and a PRE ORDER OK message. The
                // stop must take the key from the message and be reported as cancelled.
                BrokerHost<Broker>.Call(host.Broker, "ProcessSendReply", ReplyWork.BuildSendFailedReply("99", message, message, new object[] { 99, 5, message }), stop);
                Assert.Equal(working.AmendOrderKey, stop.AmendOrderKey);
                host.WaitFor($"ORDER {stop.OrderID} {OrderReplyFlag.ORDER_CANCEL_OK} {OrderState.Canceled} qty=1");

                Order plain = host.Broker.CreateOrder(host.Broker.AccRecs[OF], ZB, 120, 1, OrderPType.Limit, OrderEType.NewPosition, TimeInForce.RestOfDay);
                message = "ORDER OK#KEY:123";
                // The same code 5 with a message that lacks the PRE prefix is treated as an
                // ordinary send failure.
                BrokerHost<Broker>.Call(host.Broker, "ProcessSendReply", ReplyWork.BuildSendFailedReply("98", message, message, new object[] { 98, 5, message }), plain);
                host.WaitFor($"ORDER {plain.OrderID} {OrderReplyFlag.ORDER_SEND_FAILED} {OrderState.SendFailed} qty=1 送單失敗");
            }
        }

        [Fact]
        public void OverseaPricesSplitIntoWholeAndTicksOfTheDenominator()
        {
            using (var host = new BrokerHost<Broker>(() => new Broker()))
            {
                // Inputs: price, denominator and a third value. Results come back as whole part,
                // numerator and denominator. Reflection writes out parameters back into the args
                // array, which is why the array is checked afterwards.
                object[] args = { 120.5, 32, 1.0, null, null, null };
                Assert.True((bool)BrokerHost<Broker>.Call(host.Broker, "ToOverseaFutPriceFormat", args));
                Assert.Equal(new object[] { "120", "16", "32" }, args.Skip(3));
                args = new object[] { 120.52, 32, 1.0, null, null, null };
                // 0.52 × 32 = 16.64, and the expected numerator "17" shows the value is rounded up
                // rather than cut off.
                BrokerHost<Broker>.Call(host.Broker, "ToOverseaFutPriceFormat", args);
                Assert.Equal("17", args[4]);
                args = new object[] { 4500.0, 1, 1.0, null, null, null };
                // A denominator of 1 returns false, with an empty numerator, "4500" as the whole
                // part and "1" as the denominator.
                Assert.False((bool)BrokerHost<Broker>.Call(host.Broker, "ToOverseaFutPriceFormat", args));
                Assert.Equal(new object[] { "4500", "", "1" }, args.Skip(3));
            }
        }

        [Fact]
        public void TheCachedProductListKeepsLaterMonthsAndLastMonthOnly()
        {
            DateTime now = DateTime.Now;
            var products = (Dictionary<string, string>)typeof(Broker).GetField("_OVERSEA_PRODUCTS", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            Func<DateTime, string> line = d => $"CME;Test;TST;Test;{d:yyyyMM};1;1";
            string path = Path.Combine(Application.StartupPath, "Log", "OSProd.txt");
            // Six lines: two and one months back, one year ahead, a short line, an empty line and
            // the current month. Only the keys for the previous month and next year are expected
            // to remain; the rest add no key.
            File.WriteAllLines(path, new[] { line(now.AddMonths(-2)), line(now.AddMonths(-1)), line(now.AddYears(1)), "short;line", "", line(now) });
            products.Clear();
            using (new BrokerHost<Broker>(() => new Broker()))
            {
                Assert.Equal(new[] { "TST" + now.AddMonths(-1).ToString("yyMM"), "TST" + now.AddYears(1).ToString("yyMM") }, products.Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void AccountModeFollowsTheIDsPrefixAndLength()
        {
            using (var host = new BrokerHost<Broker>(() => new Broker()))
            {
                // Calls the private GetAccountModeByID and turns its result into text.
                Func<string, string> mode = id => BrokerHost<Broker>.Call(host.Broker, "GetAccountModeByID", id).ToString();
                // Eight characters with SELF give SELF, and nine give Normal. Eleven characters
                // with SUB give SUB, and ten give Normal. Any other prefix gives Normal.
                Assert.Equal(new[] { "SELF", "Normal", "SUB", "Normal", "Normal" },
                    new[] { "SELF1234", "SELF12345", "SUB12345678", "SUB1234567", "A123456789" }.Select(mode));
            }
        }

        [Fact]
        public void InventoryLinesOfAnotherSubOrWithNoPositionOrTheWrongLayoutAreDropped()
        {
            using (var host = Connected("SUB12345678", "sub12345"))
            {
                // Calls the inventory callbacks directly with four lines: one for another sub id,
                // one marked ##, one without the sub fields, and one that is valid.
                BrokerHost<Broker>.Call(host.Broker, "SKCom_OnOpenInterestWithDetails", "TF,F0200001234567,TXFC7,B,1,0,18000000,,,,SUB99999999,F0200001234567");
                BrokerHost<Broker>.Call(host.Broker, "SKCom_OnOpenInterestWithDetails", "##,F0200001234567,,,,,,,,,SUB12345678,F0200001234567");
                BrokerHost<Broker>.Call(host.Broker, "SKCom_OnOpenInterestWithDetails", "TF,F0200001234567,TXFC7,B,1,0,18000000");
                // The only line that must produce INVENTORY: quantity -4 becomes SELL 4, and the
                // price 450025000 becomes 4500.25.
                BrokerHost<Broker>.Call(host.Broker, "SKCom_OnOverseaFutureOpenInterest", "CME,,F0200001234567,202703 ES,,S,-4,,450025000,,,SUB12345678,F0200001234567");
                host.WaitFor("INVENTORY 1234567-SUB12345678 202703.ES.CME SELL 4@4500.25");
                // No second INVENTORY line may follow within 300 ms, so the other three lines were
                // dropped.
                Assert.Empty(host.After(300, "INVENTORY"));
            }
        }
    }
}
