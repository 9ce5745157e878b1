/*
 * Runs CapitalSpeedyBroker through BrokerHost against SpeedyServer.Instance, which the tests steer
 * with Fill and Drop. A login takes one of three forms: a host with a port (proxy), an empty host
 * with the address in param1 (DMA), or DMA with "id|password" in param2 (self DMA). The tests
 * cover login failures, sends, rejections, cancels, fills, and deals recovered by QueryOrder after
 * a drop. The private ParseSpeedyParam is called by reflection to check each form directly.
 */
using CapitalSpeedyBroker;
using Core.BaseBroker;
using SpeedyAPI32;
using Xunit;
using Broker = CapitalSpeedyBroker.CapitalSpeedyBroker;

namespace Backend.Tests
{
    /// <summary>CapitalSpeedyBroker's jobs, started as the platform starts them, on the SKCOMLib and SpeedyAPI32 stand-ins.</summary>
    public class CapitalSpeedyBrokerTests
    {
        /// <summary>
        /// The same address is used either as the host or as param1, and which one it is selects
        /// the login form.
        /// </summary>
        private const string SPEEDY = "127.0.0.1:8800";
        private static readonly Symbol TX = new Symbol("TXFC7", "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_FUTURE);

        /// <summary>
        /// The generic form lets the helper build any Broker type with a public parameterless
        /// constructor. It waits for Connected with its completion text, not for LoginOK.
        /// </summary>
        private static BrokerHost<T> Connected<T>(string host, string id, string password, string param1 = "", string param2 = "") where T : Broker, new()
        {
            var broker = new BrokerHost<T>(() => new T());
            broker.Connect(host, id, password, param1, param2);
            broker.WaitFor($"STATE {StateFlag.Connected}: 連線完成");
            return broker;
        }

        /// <summary>
        /// Rows in order: proxy, DMA with a password in param2, and self DMA with "id|password" in
        /// param2.
        /// </summary>
        [Theory]
        [InlineData(SPEEDY, "A123456789", "pass1234", "", "")]
        [InlineData("", "A123456789", "pass1234", SPEEDY, "pass1234")]
        [InlineData("", "SELF1234", "self1234", SPEEDY, "speedy01|sp0001")]
        public void ConnectsThroughTheProxyByDmaAndBySelfDma(string host, string id, string password, string param1, string param2)
        {
            using (var speedy = Connected<Broker>(host, id, password, param1, param2))
            {
                speedy.WaitFor("ACCOUNTS 1");
                Assert.True(speedy.Broker.IsBrokerConnected);
            }
        }

        [Fact]
        public void ParametersThatFitNoFormAreRefusedWithAWarning()
        {
            using (var speedy = new BrokerHost<Broker>(() => new Broker()))
            {
                // Giving both the host and param1 fits no form. No STATE may appear within 1.5
                // seconds, and the warning masks the password as ***.
                speedy.Connect(SPEEDY, "A123456789", "pass1234", SPEEDY);
                Assert.Empty(speedy.After(1500, "STATE"));
                Assert.Single(speedy.Logged("連線參數設定錯誤：Host=127.0.0.1:8800, ID=A123456789, Pwd=***, P1=127.0.0.1:8800"));
            }
        }

        [Fact]
        public void AFailedLoginOrNoAccountReportsItsState()
        {
            using (var speedy = new BrokerHost<Broker>(() => new Broker()))
            {
                speedy.Connect(SPEEDY, "A123456789", "wrong");
                // A wrong password gives ConnectError with the server's code 101.
                speedy.WaitFor($"STATE {StateFlag.ConnectError}: 登入失敗: 主機位置=127.0.0.1:8800, ID=A123456789, 錯誤代碼=101");
                speedy.Connect(SPEEDY, "D423456789", "pass1234");
                // This id logs in, but no account arrives, so LoginFailed is reported within 15
                // seconds.
                speedy.WaitFor($"STATE {StateFlag.LoginFailed}: 取得帳號失敗或逾時無法取得帳號", 15);
            }
        }

        [Fact]
        public void DisconnectingClosesTheSpeedyConnection()
        {
            using (var speedy = Connected<Broker>(SPEEDY, "A123456789", "pass1234"))
            {
                speedy.Broker.Disconnect();
                // Even a disconnect the user asked for is reported as AbnormalDisconnected, and
                // IsBrokerConnected turns false.
                speedy.WaitFor($"STATE {StateFlag.AbnormalDisconnected}: 伺服器連線中斷");
                Assert.False(speedy.Broker.IsBrokerConnected);
            }
        }

        [Fact]
        public void SendsOrdersAndReportsTheServersRejection()
        {
            using (var speedy = Connected<Broker>(SPEEDY, "A123456789", "pass1234"))
            {
                // A quantity of -2 gives a Sell order, and the OrderNo must start with S.
                Order order = speedy.Send(0, TX, -2, 18000);
                speedy.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.OrderOk} {OrderState.Ordered} qty=0 委託成功");
                Assert.Equal(OrderSide.Sell, order.O_Side1);
                Assert.StartsWith("S", order.OrderNo);

                // A price of 0 is rejected by the server, and the rejection text is passed through
                // with state OrderFailed.
                Order bad = speedy.Send(0, TX, 1, 0);
                speedy.WaitFor($"ORDER {bad.OrderID} {OrderReplyFlag.OrderRejected} {OrderState.OrderFailed} qty=0 The price must be above zero");
            }
        }

