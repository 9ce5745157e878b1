/*
 * Implements BaseBroker for a Speedy order connection that logs in through the SKCom libraries.
 * doConnect logs in to SKCenter, initializes the order library, and waits for SKCom_OnAccount to
 * fill _AccRecs. It then queues the broker on a static list. A single background thread, shared by
 * all instances, drains the disconnect list before the connect list, one broker per 500 ms pass,
 * calling EnableConnect or DisableConnect. The connection's own callbacks then complete the logon.
 * Orders and cancels are built into Speedy messages and sent on `_speedyInvoke`'s thread. The NID
 * links each order in `_orderPool` to its later execution reports.
 */
using System;
using System.Linq;
using System.Threading;
using CapitalCom;
using Core.BaseBroker;
using Core.BaseBroker.Attributes;
using ExtLib;
using KwayExceptionLib;
using KWTools.NetworkSupport;
using SKCOMLib;
using SpeedyAPI32;
using Order = Core.BaseBroker.Order;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace CapitalSpeedyBroker
{
    [CanEditParam]
    [CapitalSpeedyLogUpload]
    [Description(BROKER_NAME)]
    [DefaultBrokerConnectFile(BROKER_NAME)]
    public partial class CapitalSpeedyBroker : BaseBroker
    {
        /// <summary>
        /// Guards both static sets. ConnectToSpeedy, DisconnectFromSpeedy and Thread_Connection all
        /// take it.
        /// </summary>
        private static object _CONNECTION_LOCK;
        private static Thread _CONNECTION_THREAD;
        /// <summary>
        /// A broker sits in at most one of the two sets: joining one removes it from the other, and
        /// the HashSet ignores a repeated request.
        /// </summary>
        private static HashSet<CapitalSpeedyBroker> _CONNECTION_LIST;
        private static HashSet<CapitalSpeedyBroker> _DISCONNECTION_LIST;

        /// <summary>
        /// Runs once, when the type is first used. IsBackground keeps the endless loop from holding
        /// the process open.
        /// </summary>
        static CapitalSpeedyBroker()
        {
            _SELF_BROKER = "F020";
            _CONNECTION_LOCK = new object();
            _CONNECTION_LIST = new HashSet<CapitalSpeedyBroker>();
            _DISCONNECTION_LIST = new HashSet<CapitalSpeedyBroker>();
            _CONNECTION_THREAD = new Thread(Thread_Connection);
            _CONNECTION_THREAD.IsBackground = true;
            _CONNECTION_THREAD.Start();
        }
        private static void Thread_Connection()
        {
            while (true)
            {
                // Each pass handles at most one broker, so successive connects or disconnects are
                // at least 500 ms apart.
                Thread.Sleep(500);

                bool isConnectAction = false;
                CapitalSpeedyBroker broker = null;

                lock (_CONNECTION_LOCK)
                {
                    // Pending disconnects win over connects. First on a HashSet does not promise
                    // any order among the brokers queued at the same time.
                    if (_DISCONNECTION_LIST.Count > 0)
                    {
                        broker = _DISCONNECTION_LIST.First();
                        _DISCONNECTION_LIST.Remove(broker);
                        isConnectAction = false;
                    }
                    else if (_CONNECTION_LIST.Count > 0)
                    {
                        broker = _CONNECTION_LIST.First();
                        _CONNECTION_LIST.Remove(broker);
                        isConnectAction = true;
                    }
                }
                // The connect or disconnect call runs outside the lock, so a slow Connect does not
                // block other brokers from queuing requests.
                if (broker != null)
                {
                    if (isConnectAction)
                    {
                        broker.EnableConnect();
                    }
                    else
                    {
                        broker.DisableConnect();
                    }
                }
            }
        }

        public bool IsBrokerConnected { get; private set; }

        public CapitalSpeedyBroker()
        {
            //光是這行就會招致UI的消息幫浦運作，必須在主要執行緒上宣告
            _speedyInvoke.CreateControl();

            // The subscriptions below use `_speedyConn`, which is created by its field initializer
            // before this constructor body runs.
            BindSKCom();
            _speedyConn.OnConnected += Speedy_OnConnected;
            _speedyConn.OnDisconnected += Speedy_OnDisconnected;
            _speedyConn.OnLogonReply += Speedy_OnLogonReply;
            _speedyConn.OnExecutionReport += Speedy_OnExecutionReport;
            _speedyConn.OnRecoverFinished += Speedy_OnRecoverFinished;
        }

        #region ::Speedy::

        public const string BROKER_NAME = "群益Speedy";
        private static string _SELF_BROKER;

        private bool _isSelfAccount;
        private CapitalSpeedyConnectParam _speedyConnParam;
        private SKCenterLib _centerLib;
        private SKOrderLib _orderLib;
        private SKReplyLib _replyLib;
        
        /// <summary>
        /// Speedy calls and callback bodies are marshalled onto the thread that created this
        /// Control through Invoke or BeginInvoke, which need the handle made by CreateControl.
        /// </summary>
        private Control _speedyInvoke =  new Control();
        private CapitalCom.SKCom _com = CapitalCom.SKCom.GetInstance();
        private OrderConnection _speedyConn = new OrderConnectionClass();
        private HashSet<string> _initializeSpeedyKey = new HashSet<string>();
        

        // Broker ID
        public override string BrokerID { get; } = "CF";

        // 送單需要的Tag
        public override string ArkOrdID { get; } = "ORDER_CF";

        /// <summary>
        /// 建立新的委託單
        /// </summary>
        /// <param name="acc">委託使用的帳號</param>
        /// <param name="symb">交易使用的商品</param>
        /// <param name="pri">委託價格</param>
        /// <param name="qty">委託量</param>
        /// <param name="ptype">委託價格類別</param>
        /// <param name="etype">新倉或平倉</param>
        /// <param name="tif">委託效期</param>
        /// <param name="log">委託備註訊息</param>
        /// <returns></returns>
        public override Order CreateOrder(AccRec acc, Symbol symb, double pri,
            int qty, OrderPType ptype, OrderEType etype,
            TimeInForce tif, string log = "")
        {
            return new CapitalSpeedyOrder(acc, symb, pri, qty, ptype, etype, tif, log);
        }

        #endregion

        #region ::BaseBroker override::

        /// <summary>
        /// Broker進行連線時的動作
        /// doConnect背後會以一個Thread來運作
        /// 並且BaseBroker會做timeout轉換的處理
        /// 一旦連線等待時間逾時時，將會主動停止doConnect()，回報bConnectTimeout的狀態
        /// 請特別注意，doConnect內的任何動作可能會發生無法回復的情形，因為doConnect的
        /// 運作Thread已經被中斷；所以最好情況是doConnect內不要執行重要的動作
        /// 避免不能預期的狀況發生
        /// </summary>
        /// <param name="cParam">連線的參數值，各家Broker自行定義其參數內容</param>
        /// <returns></returns>
        protected override bool doConnect(IBrokerConnectParam cParam)
        {
            // A reconnect while connected first calls Disconnect and waits one second before the
            // parameters are parsed again.
            if (IsBrokerConnected)
            {
                Disconnect();
                Thread.Sleep(1000);
            }
            _speedyConnParam = ParseSpeedyParam(cParam);

            if (_speedyConnParam == null)
            {
                WarnLog($"連線參數設定錯誤：Host={cParam.ConnectHost}, ID={cParam.ConnectID}, Pwd=***, P1={cParam.ConnectParam_1}, P2=***");
                return false;
            }
            string msg;
            int ret = -1;

            // Cleared before the login, so the account wait below only sees accounts reported by
            // this connect.
            _AccRecs.Clear();
            IsBrokerConnected = false;

            var accMode = GetAccountModeByID(_speedyConnParam.SKLibLoginID);
            // SELF and SUB IDs both set _isSelfAccount, which changes the Data string that
            // doSendOrder builds.
            _isSelfAccount = accMode != ECapitalLoginAccountMode.Normal;

            ret = _centerLib.SKCenterLib_Login(_speedyConnParam.SKLibLoginID, _speedyConnParam.SKLibLoginPwd);
            // Return codes 0, 2003 and 2004 let the connect continue. Any other code reports
            // ConnectError and fails.
            switch (ret)
            {
                case 0: break;
                case 2003: break;
                default:
                    if (ret != 2004)
                    {
                        msg = $"登入失敗: 主機位置={cParam.ConnectHost}, ID={cParam.ConnectID}, 錯誤代碼={ret}, Msg={_centerLib.SKCenterLib_GetReturnCodeMessage(ret)}";
                        WarnLog(msg);
                        doConnectionState(StateFlag.ConnectError, msg);
                        return false;
                    }
                    break;
            }
            ret = _orderLib.SKOrderLib_Initialize();
            if (ret != 0)
            {
                msg = $"委託函式庫初始化失敗: 主機位置={cParam.ConnectHost}, 錯誤代碼={ret}, Msg={_centerLib.SKCenterLib_GetReturnCodeMessage(ret)}";
                WarnLog(msg);
                doConnectionState(StateFlag.LoginFailed, msg);
                return false;
            }
            // GetUserAccount delivers accounts through SKCom_OnAccount. The loop polls _AccRecs
            // once a second for up to six tries (retry 0 to 5). It is skipped entirely when
            // GetUserAccount returns non-zero, which leaves accReady false.
            ret = _orderLib.GetUserAccount();
            int maxWaitForResponseSeed = 5;
            bool accReady = false;
            for (int retry = 0; ret == 0 && !accReady && retry <= maxWaitForResponseSeed; retry++)
            {
                Thread.Sleep(1000);
                accReady = _AccRecs.Count > 0;
                InfoLog($"等待取得帳號: 次數-{retry}");
            }
            if (!accReady)
            {
                msg = $"取得帳號失敗或逾時無法取得帳號: 主機位置={cParam.ConnectHost}, 錯誤代碼={ret}, Msg={_centerLib.SKCenterLib_GetReturnCodeMessage(ret)}";
                WarnLog(msg);
                doConnectionState(StateFlag.LoginFailed, msg);
                return false;
            }

            // Returning true only means the broker is queued for the worker thread; Connected is
            // reported later by Speedy_OnLogonReply.
            ConnectToSpeedy();

            return true;
        }

        private void ConnectToSpeedy()
        {
            lock (_CONNECTION_LOCK)
            {
                if (_CONNECTION_LIST.Add(this))
                {
                    _DISCONNECTION_LIST.Remove(this);
                }
            }
        }

        private void DisconnectFromSpeedy()
        {
            lock (_CONNECTION_LOCK)
            {
                if (_DISCONNECTION_LIST.Add(this))
                {
                    _CONNECTION_LIST.Remove(this);
                }
            }
        }

        /// <summary>
        /// Broker進行斷線時的動作
        /// doDisconnect背後會以一個Thread來運作
        /// 並且BaseBroker會做timeout轉換的處理
        /// 一旦斷線等待時間逾時時，將會主動停止doDisconnect()，回報DisconnectTimeout的狀態
        /// 請特別注意，doDisconnect內的任何動作可能會發生無法回復的情形，因為doDisconnect的
        /// 運作Thread已經被中斷；所以最好情況是doDisconnect內不要執行重要的動作
        /// 避免不能預期的狀況發生
        /// </summary>
        protected override void doDisconnect()
        {
            DisconnectFromSpeedy();
        }

        /// <summary>
        /// 處理正常委託的動作。
        /// 子類別請為每一個類型實作一個處理函式，並且在這進行分送
        /// </summary>
        /// <param name="origin"></param>
        /// <returns></returns>
        protected override bool doSendOrder(Order origin)
        {
            // Only CapitalSpeedyOrder is handled; any other type, or null, is rejected and the
            // method returns false.
            if (!(origin is CapitalSpeedyOrder order))
            {
                OnOrderReply?.Invoke(OrderReplyFlag.OrderReject, origin, $"CapitalSpeedyBroker Not Support: [{origin?.GetType().Name}]");
            }
            else
            {
                try
                {
                    // Price types other than these four stay Null. TimeInForce defaults to IOC
                    // unless it is RestOfDay or FillOrKill.
                    OrderTypeEnum orderType = OrderTypeEnum.Null;
                    switch (order.O_PType)
                    {
                        case OrderPType.Limit:
                            orderType = OrderTypeEnum.Limit;
                            break;
                        case OrderPType.Market:
                            orderType = OrderTypeEnum.Market;
                            break;
                        case OrderPType.Range:
                            orderType = OrderTypeEnum.RangeMarket;
                            break;
                        case OrderPType.Stop:
                            orderType = OrderTypeEnum.Stop;
                            break;
                    }
                    TimeInForceEnum tif = TimeInForceEnum.IOC;
                    switch (order.O_TIF)
                    {
                        case TimeInForce.RestOfDay:
                            tif = TimeInForceEnum.ROD;
                            break;
                        case TimeInForce.FillOrKill:
                            tif = TimeInForceEnum.FOK;
                            break;
                    }
                    // Stocks go to TAIE and every other category to TAIW. doCancelOrder applies
                    // the same rule, so the two must stay in step.
                    var market = order.Symbol.Cate == Core.BaseBroker.CommodityCategory.Stock ? MarketEnum.TAIE : MarketEnum.TAIW;
                    // This ID becomes the order's OrigOrderKey, the message NID, the pool key and
                    // the tail of key_no; doCancelOrder turns it back into a number with
                    // long.Parse.
                    var origOrderKey = _speedyConn.GenerateUniqueID(market, MessageTypeEnum.NewOrderMessage);

                    order.OrigOrderKey = origOrderKey.ToString();

                    string pe = string.Empty;
                    PositionEffectEnum positionEffect;
                    // Any entry type other than NewPosition is sent as Close.
                    if (order.O_EType == OrderEType.NewPosition)
                    {
                        positionEffect = PositionEffectEnum.Open;
                        pe = "Y";
                    }
                    else
                    {
                        positionEffect = PositionEffectEnum.Close;
                        pe = "2";
                    }

                    var ipkind = NetworkHelper.GetLocalIP(AddressFamily.InterNetwork);
                    string data = string.Empty;
                    // For SELF/SUB logins the sub-account and AE fields carry ConnectID; otherwise
                    // they are left empty. key_no is 999 followed by the NID padded to ten digits,
                    // so NID 12345 gives 9990000012345.
                    if (_isSelfAccount)
                    {
                        data = $"subacno=000{ConnectID},aeid={ConnectID},apkind=k,ip={ipkind},pe={pe},key_no=999{origOrderKey:0000000000}";
                    }
                    else
                    {
                        data = $"subacno=,aeid=,apkind=k,ip={ipkind},pe={pe},key_no=999{origOrderKey:0000000000}";
                    }

                    // AccNo must contain a dot: Account takes the part after the first dot,
                    // matching the "x.y" form SKCom_OnAccount builds.
                    string[] accs = order.AccRec.AccNo.Split('.');
                    _speedyInvoke.Invoke(new MethodInvoker(() =>
                    {
                        NewOrderMessage msg = new NewOrderMessageClass();

                        msg.AE = ConnectID;
                        msg.Account = accs[1];
                        msg.TradingSessionID = TradingSessionIDEnum.RegularDay;
                        msg.OrderQty = order.O_Quantity;
                        msg.OrderType = orderType;
                        msg.Price = order.O_Price;
                        msg.Side = order.O_Side1 == OrderSide.Sell ? SideEnum.Sell : SideEnum.Buy;
                        msg.Market = market;
                        msg.Symbol = order.Symbol.O_Code;
                        msg.TimeInForce = tif;
                        msg.Data = data;
                        msg.NID = origOrderKey;
                        msg.PositionEffect = positionEffect;
                        msg.BrokerID = order.AccRec.BranchNo;

                        InfoLog($"SendNewOrder [NewOrderMessage]-(AE={msg.AE}, Account={msg.Account}, TradingSessionID={msg.TradingSessionID}, OrderQty={msg.OrderQty}, OrderType={msg.OrderType}, Price={msg.Price}, Side={msg.Side}, Market={msg.Market}, Symbol={msg.Symbol}, TimeInForce={msg.TimeInForce}, Data={msg.Data}, NID={msg.NID}, PositionEffect={msg.PositionEffect})");

                        // The order is registered under the NID before NewOrder is sent, so a
                        // report that arrives at once can already be matched.
                        _orderPool.OnOrderSend(msg.NID.ToString(), order);
                        _speedyConn.NewOrder(msg);
                    }));
                    return true;
                }
                catch
                {
                    // Any exception while building or sending the message is reported as a
                    // rejection, and the method returns false.
                    OnOrderReply?.Invoke(OrderReplyFlag.OrderReject, order, "刪單委託送出失敗: [" + order.SendingKey + "]");
                }
            }
            return false;
        }

        /// <summary>
        /// 處理刪單委託的動作。
        /// 子類別請為每一個類型實作一個處理函式，並且在這進行分送
        /// </summary>
        /// <param name="order">要做刪單的Order</param>
        /// <returns></returns>
        protected override bool doCancelOrder(Order order)
        {
            // Depends on OrigOrderKey from doSendOrder and AmendOrderKey from ProcessOrderReply.
            // Returns true once the message is handed to Speedy. The outcome comes back as a
            // Cancelled or Rejected execution report.
            _speedyInvoke.Invoke(new MethodInvoker(() =>
            {
                var market = order.Symbol.Cate == Core.BaseBroker.CommodityCategory.Stock ? MarketEnum.TAIE : MarketEnum.TAIW;

                CancelOrderMessage msg = new CancelOrderMessageClass();
                msg.NID = long.Parse(order.OrigOrderKey);
                msg.AE = ConnectID;
                msg.Account = order.AccRec.AccNo.Split('.')[1];
                msg.Symbol = order.Symbol.O_Code;
                msg.Market = market;
                msg.OrderID = order.AmendOrderKey;
                msg.Side = order.O_Side1 == OrderSide.Sell ? SideEnum.Sell : SideEnum.Buy;
                InfoLog($"CancelOrder [CancelOrderMessage]-(NID={msg.NID}, AE={msg.AE}, Account={msg.Account}, Symbol={msg.Symbol}, Market={msg.Market}, OrderID={msg.OrderID}, Side={msg.Side})");
                _speedyConn.CancelOrder(msg);
            }));
            return true;
        }


        /// <summary>
        /// Broker 查詢成交狀況
        /// </summary>
        /// <param name="acc"></param>
        protected override void doQueryOrder(AccRec acc)
        {
            _speedyInvoke.Invoke(new MethodInvoker(() =>
            {
                // Recovered orders come back through Speedy_OnExecutionReport, and the final count
                // through Speedy_OnRecoverFinished.
                _speedyConn.Recover("000000",
                    RecoverTypeEnum.Order,
                    RecoverMarketEnum.TelSpeedy);
            }));
        }

        /// <summary>
        /// Broker 查詢庫存狀況
        /// </summary>
        /// <param name="acc"></param>
        protected override void doQueryInventory(AccRec acc)
        {
            WarnLog($"群益Speedy未提供庫存查詢");
        }

        #endregion
        #region SKCom
        /// <summary>
        /// Records for a different SKLibLoginID are skipped. A usable record has at least five
        /// comma fields, with "TF" first. The second key part is field 4, a dot, then field 3, so
        /// "TF,a,b,c,d" gives "d.c". speedyConnParam.AccRec ends up holding the last account added.
        /// </summary>
        void SKCom_OnAccount(string bstrLogInID, string bstrAccountData)
        {
            var speedyConnParam = _speedyConnParam;
            if (bstrLogInID!= speedyConnParam.SKLibLoginID)
                return; //非自己登入的Speedy
            var strData = bstrAccountData.Split(',');
            InfoLog($"載入帳號: {bstrAccountData}");
            if (strData.Length < 5 || strData[0] != "TF")
            {
                InfoLog($"載入帳號: 非可用帳號- {bstrAccountData}");
            }
            else
            {
                var key = AccRec.GenerateAccKey(strData[1], $"{strData[4]}.{strData[3]}", strData[2]);
                var acc = AccRec.FetchAccRec(key);
                acc.ID = bstrLogInID;
                _AccRecs.Add(acc);
                speedyConnParam.AccRec = acc;
            }
        }
        #endregion
    }
}