        [Fact]
        public void CancelsAWorkingOrderAndReportsARefusedCancelOfAFilledOrderAsFailed()
        {
            using (var speedy = Connected<Broker>(SPEEDY, "A123456789", "pass1234"))
            {
                Order order = speedy.Send(0, TX, 2, 18000);
                speedy.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.OrderOk}");
                speedy.Broker.CancelOrder(order);
                speedy.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.CancelOk} {OrderState.Canceled}");

                Order filled = speedy.Send(0, TX, 3, 18000);
                speedy.WaitFor($"ORDER {filled.OrderID} {OrderReplyFlag.OrderOk}");
                // Filling all 3 lots gives DealDone. The later cancel must report CancelFailed
                // with the order left Filled, and neither CancelOk nor OrderRejected may follow.
                Assert.True(SpeedyServer.Instance.Fill(filled.OrderNo, 3, 18000));
                speedy.WaitFor($"DEAL {filled.OrderID} {DealReplyFlag.DealDone} 3@18000 single filled=3");
                speedy.Broker.CancelOrder(filled);
                speedy.WaitFor($"ORDER {filled.OrderID} {OrderReplyFlag.CancelFailed} {OrderState.Filled}");
                Assert.Empty(speedy.After(500, $"ORDER {filled.OrderID} {OrderReplyFlag.CancelOk}"));
                Assert.Empty(speedy.After(0, $"ORDER {filled.OrderID} {OrderReplyFlag.OrderRejected}"));
            }
        }

        [Fact]
        public void FillsReachTheHostAsDealsAndFillsMissedWhileAwayAsOneSummaryAfterARecovery()
        {
            using (var speedy = Connected<Broker>(SPEEDY, "A123456789", "pass1234"))
            {
                Order order = speedy.Send(0, TX, 4, 18000);
                speedy.WaitFor($"ORDER {order.OrderID} {OrderReplyFlag.OrderOk}");
                Assert.True(SpeedyServer.Instance.Fill(order.OrderNo, 1, 18000));
                // While connected, each fill is its own OnDeal with a running total, here filled=1
                // and then filled=2.
                speedy.WaitFor($"DEAL {order.OrderID} {DealReplyFlag.OnDeal} 1@18000 single filled=1");
                SpeedyServer.Instance.Fill(order.OrderNo, 1, 18000);
                speedy.WaitFor($"DEAL {order.OrderID} {DealReplyFlag.OnDeal} 1@18000 single filled=2");

                SpeedyServer.Instance.Drop();
                speedy.WaitFor($"STATE {StateFlag.AbnormalDisconnected}");
                // These two fills happen while the broker is disconnected, so they reach it only
                // through QueryOrder after the reconnect.
                SpeedyServer.Instance.Fill(order.OrderNo, 1, 18001);
                SpeedyServer.Instance.Fill(order.OrderNo, 1, 18002);
                speedy.Connect(SPEEDY, "A123456789", "pass1234");
                speedy.WaitFor($"STATE {StateFlag.Connected}");
                speedy.Broker.QueryOrder(speedy.Broker.AccRecs[0]);
                // The missed fills arrive as one summary deal: 2 lots, priced 18002 (the last
                // fill), filled=4, and the order becomes Filled.
                speedy.WaitFor($"DEAL {order.OrderID} {DealReplyFlag.DealDone} 2@18002 summary filled=4");
                Assert.Equal(OrderState.Filled, order.State);

                speedy.Broker.QueryOrder(speedy.Broker.AccRecs[0]);
                // A second query must add no DEAL within a second. Each query still writes its own
                // recovery-end log line, so there are two.
                Assert.Empty(speedy.After(1000, "DEAL"));
                Assert.Equal(2, speedy.Logged("Orders recover end: ").Length);
            }
        }

        [Fact]
        public void QueryingInventoryIsLoggedAsNotOffered()
        {
            using (var speedy = new BrokerHost<Broker>(() => new Broker()))
            {
                // Accepts a null account, because the call only writes a log line.
                speedy.Broker.QueryInventory(null);
                Assert.Single(speedy.Logged("群益Speedy未提供庫存查詢"));
            }
        }

        // The rules that the jobs rest on.

        [Fact]
        public void TheLogonReplyReportsBadLogonsAnotherLogonAndAMissingCertificate()
        {
            using (var speedy = new BrokerHost<Broker>(() => new Broker()))
            {
                // DMA with a wrong param2 password must report the server's logon text.
                speedy.Connect("", "A123456789", "pass1234", SPEEDY, "wrong");
                speedy.WaitFor($"STATE {StateFlag.LoginFailed}: 登入失敗:The logon ID, password or account is wrong");
                using (var first = Connected<Broker>(SPEEDY, "A123456789", "pass1234"))
                {
                    // While the first host is still logged in with this id, a second login must be
                    // refused as logged on elsewhere.
                    speedy.Connect(SPEEDY, "A123456789", "pass1234");
                    speedy.WaitFor($"STATE {StateFlag.LoginFailed}: 登入失敗，此帳號已登入:A123456789 is logged on elsewhere");
                }
                speedy.Connect(SPEEDY, "SELF5678", "self5678");
                // A SELF id with no certificate data must fail before any connection is made.
                speedy.WaitFor($"STATE {StateFlag.LoginFailed}: 找不到SELF5678憑證資料");
            }
        }

        [Fact]
        public void ParseSpeedyParamReadsEachFormAndRefusesTheRest()
        {
            // The host is not disposed here; only its broker is used, for direct calls.
            var broker = new BrokerHost<Broker>(() => new Broker()).Broker;
            System.Func<string, string, string, string, string, CapitalSpeedyConnectParam> parse = (host, id, pwd, p1, p2) =>
                (CapitalSpeedyConnectParam)BrokerHost<Broker>.Call(broker, "ParseSpeedyParam", new BrokerConnectParam { ConnectHost = host, ConnectID = id, ConnectPwd = pwd, ConnectParam_1 = p1, ConnectParam_2 = p2 });
            // Proxy: the SKLib id is the part before the slash, while the Speedy id keeps the
            // whole string. The host splits into IP and port 8800, and ConnKey is the id followed
            // by "-s".
            var proxy = parse(SPEEDY, "A123456789/x", "pw", "", "");
            Assert.Equal(("Proxy", "A123456789", "A123456789/x", "pw", "127.0.0.1", 8800, "A123456789/x-s"),
                (proxy.LoginType.ToString(), proxy.SKLibLoginID, proxy.SpeedyLoginID, proxy.SpeedyLoginPwd, proxy.SpeedyHost, proxy.SpeedyPort, proxy.ConnKey));
            var dma = parse("", "A123456789", "pw", SPEEDY, "");
            // DMA: the Speedy login id is the id, and the expected password is "12345" rather than
            // the "pw" that was given.
            Assert.Equal(("DMA", "A123456789", "12345"), (dma.LoginType.ToString(), dma.SpeedyLoginID, dma.SpeedyLoginPwd));
            var self = parse("", "SUB1234/x", "pw", SPEEDY, "sp|spw");
            // Self DMA: param2 splits on | into the Speedy id and password, and the SKLib id is
            // again cut at the slash.
            Assert.Equal(("DMA_Self", "SUB1234", "sp", "spw"), (self.LoginType.ToString(), self.SKLibLoginID, self.SpeedyLoginID, self.SpeedyLoginPwd));
            // Null results: self DMA without a bar in param2, a host without a port, a param1
            // without a port, and both host and param1 set.
            Assert.Null(parse("", "SELF1234", "pw", SPEEDY, "no bar"));
            Assert.Null(parse("localhost", "A123456789", "pw", "", ""));
            Assert.Null(parse("", "A123456789", "pw", "127.0.0.1", ""));
            Assert.Null(parse(SPEEDY, "A123456789", "pw", SPEEDY, ""));
        }
    }
}
