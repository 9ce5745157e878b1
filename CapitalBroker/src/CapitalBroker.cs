/*
 * Adapts the SKCOM broker libraries to the BaseBroker contract. doConnect starts
 * CapitalConnectProcess on a background thread, plus a watchdog thread that restarts the login
 * whenever it runs past a timeout; SKCom callbacks attached by BindSKCom move the login through
 * its steps. Orders leave through doSendOrder and doCancelOrder to market-specific SKOrderLib
 * calls. Each successful send records its result string in _unMappedSendingKey, and
 * AckTimeoutCheck disconnects if such keys stay unanswered too long. Callback text is parsed
 * (NewData for order reports, comma or semicolon fields for accounts, positions and oversea
 * products) into ReplyWork items for _orderPool, and the Process*Reply overrides read the
 * OriginalData those items carry.
 */
namespace CapitalBroker
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading;
    using System.Windows.Forms;
    using Core;
    using Core.BaseBroker;
    using Core.BaseBroker.Attributes;
    using CapitalCom;
    using ExtLib.Enum;
    using FenviviaExceptionLib;
    using Microsoft.Win32;
    using PopupNotification;
    using SKCOMLib;
    using Timer = System.Windows.Forms.Timer;

    /// <summary>
    /// One broker per login ID, numbered by GenerateBrokerSerialNumber so BrokerDesc can tell
    /// instances apart. All SK library objects and events come from the SKCom singleton, so every
    /// instance receives every callback and filters each one by comparing the reported user ID with
    /// _capitalConnectID.
    /// </summary>
    [CapitalLogUploadAttribute]
    [DefaultBrokerConnectFileAttribute("群益期貨")]
    [Description("群益期貨")]
    public class CapitalBroker : BaseBroker
    {
        /// <summary>
        /// These locks are static, so all instances in the process share them: _SENDREQUEST_LOCK
        /// serializes every send and cancel call into SKOrderLib, _SENDINGKEY_LOCK guards edits of
        /// _unMappedSendingKey, and _BIND_LOCK guards callback subscription.
        /// </summary>
        private static object _SENDREQUEST_LOCK = new object();
        private static object _SENDINGKEY_LOCK = new object();
        private static object _BIND_LOCK = new object();
        /// <summary>
        /// Held for the whole of CapitalConnectProcess, so logins of different instances run one
        /// after another and never in parallel.
        /// </summary>
        private static object _CONNECT_LOCK = new object();
        /// <summary>
        /// Held by doDisconnect for its whole body, so a watchdog disconnect, an ack-timeout
        /// disconnect and a user disconnect never interleave.
        /// </summary>
        private static object _DISCONNECT_LOCK = new object();
        private static object _REGISTER_LOCK = new object();

        public const string BROKER_NAME = "群益期貨";
        /// <summary>
        /// Registry value names read by LoadAckTimeOut and LoadConnectTimeOut; both values are in
        /// seconds.
        /// </summary>
        public const string ACK_TIME_OUT_KEY = "AckTimeOut";
        public const string CON_TIME_OUT_KEY = "ConnectTimeOut";

        /// <summary>
        /// Set by BindSKCom from the SKCom singleton and set back to null by UnbindSKCom;
        /// doDisconnect treats a null _replyLib as nothing left to close.
        /// </summary>
        private SKCenterLib _centerLib = null;
        private SKOrderLib _orderLib = null;
        private SKReplyLib _replyLib = null;
        
        /// <summary>
        /// Stored by doConnect; _capitalConnectID reads ConnectID from it and returns an empty
        /// string until it is set.
        /// </summary>
        private IBrokerConnectParam _connectParam = null;

        /// <summary>
        /// Process-wide counter shared by every CapitalBroker instance; only
        /// GenerateBrokerSerialNumber increments it, under _REGISTER_LOCK.
        /// </summary>
        private static int _REGISTERED_NUMBER = 0;
        /// <summary>
        /// Oversea product lines keyed by product field plus four year-month digits. Static, so
        /// every instance reads and changes the same table; filled from OSProd.txt by
        /// GetOverseaProductList and from SKCom_OnOverseaFuture, read by SendOverseaOrder, written
        /// back by SaveOverseaProductList.
        /// </summary>
        private static Dictionary<string, string> _OVERSEA_PRODUCTS = new Dictionary<string, string>();
        /// <summary>
        /// Runs CapitalConnectProcess; replaced each time the watchdog restarts the login and
        /// aborted by TryKillConnectThread.
        /// </summary>
        private Thread _connectThread = null;
        /// <summary>
        /// Watchdog started by doConnect; it restarts the login every _connectTimeOut seconds while
        /// the state stays Connecting or Failed.
        /// </summary>
        private Thread _waitThread = null;
        /// <summary>
        /// Runs AckTimeoutCheck; started only after a successful login and only when _ackTimeOut is
        /// above zero.
        /// </summary>
        private Thread _ackTimeoutThread = null;
        /// <summary>
        /// Set from the SKOrderLib_GetLoginType result: 0 for OK or 2003, 1 for 1 or 2004; the
        /// shown code only writes it to the log.
        /// </summary>
        private int isVIP = 0;
        /// <summary>
        /// Seconds an order may wait for its send acknowledgement; loaded from the registry with
        /// default 10.
        /// </summary>
        private double _ackTimeOut = 0.00;

        /// <summary>
        /// WinForms timer that delays a disconnect by three seconds after certain reply-disconnect
        /// codes; rebuilt in SKCom_OnSolaceReplyDisconnect and disposed by TryDisableDisconnector.
        /// </summary>
        private Timer _disconnecter = null;

        /// <summary>
        /// Result strings of orders sent but not yet answered by a send reply. Each send method
        /// adds one per successful call, ProcessSendReply removes the reply's search keys, and
        /// AckTimeoutCheck disconnects when the list stays non-empty longer than _ackTimeOut.
        /// </summary>
        private List<string> _unMappedSendingKey = new List<string>();
        /// <summary>
        /// Last stock account queried by doQueryInventory, written as branch number followed by
        /// account number.
        /// </summary>
        private string _stkAccount = "";

        /// <summary>
        /// Reset at the start of CapitalConnectProcess and set by SKCom_OnComplete; after
        /// GetUserAccount the login waits for it before declaring itself connected.
        /// </summary>
        private bool _onCompleteReceived = false;
        /// <summary>
        /// True once BindSKCom has subscribed the callbacks; doConnect and the watchdog clear it
        /// before each login thread starts. SKCom_OnSolaceReplyDisconnect unbinds only while it is
        /// false and OnComplete has arrived.
        /// </summary>
        private bool _connectBinded = false;
        /// <summary>
        /// Raised by the watchdog only for the span of a restart, from before its
        /// doDisconnect(false) call until the new login thread is about to start.
        /// </summary>
        private bool isReconnectKilling = false;

        /// <summary>
        /// Watchdog period in seconds; loaded from the registry with default 30.
        /// </summary>
        private double _connectTimeOut = 30.00;

        /// <summary>
        /// 1-based number from GenerateBrokerSerialNumber; -1 only until the constructor assigns
        /// it.
        /// </summary>
        private int _brokerSerialNumber = -1;
        private List<string> _wisdomOrderThreadIDs = new List<string>();

        /// <summary>
        /// Guards the check in doConnect that refuses a second login while one is still Connecting.
        /// </summary>
        private object _loginLocker = new object();
        private object _reconnectingLocker = new object();

        /// <summary>
        /// Overall connection state. HasReconnect, the watchdog loop and doDisconnect all branch on
        /// it: Failed keeps the watchdog retrying, while Connected and Disconnect end it.
        /// </summary>
        internal enum ECapitalLoginState
        {
            [Description("連線失敗")]
            Failed = -1,
            [Description("離線")]
            Disconnect = 0,
            [Description("連線中")]
            Connecting = 1,
            [Description("連線完成")]
            Connected = 2,
        }

        /// <summary>
        /// Login progress inside CapitalConnectProcess. ReplyLibConnectByID_Send is the value the
        /// login polls on; SKCom_OnSolaceReplyConnection moves it to ReplyLibConnectByID_Success or
        /// Failed.
        /// </summary>
        internal enum ECapitalConnectStep
        {
            Failed = -1,
            None = 0,
            ResetServer = 1,
            CenterLibLogin = 2,
            OrderLibInitialize = 3,
            GetLoginType = 4,
            ReplyLibConnectByID_Send = 5,
            ReplyLibConnectByID_Success = 6,
            GetOverseaFutures = 7,
            LoadCert = 8,
            GetUserAccount = 9,
            Done = 10
        }
        /// <summary>
        /// Mode derived from the login ID by GetAccountModeByID; only Normal logins run
        /// GetLoginType, and SELF logins skip certificate loading.
        /// </summary>
        internal enum ECapitalLoginAccountMode
        {
            [Description("一般會員")]
            Normal = 0,
            [Description("SELF")]
            SELF = 1,
            [Description("SUB")]
            SUB = 2,
        }


        private ECapitalLoginState _loginState;
        private ECapitalConnectStep _loginStep;

        /// <summary>
        /// True makes InitSymbolConverter try to build a CapitalSymbolConverter.
        /// </summary>
        protected override bool HasSymbolConverter{get { return true; }}

        /// <summary>
        /// Reports a reconnect in progress only while the login is Connecting; a Failed state reads
        /// as false even though the watchdog still retries it.
        /// </summary>
        public override bool HasReconnect { get { return _loginState == ECapitalLoginState.Connecting; } }


        /// <summary>
        /// Holds a completion flag and a result for work handed to another thread; the
        /// two-parameter form also keeps the input it was built with.
        /// </summary>
        internal class ThreadResult<TResult>
        {
            public bool IsDone;
            public TResult Result;
        }

        internal class ThreadResult<TParam, TResult> : ThreadResult<TResult>
        {
            private TParam _param;
            public ThreadResult(TParam param)
            {
                _param = param;
            }
            public TParam Param
            {
                get
                {
                    return _param;
                }
            }
        }

        /// <summary>
        /// Fetches the process-wide SKCom singleton on every access instead of keeping a reference.
        /// </summary>
        private SKCom _com
        {
            get
            {
                return SKCom.GetInstance();
            }
        }

        /// <summary>
        /// True when the login ID starts with SUB. Unlike GetAccountModeByID this checks no length;
        /// the position callbacks use it to drop rows that belong to other sub accounts.
        /// </summary>
        private bool _isSUBAccount
        {
            get
            {
                return _capitalConnectID.StartsWith("SUB");
            }
        }

        private string _capitalConnectID
        {
            get
            {
                if (_connectParam != null)
                {
                    return _connectParam.ConnectID;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Appends the serial number padded to three digits; serial 7, for example, gives the base
        /// description followed by -007.
        /// </summary>
        public override string BrokerDesc
        {
            get
            {
                return base.BrokerDesc + "-" + _brokerSerialNumber.ToString("000");
            }
        }

        private GlobalData _globalData { get { return GlobalData.GetInstance(); } }


        /// <summary>
        /// One order report line from SKCom_OnNewData, split on commas into 48 fixed positions plus
        /// an optional 49th for OFSTPFlag.
        /// </summary>
        internal class NewData
        {
            public string OriginData { get; private set; }
            public string KeyNo { get; private set; }
            public string MarketType { get; private set; }
            public string Type { get; private set; }
            public string OrderErr { get; private set; }
            public string Broker { get; private set; }
            public string CustNo { get; private set; }
            public string BuySell { get; private set; }
            public string ExchangeID { get; private set; }
            public string ComID { get; private set; }
            public string StrikePrice { get; private set; }
            public string OrderNo { get; private set; }
            public string Price { get; private set; }
            public string Numerator { get; private set; }
            public string Denominator { get; private set; }
            public string Price1 { get; private set; }
            public string Numerator1 { get; private set; }
            public string Denominator1 { get; private set; }
            public string Price2 { get; private set; }
            public string Numerator2 { get; private set; }
            public string Denominator2 { get; private set; }
            public string Qty { get; private set; }
            public string BeforeQty { get; private set; }
            public string AfterQty { get; private set; }
            public string Date { get; private set; }
            public string Time { get; private set; }
            public string OkSeq { get; private set; }
            public string SubID { get; private set; }
            public string SaleNo { get; private set; }
            public string Agent { get; private set; }
            public string TradeDate { get; private set; }
            public string MsgNo { get; private set; }
            public string PreOrder { get; private set; }
            public string ComId1 { get; private set; }
            public string YearMonth1 { get; private set; }
            public string StrikePrice1 { get; private set; }
            public string ComId2 { get; private set; }
            public string YearMonth2 { get; private set; }
            public string StrikePrice2 { get; private set; }
            public string ExecutionNo { get; private set; }
            public string PriceSymbol { get; private set; }
            public string Reserved { get; private set; }
            public string OrderEffective { get; private set; }
            public string CallPut { get; private set; }
            public string OrderExchangeSeq { get; private set; }
            public string OrderError { get; private set; }
            public string CancelOrderMarkByExchange { get; private set; }
            public string ExchangeTandemMsg { get; private set; }
            public string SeqNo { get; private set; }
            public string OFSTPFlag { get; private set; }
          
            /// <summary>
            /// OriginData always keeps the raw text. For null, empty or fewer than 48 fields every
            /// other property stays null, so a short line reaches SKCom_OnNewData with a null Type
            /// and falls into its default branch.
            /// </summary>
            public NewData(string origin)
            {
                OriginData = origin;
                if (string.IsNullOrEmpty(origin))
                {
                    return;
                }
                string[] fields = origin.Split(',');
                if (fields.Length < 48)
                {
                    return;
                }
                KeyNo = fields[0].Trim();
                MarketType = fields[1].Trim();
                Type = fields[2].Trim();
                OrderErr = fields[3].Trim();
                Broker = fields[4].Trim();
                CustNo = fields[5].Trim();
                BuySell = fields[6].Trim();
                ExchangeID = fields[7].Trim();
                ComID = fields[8].Trim();
                StrikePrice = fields[9].Trim();
                OrderNo = fields[10].Trim();
                Price = fields[11].Trim();
                Numerator = fields[12].Trim();
                Denominator = fields[13].Trim();
                Price1 = fields[14].Trim();
                Numerator1 = fields[15].Trim();
                Denominator1 = fields[16].Trim();
                Price2 = fields[17].Trim();
                Numerator2 = fields[18].Trim();
                Denominator2 = fields[19].Trim();
                Qty = fields[20].Trim();
                BeforeQty = fields[21].Trim();
                AfterQty = fields[22].Trim();
                Date = fields[23].Trim();
                Time = fields[24].Trim();
                OkSeq = fields[25].Trim();
                SubID = fields[26].Trim();
                SaleNo = fields[27].Trim();
                Agent = fields[28].Trim();
                TradeDate = fields[29].Trim();
                MsgNo = fields[30].Trim();
                PreOrder = fields[31].Trim();
                ComId1 = fields[32].Trim();
                YearMonth1 = fields[33].Trim();
                StrikePrice1 = fields[34].Trim();
                ComId2 = fields[35].Trim();
                YearMonth2 = fields[36].Trim();
                StrikePrice2 = fields[37].Trim();
                ExecutionNo = fields[38].Trim();
                PriceSymbol = fields[39].Trim();
                Reserved = fields[40].Trim();
                OrderEffective = fields[41].Trim();
                CallPut = fields[42].Trim();
                OrderExchangeSeq = fields[43].Trim();
                OrderError = fields[44].Trim();
                CancelOrderMarkByExchange = fields[45].Trim();
                ExchangeTandemMsg = fields[46].Trim();
                SeqNo = fields[47].Trim();
                // With exactly 48 fields OFSTPFlag stays null.
                if (fields.Length >= 49)
                {
                    OFSTPFlag = fields[48].Trim();
                }
            }          
        }

        /// <summary>
        /// The timeouts are read here, before any connect can use them, and the oversea file is
        /// merged into the shared static table, where keys already present are kept.
        /// </summary>
        public CapitalBroker()
            : base()
        {
            _brokerSerialNumber = GenerateBrokerSerialNumber();
            LoadAckTimeOut();
            LoadConnectTimeOut();
            GetOverseaProductList();
            _disconnecter = new Timer();
        }

        /// <summary>
        /// Reads AckTimeOut under HKCU at ApplicationRegPath plus Broker\CapitalBroker, creating
        /// the key if needed, and writes the value back so the registry holds a number, 10 when the
        /// stored text did not parse. A resulting value of 0 or less, which is what a failed
        /// TryParse leaves, keeps CapitalConnectProcess from starting AckTimeoutCheck.
        /// </summary>
        private void LoadAckTimeOut()
        {
            string keypath = _globalData.ApplicationRegPath + @"\Broker\CapitalBroker";
            RegistryKey regInst = Registry.CurrentUser.CreateSubKey(keypath);
            // CreateSubKey returns null when the key cannot be opened or created, and the
            // constructor then fails with this exception.
            if (regInst == null) { throw new Exception("Reg設定檔註冊失敗"); }
            bool parseResult = double.TryParse(regInst.GetValue(ACK_TIME_OUT_KEY, 10).ToString(), out _ackTimeOut);
            regInst.SetValue(ACK_TIME_OUT_KEY, parseResult ? _ackTimeOut : 10);
            regInst.Close();
            this.InfoLog("讀取 LoadAckTimeOut = " + _ackTimeOut.ToString());
        }

        /// <summary>
        /// Same pattern as LoadAckTimeOut for ConnectTimeOut with default 30; the value becomes the
        /// watchdog period used in doConnect.
        /// </summary>
        private void LoadConnectTimeOut()
        {
            string keypath = _globalData.ApplicationRegPath + @"\Broker\CapitalBroker";
            RegistryKey regInst = Registry.CurrentUser.CreateSubKey(keypath);
            if (regInst == null) { throw new Exception("Reg設定檔註冊失敗"); }
            bool parseResult = double.TryParse(regInst.GetValue(CON_TIME_OUT_KEY, 30).ToString(), out _connectTimeOut);
            regInst.SetValue(CON_TIME_OUT_KEY, parseResult ? _connectTimeOut : 30);
            regInst.Close();
            this.InfoLog("讀取 ConnectionTimeOut = " + _connectTimeOut.ToString());
        }

        /// <summary>
        /// Reads Log\OSProd.txt under the startup folder one line at a time and keeps contract
        /// months no more than one month past. Lines have semicolon fields; field 4 is a six-digit
        /// year-month and the key is field 2 plus its last four digits, the same key
        /// SKCom_OnOverseaFuture builds. Any exception is logged and leaves whatever lines were
        /// already loaded.
        /// </summary>
        private void GetOverseaProductList()
        {
            try
            {
                string filepath = Path.Combine(Application.StartupPath, "Log") + @"\OSProd.txt";
                if (File.Exists(filepath))
                {
                    StreamReader sr = new StreamReader(filepath);
                    string line = sr.ReadLine();
                    // ReadLine returns null at the end of the file, so both the end and the first
                    // blank line stop reading; lines after a blank line are never loaded.
                    while (!string.IsNullOrEmpty(line))
                    {
                        string[] fields = line.Split(';');
                        int y=0, m=0, dym = 0;
                        DateTime n = DateTime.Now.Date;
                        y = n.Year;
                        m = n.Month;
                        if (fields.Length >= 5)
                        {
                            // A value that does not parse leaves dym at 0, giving year 0, which
                            // the test below rejects.
                            int.TryParse(fields[4], out dym);
                            int parY = dym / 100;
                            int parM = dym % 100;
                            // Keeps later years, and within the current year months at most one
                            // behind: with the current month 6, parM 5 gives -1 and is kept while
                            // parM 4 gives -2 and is dropped. Any earlier year is dropped, even
                            // the December just before a January.
                            if (parY > y || (parY == y && (parM - m) >= -1))
                            {
                                // Only the first line for a key is kept; later duplicates in the
                                // file are skipped.
                                if (!_OVERSEA_PRODUCTS.ContainsKey(fields[2] + fields[4].Substring(2)))
                                {
                                    _OVERSEA_PRODUCTS.Add(fields[2] + fields[4].Substring(2), line);
                                }
                            }
                        }
                        line = sr.ReadLine();
                    }
                    sr.Close();
                }
            }
            catch (Exception e)
            {
                this.ErrorLog("讀取海期商品檔Exception" + e.Message);
            }
        }

        /// <summary>
        /// Empties OSProd.txt; a failure is only logged as a warning.
        /// </summary>
        private void ClearOverseaProductList()
        {
            try
            {
                string filepath = Path.Combine(Application.StartupPath, "Log") + @"\OSProd.txt";
                File.WriteAllText(filepath, "");
            }
            catch (Exception e)
            {
                this.WarnLog("外期商品檔寫入Exception:" + e.ToString());
            }

        }

        /// <summary>
        /// Replaces OSProd.txt with every value of the shared table, one per line; Dispose calls it
        /// so products received while connected are there at the next start.
        /// </summary>
        public void SaveOverseaProductList()
        {
            try
            {
                string filepath = Path.Combine(Application.StartupPath, "Log") + @"\OSProd.txt";
                File.WriteAllLines(filepath, _OVERSEA_PRODUCTS.Values.ToArray());
            }
            catch (Exception e)
            {
                this.WarnLog("海期商品回存錯誤:" + e.Message);
                return;
            }
        }

        /// <summary>
        /// When loading fails, SymbolConverter becomes null, and CreateOrder then hands null to
        /// each new order.
        /// </summary>
        protected override void InitSymbolConverter()
        {
            if (!this.HasSymbolConverter)
            {
                return;
            }
            try
            {
                this.SymbolConverter = new CapitalSymbolConverter(this.SymbolConverterXMLPath);
                this.InfoLog("嘗試載入商品轉換表-成功");
            }
            catch (Exception e)
            {
                this.InfoLog("嘗試載入商品轉換表-失敗:" + e.Message);
                this.SymbolConverter = null;
            }
        }

        /// <summary>
        /// The save, the unbind and base.Dispose share one try block; an exception is logged as a
        /// warning and ends the method.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                this.SaveOverseaProductList();
                this.UnbindSKCom();
                base.Dispose(disposing);
            }
            catch (Exception e)
            {
                this.WarnLog(e.Message);
            }
        }

        public override string BrokerID { get; } = "CF";
        public override string ArkOrdID { get; } = "ORDER_CF";

        /// <summary>
        /// Starts the login and returns without waiting: it stores the parameters, refuses when a
        /// login is already Connecting, then starts CapitalConnectProcess and a watchdog thread.
        /// Both paths return false; the outcome arrives later through doConnectionState.
        /// </summary>
        protected override bool doConnect(IBrokerConnectParam cParam)
        {

            this._connectParam = cParam;
            this.InfoLog("連線參數:ConnectHost=" + cParam.ConnectHost + ",Param_1=" + cParam.ConnectParam_1 + ",Param_2=" + cParam.ConnectParam_2);
            lock (_loginLocker)
            {
                if (this._loginState == ECapitalLoginState.Connecting)
                {
                    this.InfoLog(string.Format("已經有逾時重連機制在執行中(重連週期:{0}秒)", this._connectTimeOut));
                    return false;
                }
            }
            // State and step are reset before the threads start so the watchdog, which loops while
            // Connecting or Failed, sees Connecting on its first pass.
            this._loginState = ECapitalLoginState.Connecting;
            this._loginStep = ECapitalConnectStep.None;
            this._connectThread = new Thread(CapitalConnectProcess) { IsBackground = true };
            this._connectBinded = false;
            this._connectThread.Start();
            this._waitThread = new Thread(new ThreadStart(() =>
            {
                this.InfoLog("開啟逾時重連機制");
                DateTime now = DateTime.Now;
                DateTime prv = DateTime.Now;
                double passTime = 0;
                // Elapsed time is the sum of the gaps between 100 ms sleeps; with _connectTimeOut
                // 30 a restart fires once passTime reaches 30000 ms, and the sum then starts again
                // from 0.
                while (this._loginState == ECapitalLoginState.Connecting || this._loginState == ECapitalLoginState.Failed)
                {
                    now = DateTime.Now;
                    passTime += (now - prv).TotalMilliseconds;
                    prv = now;
                    if (passTime >= this._connectTimeOut * 1000.00)
                    {
                        passTime = 0;
                        this.InfoLog(string.Format("[逾時重連] - 連線程序經過{0}秒尚未連線，嘗試執行逾時重連機制", this._connectTimeOut));
                        this.InfoLog("[逾時重連] - 等待上一個連線行程到達中斷點");
                        // The state can change between the loop test and this point, so it is
                        // checked again before killing a login that may just have finished.
                        if (this._loginState == ECapitalLoginState.Connected)
                        {
                            this.InfoLog("[逾時重連] - 完成連線-關閉逾時重連機制");
                            return;
                        }
                        else if (this._loginState == ECapitalLoginState.Disconnect)
                        {
                            this.InfoLog("[逾時重連] - 連現已關閉-關閉逾時重連機制");
                            return;
                        }

                        this.InfoLog("[逾時重連] - 執行斷線");
                        this.isReconnectKilling = true;
                        // A non-forced disconnect while Connecting or Failed only aborts the login
                        // thread, leaving this watchdog and the callback binding in place.
                        this.doDisconnect(false);
                        this.InfoLog("[逾時重連] - SKCOM重新連線中");
                        // The new thread repeats the whole sequence from step None, including a
                        // fresh BindSKCom.
                        this._loginState = ECapitalLoginState.Connecting;
                        this._loginStep = ECapitalConnectStep.None;
                        this._connectThread = new Thread(CapitalConnectProcess) { IsBackground = true };
                        this._connectBinded = false;
                        this.isReconnectKilling = false;
                        this._connectThread.Start();

                    }
                    Thread.Sleep(100);
                }
                // Reached once the state leaves Connecting and Failed, that is Connected or
                // Disconnect; only the log line differs.
                if (this._loginState == ECapitalLoginState.Disconnect)
                {
                    this.InfoLog("[逾時重連] - 連現已關閉-關閉逾時重連機制");
                    return;
                }
                this.InfoLog("[逾時重連] - 完成連線-關閉逾時重連機制");
                return;
            }));
            this._waitThread.IsBackground = true;
            this._waitThread.Start();
            return false;
        }

        /// <summary>
        /// The base-class disconnect is always forced, which also stops the watchdog, the ack
        /// checker and the delayed-disconnect timer.
        /// </summary>
        protected override void doDisconnect()
        {
            this.doDisconnect(true);
        }

        /// <summary>
        /// force true ends every helper thread; the watchdog and the delayed timer pass false,
        /// which only resets a login in progress. By state: a missing reply library or Disconnect
        /// reports Disconnected; Connecting or Failed reports Disconnected when forced, otherwise
        /// aborts the login thread; Connected closes the reply connection for this ID.
        /// </summary>
        public void doDisconnect(bool force)
        {

            this.InfoLog(string.Format("doDisconnect,param=({0})", force));
            lock (_DISCONNECT_LOCK)
            {
                try
                {
                    // The ack checker is stopped in every case, so no ack-timeout disconnect can
                    // begin during or after this call.
                    this.TryKillAckCheckThread();
                    if (force)
                    {
                        this.TryKillConnectThread();
                        this.TryKillReconnectThread();
                        this.TryKillAckCheckThread();
                        this.TryDisableDisconnector();
                    }
                    // A null reply library means BindSKCom never ran or UnbindSKCom already ran,
                    // so the state is set to Disconnect with nothing to close.
                    if (_replyLib == null)
                    {
                        this.WarnLog("執行斷線異常: Msg=群益回報元件不存在或遺失");
                        this.doConnectionState(StateFlag.Disconnected, "群益回報元件不存在或遺失");
                        _loginState = ECapitalLoginState.Disconnect;
                        _loginStep = ECapitalConnectStep.None;
                        return;
                    }
                    if (_loginState == ECapitalLoginState.Disconnect)
                    {
                        this.InfoLog("群益API已經視為斷線");
                        this.doConnectionState(StateFlag.Disconnected, "群益API已經視為斷線");
                        _loginState = ECapitalLoginState.Disconnect;
                        _loginStep = ECapitalConnectStep.None;
                        return;
                    }
                    // 連線途中執行斷線
                    if ((_loginState == ECapitalLoginState.Connecting || _loginState == ECapitalLoginState.Failed))
                    {
                        if (force)
                        {
                            this.InfoLog("連線途中執行強制斷線");
                            this.doConnectionState(StateFlag.Disconnected, "連線途中執行強制斷線");
                            _loginState = ECapitalLoginState.Disconnect;
                            _loginStep = ECapitalConnectStep.None;
                            return;
                        }
                        else
                        {
                            // The state is left as it is; the aborted login sets Failed in its
                            // catch block, and the watchdog then starts the next attempt.
                            this.InfoLog("連線途中重置連線狀態");
                            this.TryKillConnectThread();
                            return;
                        }
                    }
                    //loginState==ECapitalLoginState.Connected
                    this.InfoLog("執行常規斷線");
                    // Here _loginState stays Connected; in the shown code only
                    // SKCom_OnSolaceReplyDisconnect moves a Connected state to Disconnect.
                    int result = this._replyLib.SKReplyLib_SolaceCloseByID(this._capitalConnectID);
                    this.InfoLog(string.Format("執行斷線={0}", result));
                }
                catch (Exception e)
                {
                    this.WarnLog("執行斷線失敗: Msg=" + e.Message);
                }
            }
        }

        /// <summary>
        /// SELF needs exactly eight characters starting with SELF, SUB needs more than ten starting
        /// with SUB; SELF1234 is SELF, while a ten-character ID starting with SUB is Normal. A null
        /// ID throws.
        /// </summary>
        internal ECapitalLoginAccountMode GetAccountModeByID(string id)
        {
            if(id.Length == 8 && id.Substring(0,4) == "SELF")
            {
                return ECapitalLoginAccountMode.SELF;
            }
            if(id.Length > 10 && id.Substring(0,3) == "SUB")
            {
                return ECapitalLoginAccountMode.SUB;
            }
            return ECapitalLoginAccountMode.Normal;
        }

        /// <summary>
        /// Runs on its own thread in fixed order: bind callbacks, CenterLib login, OrderLib init,
        /// login type for Normal accounts, reply connection, oversea products, certificate, user
        /// accounts, then the OnComplete wait. A failed step reports through doConnectionState,
        /// sets _loginState and returns, mostly as Failed so the watchdog retries; results 2018 and
        /// 2019 set Disconnect, which ends the watchdog.
        /// </summary>
        private void CapitalConnectProcess()
        {
            try
            {
                // Flags are reset first so values left by an aborted attempt cannot satisfy the
                // waits further down.
                _onCompleteReceived = false;
                _loginStep = ECapitalConnectStep.None;
                _loginState = ECapitalLoginState.Connecting;
                lock (_CONNECT_LOCK)
                {
                    // Announcements shown during earlier attempts are closed so repeated restarts
                    // do not pile up popups; a close that throws is logged and skipped.
                    lock (_notifications_Lock)
                    {
                        for (int i = 0; i < _notifications.Count; i++)
                        {
                            try
                            {
                                NotificationManager.CloseNotification(_notifications[i]);
                            }
                            catch
                            {
                                this.InfoLog("發現殘留公告無法刪除");
                            }
                        }
                        _notifications.Clear();
                    }
                    int returnCode;
                    // Unbinds and rebinds every callback, so each attempt starts with one
                    // subscription per handler and fresh library references.
                    BindSKCom();

                    //讀取登入設定檔連線參數
                    string connectionHost = this._connectParam.ConnectHost;
                    string connectionID = this._connectParam.ConnectID;
                    string connectionPwd = this._connectParam.ConnectPwd;


                    // Only the exact text TEST in ConnectParam_1 selects the test environment, and
                    // SetAuthority(2) is sent before the login call.
                    bool testEnv = this._connectParam.ConnectParam_1 == "TEST";
                    string errMsg = "";
                    var accMode = this.GetAccountModeByID(connectionID);
                    if (testEnv)
                    {
                        this.InfoLog("設定為測試環境(注意，所有的群益接口都將改為測試環境)");
                        this._centerLib.SKCenterLib_SetAuthority(2);
                    }


                    //執行登入CenterLib，取得授權
                    this.InfoLog("SKCenterLib_Login...");
                    this._loginStep = ECapitalConnectStep.CenterLibLogin;
                    returnCode = this._centerLib.SKCenterLib_Login(connectionID, connectionPwd);
                    switch (returnCode)
                    {
                        case (int)ECapitalReturnCode.OK:
                        // 2003 is accepted alongside OK here, as it is for the later steps.
                        case 2003:
                            this.InfoLog("SKCenterLib_Login...OK");
                            //初始化下單模組
                            this.InfoLog("SKOrderLib_Initialize...");
                            this._loginStep = ECapitalConnectStep.OrderLibInitialize;
                            returnCode = this._orderLib.SKOrderLib_Initialize();
                            switch (returnCode)
                            {
                                case (int)ECapitalReturnCode.OK:
                                case 2003:
                                // 2003 and 2004 also count as a finished initialization.
                                case 2004:
                                    break;
                                default:
                                    errMsg = string.Format("委託函式庫初始化失敗: 主機位置={0}, 錯誤代碼={1}, Msg={2}",
                                    connectionHost,
                                    returnCode,
                                    this._centerLib.SKCenterLib_GetReturnCodeMessage(returnCode));
                                    this.WarnLog(errMsg);
                                    this.doConnectionState(StateFlag.LoginFailed, errMsg);
                                    _loginState = ECapitalLoginState.Failed;
                                    return;
                            }
                            this.InfoLog("SKOrderLib_Initialize...OK");
                            // SELF and SUB logins skip GetLoginType, so isVIP keeps whatever value
                            // it had.
                            if (accMode == ECapitalLoginAccountMode.Normal)
                            {
                                this.InfoLog("SKOrderLib_GetLoginType...");
                                this._loginStep = ECapitalConnectStep.GetLoginType;
                                returnCode = this._orderLib.SKOrderLib_GetLoginType(connectionID);
                                if (returnCode == (int)ECapitalReturnCode.OK ||
                                   returnCode == 2003)
                                {
                                    // 0 or 2003 = 一般會員
                                    this.isVIP = 0;
                                }
                                else if (returnCode == 1 || returnCode == 2004)
                                {
                                    // 1 or 2004 = VIP
                                    this.isVIP = 1;
                                }
                                else if (returnCode == 2018 ||
                                   returnCode == 2019)
                                {
                                    // Results 2018 and 2019 set Disconnect rather than Failed, so
                                    // the watchdog stops instead of trying again.
                                    errMsg = "驗證會員資格失敗: 未簽署(證or期)API下單聲明書或無法取得聲明書狀態-(確認Internet設定是否支援 TLS1.2)";
                                    this.WarnLog(errMsg);
                                    this._loginState = ECapitalLoginState.Disconnect;
                                    this.doConnectionState(StateFlag.CapitalCertFailed, errMsg);
                                    return;
                                }
                                else
                                {
                                    // Any other result ends as Failed, and the watchdog retries
                                    // after the timeout.
                                    errMsg = string.Format("驗證會員資格失敗: ID={0}, 錯誤代碼={1}, Msg={2}",
                                    connectionID,
                                    returnCode,
                                    this._centerLib.SKCenterLib_GetReturnCodeMessage(returnCode));
                                    this.WarnLog(errMsg);
                                    this._loginState = ECapitalLoginState.Failed;
                                    this.doConnectionState(StateFlag.CapitalCertFailed, errMsg);
                                    return;
                                }
                                this.InfoLog("SKOrderLib_GetLoginType...OK");
                                this.InfoLog(string.Format("取得會員資格 {0}: {1}", connectionID, this.isVIP));
                            }


                            //先關閉Reply函示庫(如果有存在)
                            this.InfoLog("連線前先關閉ReplyLib");
                            // Closing the reply connection for this ID first drops one left by an
                            // aborted attempt before a new connect.
                            this._replyLib.SKReplyLib_SolaceCloseByID(connectionID);

                            this.InfoLog("SKReplyLib_ConnectByID...");
                            // The step is set before the call so a fast callback that moves it to
                            // Success or Failed is not overwritten afterwards.
                            this._loginStep = ECapitalConnectStep.ReplyLibConnectByID_Send;
                            returnCode = this._replyLib.SKReplyLib_ConnectByID(connectionID);
                            if (returnCode != (int)ECapitalReturnCode.OK)
                            {
                                errMsg = string.Format("回報函式庫連線失敗: 錯誤代碼={0}, Msg={1}",
                                    returnCode,
                                    this._centerLib.SKCenterLib_GetReturnCodeMessage(returnCode));
                                this.doConnectionState(StateFlag.CapitalCertFailed, errMsg);
                                this._loginState = ECapitalLoginState.Failed;
                                this._replyLib.SKReplyLib_SolaceCloseByID(connectionID);
                                this.ErrorLog(errMsg);
                                return;
                            }
                            this.InfoLog("SKReplyLib_ConnectByID...OK");


                            // Waits for SKCom_OnSolaceReplyConnection to change the step. There is
                            // no limit here; if no callback arrives, the watchdog aborts this
                            // thread after _connectTimeOut.
                            while (this._loginStep == ECapitalConnectStep.ReplyLibConnectByID_Send)
                            {
                                Thread.Sleep(100);
                            }
                            // Any step other than Success, in practice Failed from the callback,
                            // closes the reply connection and ends the attempt as Failed.
                            if (this._loginStep != ECapitalConnectStep.ReplyLibConnectByID_Success)
                            {
                                this.ErrorLog("SKReplyLib_ConnectByID...Exit");
                                this._replyLib.SKReplyLib_SolaceCloseByID(connectionID);
                                this.doConnectionState(StateFlag.LoginFailed, errMsg);
                                this._loginState = ECapitalLoginState.Failed;
                                return;
                            }

                            //嘗試取得海期商品
                            this._loginStep = ECapitalConnectStep.GetOverseaFutures;
                            this.InfoLog("GetOverseaFutures...");
                            try
                            {
                                // At most two rounds: a 2015 from either call counts a round and
                                // starts again from the first call; any other failure of the first
                                // call still goes on to the second, and any second-call result
                                // other than 2015 ends the loop. With 2015 in both rounds the loop
                                // just ends, and GetOverseaFutures runs anyway.
                                int retryTimes = 0;
                                while (retryTimes < 2)
                                {
                                    returnCode = this._orderLib.SKOrderLib_LoadOSCommodity();
                                    if (returnCode == (int)ECapitalReturnCode.OK)
                                    {
                                        this.InfoLog(string.Format("SKOrderLib_LoadOSCommodity result={0} Msg={1}", returnCode, this._com.GetCodeMessage(returnCode)));
                                    }
                                    else if (returnCode == 2015)
                                    {
                                        this.InfoLog(string.Format("SKOrderLib_LoadOSCommodity result={0} Msg={1}", returnCode, this._com.GetCodeMessage(returnCode)));
                                        this.InfoLog("result = 2015，重新下載...");
                                        retryTimes++;
                                        continue;
                                    }
                                    returnCode = this._orderLib.SKOrderLib_LoadOOCommodity();
                                    if (returnCode == (int)ECapitalReturnCode.OK)
                                    {
                                        this.InfoLog(string.Format("SKOrderLib_LoadOOCommodity result={0} Msg={1}", returnCode, this._com.GetCodeMessage(returnCode)));
                                        break;
                                    }
                                    if (returnCode != 2015)
                                    {
                                        break;
                                    }
                                    this.InfoLog(string.Format("SKOrderLib_LoadOOCommodity result={0} Msg={1}", returnCode, this._com.GetCodeMessage(returnCode)));
                                    this.InfoLog("result = 2015，重新下載...");
                                    retryTimes++;
                                }
                                // A failure here only logs a warning and raises a notification;
                                // the login continues.
                                returnCode = this._com.GetOverseaFutures();
                                if (returnCode == (int)ECapitalReturnCode.OK)
                                {
                                    this.InfoLog(string.Format("GetOverseaFutures Finished result={0}, Msg={1}", returnCode, this._com.GetCodeMessage(returnCode)));
                                }
                                else
                                {
                                    this.WarnLog(string.Format("群益期貨海期商品取得發生問題，可能會影響海期交易: result={0}, Msg={1}", returnCode, this._com.GetCodeMessage(returnCode)));
                                    NotificationManager.Warning(
                                        string.Format("群益期貨海期商品取得發生問題，可能會影響海期交易: result={0}, Msg={1}",
                                        returnCode,
                                        this._com.GetCodeMessage(returnCode)), -1);
                                }
                            }
                            catch (Exception e)
                            {
                                this.WarnLog("群益期貨海期商品取得發生問題，可能會影響海期交易: " + e.Message);
                            }

                            //讀取憑證
                            errMsg = "";
                            this._loginStep = ECapitalConnectStep.LoadCert;
                            // A certificate failure ends the attempt as Failed; for SELF IDs
                            // LoadCertById succeeds without reading a certificate.
                            if (!LoadCertById(connectionID, out errMsg))
                            {
                                this.WarnLog("載入憑證失敗: ID=" + connectionID + ", Msg=" + errMsg);
                                this.doConnectionState(StateFlag.CapitalCertFailed, "[Connect] " + connectionID + "憑證讀取失敗:" + errMsg);
                                _loginState = ECapitalLoginState.Failed;
                                return;
                            }
                            else
                            {
                                this.InfoLog("已載入憑證: ID=" + connectionID + ", Msg=" + errMsg);
                            }

                            //取得帳號
                            this.InfoLog("GetUserAccount...");
                            this._loginStep = ECapitalConnectStep.GetUserAccount;
                            // A non-OK result ends the attempt as Failed and reports
                            // AccountConnectFailed.
                            returnCode = this._orderLib.GetUserAccount();
                            if (returnCode != (int)ECapitalReturnCode.OK)
                            {
                                this.WarnLog("取得帳號失敗: msg= " + this._centerLib.SKCenterLib_GetReturnCodeMessage(returnCode));
                                this.doConnectionState(StateFlag.AccountConnectFailed, "取得帳號失敗: msg= " + this._centerLib.SKCenterLib_GetReturnCodeMessage(returnCode));
                                _loginState = ECapitalLoginState.Failed;
                                return;
                            }
                            this.InfoLog("GetUserAccount[" + connectionID + "]...OK");

                            // Waits with no limit of its own until SKCom_OnComplete reports this
                            // login ID; the watchdog covers a callback that never comes.
                            while (!_onCompleteReceived)
                            {
                                Thread.Sleep(100);
                            }

                            this.InfoLog("開啟Ack檢查機制");
                            // The checker starts only now, after the login, and only for a
                            // positive timeout.
                            if (_ackTimeOut > 0.00)
                            {
                                this._ackTimeoutThread = new Thread(AckTimeoutCheck) { IsBackground = true };
                                this._ackTimeoutThread.Start();
                            }

                            // Step and state become Done and Connected before LoginOK is reported,
                            // so the watchdog loop exits on its next pass.
                            this._loginStep = ECapitalConnectStep.Done;
                            this._loginState = ECapitalLoginState.Connected;
                            this.doConnectionState(StateFlag.LoginOK, errMsg);
                            this.InfoLog("連線完成");
                            break;
                        default:
                            // Any CenterLib login result other than OK or 2003 ends as Failed.
                            errMsg = string.Format("登入失敗: 主機位置={0}, ID={1}, 錯誤代碼={2}, Msg={3}",
                                    connectionHost,
                                    connectionID,
                                    returnCode,
                                    this._centerLib.SKCenterLib_GetReturnCodeMessage(returnCode));
                            this.WarnLog(errMsg);
                            this.doConnectionState(StateFlag.AccountConnectFailed, errMsg);
                            this._loginState = ECapitalLoginState.Failed;
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                // An abort from TryKillConnectThread lands here; it sets Failed without reporting,
                // and the watchdog, which loops on Failed, starts the next attempt.
                if (e is ThreadAbortException)
                {
                    this.InfoLog("逾時重連機制斷線，等待線路重建");
                    this._loginStep = ECapitalConnectStep.Failed;
                    this._loginState = ECapitalLoginState.Failed;
                    return;
                }
                // Other exceptions are reported as LoginFailed but also leave Failed, so the
                // watchdog retries them as well.
                this.ErrorLog("連線過程發生錯誤:" + e.Message);
                this.doConnectionState(StateFlag.LoginFailed, "連線過程發生錯誤:" + e.Message);
                this._loginStep = ECapitalConnectStep.Failed;
                this._loginState = ECapitalLoginState.Failed;
            }

        }
        /// <summary>
        /// Aborts the login thread if there is one; the field is cleared only when Abort returns
        /// without throwing.
        /// </summary>
        private void TryKillConnectThread()
        {

            this.InfoLog("嘗試強制切斷連線Thread");
            if (this._connectThread != null)
            {
                try
                {
                    this._connectThread.Abort();
                    this._connectThread = null;
                }
                catch (Exception e)
                {
                    this.WarnLog("嘗試強制切斷連線Thread:Msg=" + e.Message);
                }
            }
            this.InfoLog("嘗試強制切斷連線Thread-Done");
        }

        /// <summary>
        /// Aborts the watchdog. The watchdog itself calls doDisconnect(false), which is not forced
        /// and so never reaches this method.
        /// </summary>
        private void TryKillReconnectThread()
        {

            this.InfoLog("嘗試強制切斷重連Thread");
            if (this._waitThread != null)
            {
                try
                {
                    this._waitThread.Abort();
                    this._waitThread = null;
                }
                catch (Exception e)
                {
                    this.WarnLog("嘗試強制切斷重連Thread:Msg=" + e.Message);
                }
            }
            this.InfoLog("嘗試強制切斷重連Thread-Done");
        }

        /// <summary>
        /// Stops, disposes and drops the delayed-disconnect timer, so a pending three-second tick
        /// cannot disconnect a later session.
        /// </summary>
        private void TryDisableDisconnector()
        {

            if (this._disconnecter != null)
            {
                this._disconnecter.Stop();
                this._disconnecter.Enabled = false;
                this._disconnecter.Dispose();
                this._disconnecter = null;
            }

        }

        /// <summary>
        /// Same pattern for the ack checker; doDisconnect calls it at its start and again when
        /// forced.
        /// </summary>
        private void TryKillAckCheckThread()
        {
            this.InfoLog("嘗試強制切斷Ack檢測Thread");
            if (this._ackTimeoutThread != null)
            {
                try
                {
                    this._ackTimeoutThread.Abort();
                    this._ackTimeoutThread = null;
                }
                catch (Exception e)
                {
                    this.WarnLog("嘗試強制切斷Ack檢測Thread:Msg=" + e.Message);
                }
            }
            this.InfoLog("嘗試強制切斷Ack檢測Thread-Done");
        }


        /// <summary>
        /// Loops every 10 ms for the life of the thread. While keys are pending it adds the gap
        /// since the last pass to passTime; with _ackTimeOut 10 a disconnect starts once passTime
        /// exceeds 10000 ms. An empty list resets passTime, so this measures one continuous span
        /// with pending keys, not the age of a single order. It fires at most once per thread.
        /// </summary>
        private void AckTimeoutCheck()
        {

            double timeoutinterval = this._ackTimeOut * 1000.00;
            double passTime = 0.00;
            DateTime now = DateTime.Now;
            DateTime lastTime = DateTime.Now;
            bool executed = false;
            while (true)
            {
                now = DateTime.Now;
                if ((this._unMappedSendingKey.Count > 0) && !executed)
                {
                    passTime = passTime + (now - lastTime).TotalMilliseconds;
                    if (passTime > timeoutinterval)
                    {
                        this.InfoLog(string.Format("有委託單超過\"{0}\"秒沒有收到下單回報(Ack)，執行斷線!!", this._ackTimeOut));
                        // The list is cleared before the disconnect so the same keys are not
                        // counted again.
                        lock (_SENDINGKEY_LOCK)
                        {
                            this._unMappedSendingKey.Clear();
                        }
                        executed = true;
                        // doDisconnect aborts the ack checker, which is this thread, so the call
                        // runs on a separate background thread that can finish it.
                        new Thread(delegate()
                        {
                            this.doDisconnect();
                        }) { IsBackground = true }.Start();
                    }
                }
                else
                {
                    passTime = 0.00;
                }
                lastTime = now;
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Returns whether a value name exists under the given HKCU subkey, opened for writing.
        /// </summary>
        private bool IsRegValueExist(string parentPath, string name)
        {
            bool bExist = false;
            foreach (string valueName in Registry.CurrentUser.OpenSubKey(parentPath, true).GetValueNames())
            {
                if (valueName == name)
                {
                    bExist = true;
                    return bExist;
                }
            }
            return bExist;
        }

        /// <summary>
        /// Handles a send acknowledgement from SKCom_OnAsyncOrder. Success clears the reply's
        /// search keys from _unMappedSendingKey; the first success of a TW_FUTURE stop order
        /// becomes a synthesized send-OK and order-OK pair. A failure with code 5 and a # in the
        /// message may be a stop-order stage handled on its own; otherwise the order is marked
        /// failed.
        /// </summary>
        protected override void ProcessSendReply(ReplyWork reply, Order order)
        {
            CapitalOrder corder = order as CapitalOrder;
            if (corder == null)
            {
                this.ErrorLog("錯誤的Order");
                return;
            }
            // Positions 0 to 2 must match the array built in SKCom_OnAsyncOrder: thread ID, code,
            // message.
            int threadID = (int)((System.Array)reply.OriginalData).GetValue(0);
            int nCode = (int)((System.Array)reply.OriginalData).GetValue(1);
            string bstrMessage = (string)((System.Array)reply.OriginalData).GetValue(2);
            string info = string.Empty;
            if (reply.RequestSuccess)
            {
                if (order.Symbol.Market == MarketType.TW_FUTURE)
                {
                    if ((order.O_PType == OrderPType.StopLimit) || (order.O_PType == OrderPType.StopMarket))
                    {
                        // An empty STP_PreKey marks the first reply for this stop order; later
                        // successful replies for it return at once without any update.
                        if (corder.STP_PreKey == string.Empty)
                        {
                            // 智慧單第一回報
                            string key1 = bstrMessage.Substring(bstrMessage.IndexOf('：') + 1);
                            key1 = key1.Substring(0, key1.IndexOf(' '));
                            string key2 = bstrMessage.Substring(bstrMessage.IndexOf(':') + 1).Replace("-", "");
                            key2 = key2.Substring(0, key2.IndexOf(' '));
                            // The send-OK reply is keyed by key2, while key1 becomes AmendOrderKey
                            // and STP_PreKey; doFutureCancelOrder later sends STP_PreKey as the
                            // smart key.
                            var r1 = ReplyWork.BuildSendOKReply(reply.SearchKeys, key2, bstrMessage, reply.OriginalData);
                            order.AmendOrderKey = key1;
                            corder.STP_PreKey = key1;
                            this._orderPool.OnSendOk(r1, order);
                            this._orderPool.SendWork(r1);
                            info = string.Format("智慧單送單成功: nThreaID={0}, nCode={1}, bstrMessage={2}", threadID, nCode, bstrMessage);
                            this.InfoLog(info);
                            this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_OK, order, info, 0);
                            lock (_SENDINGKEY_LOCK)
                            {
                                foreach (string sk in r1.SearchKeys)
                                {
                                    this._unMappedSendingKey.Remove(sk);
                                }
                            }
                            // Marks the first stage: doFutureCancelOrder then uses the strategy
                            // cancel call, and ProcessOrderReply clears the flag when a later
                            // order report succeeds.
                            corder.STP_PreOrdering = true;
                            // 智慧單第二回報
                            // 模擬智慧單第二回報結果
                            var r2 = ReplyWork.BuildOrderOKReply(reply.SearchKeys, key2, key2, "", reply.OriginalData);
                            this._orderPool.OnOrderOk(r2, order);
                            this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_ORDER_OK, order, "智慧單第一階段委託成功", 0);
                            return;
                        }
                        return;
                    }
                }
                info = string.Format("送單成功: nThreaID={0}, nCode={1}, bstrMessage={2}", threadID, nCode, bstrMessage);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_OK, order, info, 0);
                this._orderPool.OnSendOk(reply, order);
                lock (_SENDINGKEY_LOCK)
                {
                    foreach (string sk in reply.SearchKeys)
                    {
                        this._unMappedSendingKey.Remove(sk);
                    }
                }
                this.InfoLog(info);
                return;
            }
            else
            {
                // Code 5 with # marks a message shaped stage#detail. Only ORDER OK and PRE ORDER
                // OK are handled; any other stage, or an exception while parsing, falls through to
                // the normal failure path.
                if ((nCode == 5) && (bstrMessage.Contains('#')))
                {
                    if ((order.O_PType == OrderPType.StopLimit) || (order.O_PType == OrderPType.StopMarket))
                    {
                        bool handled = false;
                        try
                        {
                            string[] strarr = bstrMessage.Split('#');
                            switch (strarr[0])
                            {
                                case "ORDER OK":
                                    {
                                        // The key is the text after the first ASCII colon of the
                                        // second part.
                                        string key = strarr[1].Substring(strarr[1].IndexOf(':') + 1);
                                        var r = ReplyWork.BuildSendOKReply(reply.SearchKeys, key, reply.Message, reply.OriginalData);
                                        this._orderPool.SendWork(r);
                                        handled = true;
                                        break;
                                    }
                                case "PRE ORDER OK":
                                    {
                                        // The second part splits on full-width colons and the
                                        // third piece becomes AmendOrderKey, which the cancel
                                        // right after then uses.
                                        string[] keys = strarr[1].Split('：');
                                        //重要:停止委託的第一階段回報會先收到下單回報，任何收單回報回來時，都需要移除送出記錄
                                        lock (_SENDINGKEY_LOCK)
                                        {
                                            foreach (string sk in reply.SearchKeys)
                                            {
                                                this._unMappedSendingKey.Remove(sk);
                                            }
                                        }
                                        order.AmendOrderKey = keys[2];
                                        this.CancelOrder(order);
                                        handled = true;
                                        break;
                                    }
                            }
                        }
                        catch (Exception e)
                        {
                            this.WarnLog(string.Format("停止單處理失敗: nThreadID={0}, nCode={1}, bstrMessage={2}, Exception={3}\n{4}", threadID, nCode, bstrMessage, e.Message, e.GetSimplifiedStackTrace()));
                        }
                        if (handled)
                        {
                            return;
                        }
                    }
                }
                // The whole order quantity is reported as the failed amount.
                info = string.Format("送單失敗: nThreaID={0}, nCode={1}, Msg={2}, bstrMessage={3}", threadID, nCode, this._centerLib.SKCenterLib_GetReturnCodeMessage(nCode), bstrMessage);
                this._orderPool.OnSendFailed(reply, order);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_FAILED, order, info, order.O_Quantity);

                lock (_SENDINGKEY_LOCK)
                {
                    foreach (string sk in reply.SearchKeys)
                    {
                        this._unMappedSendingKey.Remove(sk);
                    }
                }
                //委託送出失敗時要移除掉送出紀錄
                this.WarnLog(info);
                return;
            }
        }

        /// <summary>
        /// Handles order reports built by OnOrderReplyImpl, whose OriginalData is the NewData.
        /// Success stores the exchange order number and KeyNo on the order, ends any stop-order
        /// first stage and records the report time as digits.
        /// </summary>
        protected override void ProcessOrderReply(ReplyWork reply, Order order)
        {
            // 解析
            CapitalOrder corder = order as CapitalOrder;
            if (corder == null)
            {
                this.ErrorLog("錯誤的委託單!");
                return;
            }
            var origRpt = (NewData)reply.OriginalData;
            this.InfoLog("處理委託回報: " + origRpt.OriginData);
            // 處理狀態機
            if (reply.RequestSuccess)
            {
                corder.STP_PreOrdering = false;
                // 成功
                order.OrderNo = origRpt.OrderNo;
                order.AmendOrderKey = origRpt.KeyNo;
                //取時間
                int tick = 0;
                // The report time with colons removed, for example "09:30:15" gives 93015.
                int.TryParse(origRpt.Time.Replace(":", ""), out tick);
                // An unparsable time leaves tick at 0, stored as 0.
                order.TTime = tick.ToString();
                this._orderPool.OnOrderOk(reply, order);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_ORDER_OK, order, "委託成功", 0);
            }
            else
            {
                this._orderPool.OnOrderFailed(reply, order);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_ORDER_FAILED, order, origRpt.OrderError, order.O_Quantity);
            }
        }

        /// <summary>
        /// The quantity reported is the change in CanceledQuantity across OnCancelOk; 3 before and
        /// 5 after gives 2.
        /// </summary>
        protected override void ProcessCancelReply(ReplyWork reply, Order order)
        {
            // 解析
            var origRpt = (NewData)reply.OriginalData;
            this.InfoLog("處理刪單回報: " + origRpt.OriginData);
            // 處理狀態機
            if (reply.RequestSuccess)
            {
                // 成功
                int tmpCancelQty = order.CanceledQuantity;
                this._orderPool.OnCancelOk(reply, order);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_OK, order, "刪單成功", order.CanceledQuantity - tmpCancelQty);
            }
            else
            {
                // 失敗
                this._orderPool.OnCancelFailed(reply, order);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_FAILED, order, "刪單失敗: " + origRpt.OrderError, 0);
            }
        }

        /// <summary>
        /// Records a fill with the report's order number, a local timestamp, and deal data from the
        /// report time as digits plus the ReplyWork price and quantity. The flag is DealFilled only
        /// when OnDeal leaves the order Filled, otherwise DealPartialFilled.
        /// </summary>
        protected override void ProcessDealReply(ReplyWork reply, Order order)
        {
            // 解析
            var origRpt = (NewData)reply.OriginalData;
            this.InfoLog("處理成交回報: " + origRpt.OriginData);
            // 處理狀態機
            var corder = order as CapitalOrder;

            corder.OrderNo = origRpt.OrderNo;    // for 外期
            corder.LastTime = DateTime.Now;      // 懶人模式(之後會被回報修正)

            int tick = 0;
            int.TryParse(origRpt.Time.Replace(":", ""), out tick);
            var data = DealReplyData.BuildDealbySingle(tick.ToString(), reply.DealPrice, reply.DealQty);
            this._orderPool.OnDeal(data, reply, order);

            // 帶出成交結果
            DealReplyFlag flag = order.State == OrderState.Filled ? DealReplyFlag.DealFilled : DealReplyFlag.DealPartialFilled;
            this.OnDealReply?.Invoke(flag, order, data, "");
        }

        /// <summary>
        /// Turns a send result into a ReplyWork keyed by the thread ID as text; code 0 is success.
        /// The object array becomes the OriginalData that ProcessSendReply unpacks.
        /// </summary>
        private void SKCom_OnAsyncOrder(int nThreaID, int nCode, string bstrMessage)
        {
            this.InfoLog(string.Format("下單回報: nThreaID={0}, nCode={1}, bstrMessage={2}", nThreaID, nCode, bstrMessage));
            object[] readBack = { nThreaID, nCode, bstrMessage };
            if (nCode == 0)
            {
                this._orderPool.SendWork(ReplyWork.BuildSendOKReply(nThreaID.ToString(), bstrMessage, bstrMessage, readBack));
            }
            else
            {
                this._orderPool.SendWork(ReplyWork.BuildSendFailedReply(nThreaID.ToString(), bstrMessage, bstrMessage, readBack));
            }
        }

        /// <summary>
        /// OrderErr N gives an order-OK reply and T or Y a failed one, both found by KeyNo and
        /// OrderNo; any other value is dropped after the log line.
        /// </summary>
        private void OnOrderReplyImpl(NewData data)
        {
            this.InfoLog("接收委託回報: " + data.OriginData);
            ReplyWork reply = null;
            string key = data.OrderErr;
            if (key == "N")
            {
                reply = ReplyWork.BuildOrderOKReply(new string[] { data.KeyNo, data.OrderNo }, data.SeqNo, data.OrderNo, "委託成功", data);
                this._orderPool.SendWork(reply);
            }
            else if (key == "T" || key == "Y")
            {
                reply = ReplyWork.BuildOrderFailedReply(new string[] { data.KeyNo, data.OrderNo }, "", "", data.OrderError, data);
                this._orderPool.SendWork(reply);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Success replies are keyed by KeyNo and SeqNo, failures by KeyNo and OrderNo. The
        /// remaining quantity is AfterQty truncated to int, 0 when it does not parse.
        /// </summary>
        private void OnOrderCancelImpl(NewData data)
        {
            this.InfoLog("接收刪單回報: " + data.OriginData);
            string key1 = data.KeyNo;     // 委託單號 - 舊!
            string key2 = data.OrderNo;   // 委託單號 - 實際!
            string key3 = data.SeqNo;     // Ack代號
            // 如果解析失敗等於剩餘數量0，代表刪單完成
            decimal leftQty = 0;
            decimal.TryParse(data.AfterQty, out leftQty);
            double price = 0.00;
            double.TryParse(data.Price, out price);

            ReplyWork reply = null;
            string key = data.OrderErr;
            if (key == "N")
            {
                reply = ReplyWork.BuildCancelOKReply(new string[] { key1, key3 }, (int)leftQty, price, "刪單成功", data);
                this._orderPool.SendWork(reply);
            }
            else if (key == "T" || key == "Y")
            {
                reply = ReplyWork.BuildCancelFailedReply(new string[] { key1, key2 }, data.OrderError, data);
                this._orderPool.SendWork(reply);
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Deals are keyed by SeqNo alone; a price or quantity that does not parse drops the report
        /// with a warning.
        /// </summary>
        private void OnOrderMatchImpl(NewData data)
        {
            this.InfoLog("解析成交回報:searchKey = " + data.SeqNo + " deal_price = " + data.Price + " match_qty = " + data.Qty);
            string key = data.SeqNo;      // Ack代號
            string tradeDate = data.TradeDate;
            decimal price; int qty;
            if (!decimal.TryParse(data.Price, out price) || !int.TryParse(data.Qty, out qty))
            {
                this.WarnLog("有問題的成交回報");
                return;
            }

            var reply = ReplyWork.BuildDealReply(key, qty, (double)price, tradeDate, "", data);
            this._orderPool.SendWork(reply);
        }
  
        /// <summary>
        /// Hands each new order this broker's symbol converter, cast to CapitalSymbolConverter.
        /// </summary>
        public override Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "")
        {
            return new CapitalOrder(acc, symb, pri, qty, ptype, etype, tif, log, ((CapitalSymbolConverter)this.SymbolConverter));
        }

        /// <summary>
        /// The SK account is branch number plus account number; one query goes out per matching
        /// market flag, so an account that is both futures and stock sends two.
        /// </summary>
        protected override void doQueryInventory(AccRec acc)
        {
            string account = acc.BranchNo + acc.AccNo;
            if (acc.AccMarket.IsContain(AccMarket.Future))
            {
                this._com.SendQueryWork(EMarketType.TwFuture, base.ConnectID, account, msg =>
                {
                    this.InfoLog(msg);
                });
            }
            if (acc.AccMarket.IsContain(AccMarket.FR_Futures))
            {
                this._com.SendQueryWork(EMarketType.FrFuture, base.ConnectID, account, msg =>
                {
                    this.InfoLog(msg);
                });
            }
            if (acc.AccMarket.IsContain(AccMarket.Stock))
            {
                this._stkAccount = account;
                this._com.SendQueryWork(EMarketType.TwStock, base.ConnectID, account, msg =>
                {
                    this.InfoLog(msg);
                });
            }
        }

        protected override void doQueryOrder(AccRec acc)
        {
            this.ErrorLog("群益下單無查詢委託單功能");
        }

        /// <summary>
        /// Sends under the static send lock; TW_STOCK and TW_FUTURE have their own paths, and every
        /// other market is sent as an oversea future.
        /// </summary>
        protected override bool doSendOrder(Order order)
        {
            CapitalOrder corder = order as CapitalOrder;
            lock (_SENDREQUEST_LOCK)
            {
                switch (corder.Symbol.Market)
                {
                    case MarketType.TW_STOCK:
                        return SendTwStockOrder(corder);
                    case MarketType.TW_FUTURE:
                        return this.SendTwFutureOrder(corder);
                    default:
                        return SendOverseaOrder(corder);
                }
            }
        }

        /// <summary>
        /// Cancels under the same static lock. A non-CapitalOrder is refused with a cancel-failed
        /// reply; markets other than the three listed return false with no reply.
        /// </summary>
        protected override bool doCancelOrder(Order origin)
        {
            lock (_SENDREQUEST_LOCK)
            {
                CapitalOrder order = origin as CapitalOrder;
                if (order == null)
                {
                    this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_FAILED, origin, "CapitalOrder Not Support: [" + origin?.GetType().Name + "]", 0);
                    return false;
                }
                switch (order.Symbol.Market)
                {
                    case MarketType.TW_FUTURE:
                        return this.doFutureCancelOrder(order);
                    case MarketType.FR_FUTURE:
                        return this.doFrFutureCancelOrder(order);
                    case MarketType.TW_STOCK:
                        return doStockCancelOrder(order);
                }
            }
            return false;
        }

        /// <summary>
        /// An order still in its stop first stage is cancelled through CancelTFStrategyOrderV1 with
        /// STP_PreKey as the smart key, any other by sequence number with AmendOrderKey. On success
        /// a first-stage cancel gets its cancel-OK reply built here, with remaining quantity 0, and
        /// applied at once.
        /// </summary>
        private bool doFutureCancelOrder(CapitalOrder order)
        {
            int iResult;
            string strResultMsg;
            string CancelKey = order.AmendOrderKey;
            CANCELSTRATEGYORDER cancel = new CANCELSTRATEGYORDER()
            {
                bstrLogInID = this._capitalConnectID,
                bstrFullAccount = order.Order_bstrFullAccount,
                nMarket = 2,
                bstrSmartKey = order.STP_PreKey, // Ack
                bstrOrderNo = order.OrderNo,
                bstrLongActionKey = "0",
                nTradeKind = 5
            };
            if (order.STP_PreOrdering)
                iResult = this._orderLib.CancelTFStrategyOrderV1(ref cancel, false, out strResultMsg);
            else
                iResult = this._orderLib.CancelOrderBySeqNo(this._capitalConnectID, false, order.Order_bstrFullAccount
                    , CancelKey, out strResultMsg);
            this.InfoLog(string.Format("刪單 Result: OrderID={0}, CancelKey={1}, ResultCode={2}, ResultMsg={3}"
                , order.OrderID, CancelKey, iResult, strResultMsg));

            if (iResult == (int)ECapitalReturnCode.OK)
            {
                string waitAckReportKey = order.AmendOrderKey;
                this._orderPool.OnOrderCancel(CancelKey, order);
                this.InfoLog(string.Format("刪單委託送出完成: OrderID={0}, CancelKey={1}, AckKey={2}"
                    , order.OrderID, CancelKey, waitAckReportKey));
                if (order.STP_PreOrdering)
                {
                    var r = ReplyWork.BuildCancelOKReply(new string[] { waitAckReportKey, CancelKey }, 0, order.O_Price, strResultMsg, strResultMsg);
                    int tmpCancelQty = order.CanceledQuantity;
                    this._orderPool.OnCancelOk(r, order);
                    this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_OK, order, "智慧單刪單成功", order.CanceledQuantity - tmpCancelQty);
                }

                return true;
            }
            else
            {
                string info = string.Format("刪單委託送出失敗: Code={0}, Msg={1}",
                    iResult, this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult));
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_FAILED, order, info, 0);
                return false;
            }
        }

        /// <summary>
        /// Oversea cancels go by sequence number with AmendOrderKey; success only registers the
        /// pending cancel with _orderPool.
        /// </summary>
        private bool doFrFutureCancelOrder(CapitalOrder order)
        {
            int iResult;
            string strResultMsg;
            string CancelKey = order.AmendOrderKey;
            iResult = this._orderLib.OverSeaCancelOrderBySeqNo(this._capitalConnectID
                , false
                , order.Order_bstrFullAccount
                , CancelKey
                , out strResultMsg);

            this.InfoLog(string.Format("刪單 Result: OrderID={0}, CancelKey={1}, ResultCode={2}, ResultMsg={3}"
                , order.OrderID, CancelKey, iResult, strResultMsg));

            if (iResult == (int)ECapitalReturnCode.OK)
            {
                string waitAckReportKey = order.AmendOrderKey;
                this._orderPool.OnOrderCancel(CancelKey, order);
                this.InfoLog(string.Format("刪單委託送出完成: OrderID={0}, CancelKey={1}, AckKey={2}"
                    , order.OrderID, CancelKey, waitAckReportKey));
                return true;
            }
            else
            {
                string info = string.Format("刪單委託送出失敗: Code={0}, Msg={1}",
                    iResult, this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult));
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_FAILED, order, info, 0);
                return false;
            }
        }

        /// <summary>
        /// Stock cancels pass AmendOrderKey to CancelOrderByStockNo; success and failure are
        /// handled as in the other cancel paths.
        /// </summary>
        private bool doStockCancelOrder(CapitalOrder order)
        {
            int iResult;
            string strResultMsg;
            string CancelKey = order.AmendOrderKey;
            iResult = this._orderLib.CancelOrderByStockNo(this._capitalConnectID
                , false
                , order.Order_bstrFullAccount, order.AmendOrderKey, out strResultMsg);

            this.InfoLog(string.Format("刪單 Result: OrderID={0}, CancelKey={1}, ResultCode={2}, ResultMsg={3}", order.OrderID, CancelKey, iResult, strResultMsg));

            if (iResult == (int)ECapitalReturnCode.OK)
            {
                string waitAckReportKey = order.AmendOrderKey;
                this._orderPool.OnOrderCancel(CancelKey, order);

                this.InfoLog(string.Format("刪單委託送出完成: OrderID={0}, CancelKey={1}, AckKey={2}"
                   , order.OrderID, CancelKey, waitAckReportKey));
                return true;
            }
            string info = string.Format("刪單委託送出失敗: Code={0}, Msg={1}",
                    iResult, this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult));
            this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_CANCEL_FAILED, order, info, 0);
            return false;
        }

        //群益的外期商品分開來傳送
        private bool ToOverseaFutPriceFormat(double oriPrice, int den, double jump, out string outPrice, out string outMol, out string outDen)
        {
            if (den > 1 || jump != 1.00)
            {
                outPrice = ((int)oriPrice).ToString();
                double delta = (oriPrice - (int)oriPrice) * den;
                // Floating-point remainder: a delta that is an exact multiple of the tick is kept,
                // anything else rounds to the nearest tick.
                if (delta % jump == 0.00)
                {
                    outMol = delta.ToString();
                }
                else
                {
                    outMol = (Math.Round(delta / jump, 0) * jump).ToString();
                }
                outDen = den.ToString();
                return true;
            }
            else
            {
                outPrice = oriPrice.ToString();
                outMol = "";
                outDen = "1";
                return false;
            }
        }

        /// <summary>
        /// Builds a whole-lot stock order from the CapitalOrder's prepared fields. On OK the result
        /// string is both the key registered with _orderPool and the pending-ack key; on failure a
        /// send-failed reply is raised at once.
        /// </summary>
        private bool SendTwStockOrder(CapitalOrder corder)
        {
            string strResultMsg;
            int iResult;
            STOCKORDER pOrder = new STOCKORDER()
            {
                bstrFullAccount = corder.Order_bstrFullAccount, // 股票帳號
                bstrStockNo = corder.Order_bstrStockNo, // 股票代號
                sPeriod = 0, // 整股
                sFlag = corder.Order_StkTradeFlag,
                sBuySell = corder.Order_sBuySell, // 0=買 1=賣
                bstrPrice = corder.Order_bstrPrice, // 委託價
                nQty = corder.Order_nQty         // 委託數量
            };
            this.InfoLog(string.Format("送單: {0}-({1}={2}, {3}={4}, {5}={6}, {7}={8}, {9}={10}, {11}={12}, {13}={14})",
                  "STOCKORDER",
                  "bstrFullAccount", pOrder.bstrFullAccount,   //股票帳號
                  "bstrFullAccount", pOrder.bstrFullAccount,   //股票帳號
                  "sPeriod", pOrder.sPeriod,        // 整股
                  "sFlag", pOrder.sFlag,          // 理財類別 (25=理財投資事業帳專用
                  "sBuySell", pOrder.sBuySell,        // buy
                  "bstrPrice", pOrder.bstrPrice,      // 委託價
                  "nQty", pOrder.nQty));          // 委託數量
            // 送出委託
            iResult = this._orderLib.SendStockOrder(this._capitalConnectID,
                                      true,
                                      ref pOrder,
                                      out strResultMsg);

            string strReturnMsg = this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult);
            this.InfoLog(string.Format("送單 Result: {0}, ResultCode={1}, Msg={2}, ResultMsg={3}",
                "STOCKORDER", iResult, strReturnMsg, strResultMsg));

            // 此處處理主機打單失敗的部分，可以做例外處理 
            if (iResult == (int)ECapitalReturnCode.OK)
            {

                // The result string is registered before it joins the pending-ack list that
                // AckTimeoutCheck watches.
                this._orderPool.OnOrderSend(strResultMsg, corder);

                lock (_SENDINGKEY_LOCK)
                {
                    this._unMappedSendingKey.Add(strResultMsg);
                }
                return true;
            }
            else
            {
                string info = string.Format("送單失敗: ResultCode={0}, Msg={1}, ResultMsg={2}", iResult, strReturnMsg, strResultMsg);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_FAILED, corder, info, corder.O_Quantity);
                return false;
            }
        }

        /// <summary>
        /// A StopMarket order sends its trigger as the price too. The category picks the futures or
        /// option call, each with a stop variant for StopLimit and StopMarket; any other category
        /// fails before anything is sent.
        /// </summary>
        private bool SendTwFutureOrder(CapitalOrder corder)
        {
            string strResultMsg;
            int iResult;
            string strReturnMsg;
            FUTUREORDER pOrder = new FUTUREORDER()
            {
                bstrFullAccount = corder.Order_bstrFullAccount,
                bstrMovingPoint = "", // 滑價
                bstrPrice = corder.O_PType == OrderPType.StopMarket ? corder.Order_bstrTrigger : corder.Order_bstrPrice,
                bstrStockNo = corder.Order_bstrStockNo,
                bstrTrigger = corder.Order_bstrTrigger,
                nQty = corder.Order_nQty,
                sBuySell = corder.Order_sBuySell,
                sDayTrade = corder.Order_sDayTrade,
                sNewClose = corder.Order_NewClose,
                sTradeType = corder.Order_sTradeType,
                bstrSettlementMonth = corder.Symbol.YYYYMM.ToString(),
                nOrderPriceType = 2
            };
            this.InfoLog(string.Format("送單: {0}-({1}={2}, {3}={4}, {5}={6}, {7}={8}, {9}={10}, {11}={12}, {13}={14}, {15}={16})",
                 "FUTUREORDER",
                 "bstrFullAccount", pOrder.bstrFullAccount,
                 "bstrStockNo", pOrder.bstrStockNo,
                 "sTradeType", pOrder.sTradeType,
                 "sDayTrade", pOrder.sDayTrade,
                 "sNewClose", pOrder.sNewClose,
                 "sBuySell", pOrder.sBuySell,
                 "bstrPrice", pOrder.bstrPrice,
                 "nQty", pOrder.nQty));

            switch (corder.Symbol.Cate)
            {
                case CommodityCategory.TW_FUTURE: //  期貨
                    // 送出期貨 - 一般下單要判斷是否有需要使用StopMarket
                    if ((corder.O_PType == OrderPType.StopLimit) || (corder.O_PType == OrderPType.StopMarket))
                    {
                        iResult = this._orderLib.SendFutureSTPOrderV1(this._capitalConnectID,
                                      true,
                                      ref pOrder,
                                      out strResultMsg);
                    }
                    else
                    {
                        iResult = this._orderLib.SendFutureOrder(this._capitalConnectID,
                                      true,
                                      ref pOrder,
                                      out strResultMsg);
                    }
                    break;
                case CommodityCategory.TW_OPTION:
                    // 送出選擇權
                    if ((corder.O_PType == OrderPType.StopLimit) || (corder.O_PType == OrderPType.StopMarket))
                    {
                        iResult = this._orderLib.SendOptionStopLossOrder(this._capitalConnectID,
                                      true,
                                      ref pOrder,
                                      out strResultMsg);
                    }
                    else
                    {
                        iResult = this._orderLib.SendOptionOrder(this._capitalConnectID,
                                      true,
                                      ref pOrder,
                                      out strResultMsg);
                    }
                    break;
                default:
                    {
                        this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_FAILED, corder, $"送單失敗: 商品類別={corder.Symbol.Cate}", corder.O_Quantity);
                        this.WarnLog($"送單失敗: 商品類別={corder.Symbol.Cate}");
                        return false;
                    }
            }
            strReturnMsg = this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult);
            this.InfoLog(string.Format("送單 Result: {0}, ResultCode={1}, Msg={2}, ResultMsg={3}",
                 "FUTUREORDER", iResult, strReturnMsg, strResultMsg));
            // Same success handling as stock orders: the result string becomes the _orderPool key
            // and a pending-ack entry.
            if (iResult == (int)ECapitalReturnCode.OK)
            {
                this._orderPool.OnOrderSend(strResultMsg, corder);
                lock (_SENDINGKEY_LOCK)
                {
                    this._unMappedSendingKey.Add(strResultMsg);
                }
                return true;
            }
            else
            {
                string info = string.Format("送單失敗: ResultCode={0}, Msg={1}, ResultMsg={2}", iResult, strReturnMsg, strResultMsg);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_FAILED, corder, info, corder.O_Quantity);
                return false;
            }
        }

        /// <summary>
        /// Returns the trimmed text between the first [ and the first ], so Err [ 123 ] gives 123;
        /// a fixed cancel marker phrase or an empty message gives empty. Without brackets Substring
        /// throws inside, and the exception message is returned instead.
        /// </summary>
        private string ParseCancelRemsg(string msg)
        {
            string rm = string.Empty;
            if (!string.IsNullOrEmpty(msg))
            {
                try
                {
                    if (msg.Contains("取消送出"))
                    {
                        rm = string.Empty;
                    }
                    else
                    {
                        rm = msg.Substring(msg.IndexOf('[') + 1, (msg.IndexOf(']') - msg.IndexOf('[')) - 1).Trim();
                    }
                }
                catch (Exception e)
                {
                    rm += e.Message;
                }
            }
            return rm;
        }

        /// <summary>
        /// Looks up the product line by Order_bstrStockNo in the shared table and parses it with
        /// SOfComProduct; a missing product fails the order before sending. Prices are split by
        /// ToOverseaFutPriceFormat according to order type, except that a denominator-1 product
        /// sends plain prices with empty numerators.
        /// </summary>
        private bool SendOverseaOrder(CapitalOrder corder)
        {
            string message;

            string ftType = string.Empty;
            // 找出海期商品代碼
            if (!_OVERSEA_PRODUCTS.TryGetValue(corder.Order_bstrStockNo, out ftType))
            {
                message = "找不到指定外期商品" + corder.Order_bstrStockNo;
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_FAILED, corder, message, corder.O_Quantity);
                return false;
            }

            this.InfoLog("外期商品資訊[" + corder.Symbol.O_Code + "]: " + ftType);

            SOfComProduct ptd = new SOfComProduct(ftType);

            string bstrPrice, bstrOrderNumerator, bstrDenominator, bstrTrigger, bstrTriggerNumerator, bstrTriggerDenominator;
            switch (corder.O_PType)
            {
                // Limit and Market send no trigger, StopMarket sends only a trigger, and other
                // types such as StopLimit send both.
                case OrderPType.Limit:
                case OrderPType.Market:
                    bstrTrigger = "0";
                    bstrTriggerNumerator = "0";
                    ToOverseaFutPriceFormat(corder.O_Price, ptd.Denominator, ptd.MinJump, out bstrPrice, out bstrOrderNumerator, out bstrDenominator);
                    break;
                case OrderPType.StopMarket:
                    bstrPrice = "0";
                    bstrOrderNumerator = "0";
                    ToOverseaFutPriceFormat(corder.O_TriggerPrice, ptd.Denominator, ptd.MinJump, out bstrTrigger, out bstrTriggerNumerator, out bstrDenominator);
                    break;
                default:
                    ToOverseaFutPriceFormat(corder.O_Price, ptd.Denominator, ptd.MinJump, out bstrPrice, out bstrOrderNumerator, out bstrDenominator);
                    ToOverseaFutPriceFormat(corder.O_TriggerPrice, ptd.Denominator, ptd.MinJump, out bstrTrigger, out bstrTriggerNumerator, out bstrDenominator);
                    break;
            }
            // This overrides any formatted values, so denominator-1 products always send the raw
            // prices as ToString gives them.
            if (ptd.Denominator == 1)
            {
                bstrPrice = corder.O_Price.ToString();
                bstrOrderNumerator = string.Empty;
                bstrTrigger = corder.O_TriggerPrice.ToString();
                bstrTriggerNumerator = string.Empty;
            }
            // ProductNo and YearMonth come from the product line rather than the symbol, and
            // sNewClose is fixed at 0.
            OVERSEAFUTUREORDER oOverseaPlaceOrder = new OVERSEAFUTUREORDER()
            {
                bstrFullAccount = corder.Order_bstrFullAccount,
                bstrExchangeNo = corder.Symbol.M_Exchange,
                bstrOrder = bstrPrice,
                bstrOrderNumerator = bstrOrderNumerator,
                bstrStockNo = ptd.ProductNo,
                bstrTrigger = bstrTrigger,
                bstrTriggerNumerator = bstrTriggerNumerator,
                bstrYearMonth = ptd.YearMonth,
                nQty = corder.Order_nQty,
                sBuySell = corder.Order_sBuySell,
                sDayTrade = corder.Order_sDayTrade,
                sNewClose = 0,
                sSpecialTradeType = corder.Order_usSpecialTradeType,
                sTradeType = corder.Order_sTradeType,
            };
            int iResult;
            string strResultMsg;
            iResult = this._orderLib.SendOverseaFutureOrder(this._capitalConnectID,
                true, ref oOverseaPlaceOrder, out strResultMsg);

            string strReturnMsg = this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult);
            this.InfoLog("送單 Result: OVERSEAFUTUREORDER," + string.Format(" ResultCode={0},", iResult)
                    + " Msg=" + strReturnMsg + ", ResultMsg=" + strResultMsg + ", bstrFullAccount=" + oOverseaPlaceOrder.bstrFullAccount
                    + ", bstrExchangeNo=" + oOverseaPlaceOrder.bstrExchangeNo + ", bstrOrder=" + oOverseaPlaceOrder.bstrOrder
                    + ", bstrOrderNumerator=" + oOverseaPlaceOrder.bstrOrderNumerator + ", bstrStockNo=" + oOverseaPlaceOrder.bstrStockNo
                    + ", bstrTrigger=" + oOverseaPlaceOrder.bstrTrigger + ", bstrTriggerNumerator=" + oOverseaPlaceOrder.bstrTriggerNumerator
                    + ", bstrYearMonth=" + oOverseaPlaceOrder.bstrYearMonth + ","
                    + string.Format(" nQty={0},", oOverseaPlaceOrder.nQty) + string.Format(" sBuySell={0},", oOverseaPlaceOrder.sBuySell)
                    + string.Format(" sDayTrade={0},", oOverseaPlaceOrder.sDayTrade) + string.Format(" sSpecialTradeType={0},", oOverseaPlaceOrder.sSpecialTradeType)
                    + string.Format(" sTradeType={0},", oOverseaPlaceOrder.sTradeType));
            if (iResult == (int)ECapitalReturnCode.OK)
            {
                this._orderPool.OnOrderSend(strResultMsg, corder);
                lock (_SENDINGKEY_LOCK)
                {
                    this._unMappedSendingKey.Add(strResultMsg);
                }
                return true;
            }
            else
            {
                string info = string.Format("送單失敗: ResultCode={0}, Msg={1}, ResultMsg={2}", iResult, strReturnMsg, strResultMsg);
                this.OnOrderReply?.Invoke(OrderReplyFlag.ORDER_SEND_FAILED, corder, info, corder.O_Quantity);
                return false;
            }
        }

        /// <summary>
        /// Moves _loginStep out of ReplyLibConnectByID_Send, which releases the wait in
        /// CapitalConnectProcess. Callbacks for other login IDs on the shared SKCom are ignored.
        /// </summary>
        private void SKCom_OnSolaceReplyConnection(string bstrUserID, int nErrorCode)
        {
            if (bstrUserID != _capitalConnectID)
            {
                return;
            }
            if (nErrorCode == (int)ECapitalReturnCode.OK)
            {
                this.InfoLog("連線完成: " + bstrUserID + ", " + this._centerLib.SKCenterLib_GetReturnCodeMessage(nErrorCode));
                this._loginStep = ECapitalConnectStep.ReplyLibConnectByID_Success;
            }
            else
            {
                this.WarnLog("連線失敗: " + bstrUserID + ", " + this._centerLib.SKCenterLib_GetReturnCodeMessage(nErrorCode));
                this._loginStep = ECapitalConnectStep.Failed;
            }
        }

        /// <summary>
        /// Ignored unless this ID is Connected, so disconnects during a login or a watchdog restart
        /// are not reported. Codes 3021 and 3022 schedule a non-forced disconnect after three
        /// seconds, replacing any pending one; other codes set Disconnect at once and report it.
        /// </summary>
        private void SKCom_OnSolaceReplyDisconnect(string bstrUserID, int nErrorCode)
        {
            if (bstrUserID != _capitalConnectID)
            {
                return;
            }
            this.InfoLog(string.Format("SKCom_OnSolaceReplyDisconnect:bstrUserID={0},nErrorCode={1}", bstrUserID, nErrorCode));
            if (_loginState != ECapitalLoginState.Connected)
            {
                this.InfoLog("逾時重連階段不需要回報");
                return;
            }
            if (nErrorCode == 3021 || nErrorCode == 3022)
            {
                this.InfoLog(string.Format("收到SKCom_OnSolaceReplyDisconnect Code = {0}，等待三秒後執行斷線", nErrorCode));
                if (this._disconnecter != null)
                {
                    this._disconnecter.Stop();
                    this._disconnecter.Enabled = false;
                    this._disconnecter = null;
                }
                this._disconnecter = new Timer();
                this._disconnecter.Stop();
                this._disconnecter.Enabled = false;
                this._disconnecter.Interval = 3000;
                // When the timer fires, every account's market flags are cleared before the
                // non-forced disconnect, which in a Connected state closes the reply connection.
                this._disconnecter.Tick += (o, e) =>
                {
                    this.InfoLog("SKCom_OnSolaceReplyDisconnect 三秒等待完成，執行斷線");
                    try
                    {
                        foreach (AccRec item in this.AccRecs)
                        {
                            item.CleanAccMarket();
                        }
                    }
                    catch
                    { }
                    this.doDisconnect(false);
                    this._disconnecter.Stop();
                };
                this._disconnecter.Enabled = true;
                this._disconnecter.Start();
            }
            else
            {
                this._loginState = ECapitalLoginState.Disconnect;
                // With the libraries still bound the disconnect is reported with the code message;
                // after UnbindSKCom a fixed text is reported instead.
                if (this._centerLib != null)
                {
                    string record = "中斷連線: " + bstrUserID + ", " + this._centerLib.SKCenterLib_GetReturnCodeMessage(nErrorCode);
                    if (!this._connectBinded && this._onCompleteReceived)
                    {
                        this.UnbindSKCom();
                    }
                    this.InfoLog(record);
                    this.doConnectionState(StateFlag.Disconnected, record);
                }
                else
                {
                    this.InfoLog("中斷連線: 群益元件已經被釋放");
                    this.doConnectionState(StateFlag.Disconnected, "中斷連線: 群益元件已經被釋放");
                    return;
                }
            }
        }

        /// <summary>
        /// Parses comma-separated account data of at least six fields. Field 0 picks the market
        /// flag, field 1 has TF shortened to F, and a field 4 starting with SUB is passed in place
        /// of field 2. The account joins _AccRecs once, the list is announced, and the certificate
        /// for field 4 is loaded, reporting CapitalCertFailed on failure.
        /// </summary>
        private void SKCom_OnAccount(string bstrLogInID, string bstrAccountData)
        {
            if (bstrLogInID != _capitalConnectID)
            {
                return;
            }
            this.InfoLog("帳號回傳: " + bstrAccountData);
            string[] fields = bstrAccountData.Split(',');
            if (fields.Length < 6) { return; }
            if (fields[1].Contains("TF"))
            {
                fields[1] = fields[1].Replace("TF", "F");
            }
            AccMarket accmkt = default(AccMarket);
            // An unknown market code leaves accmkt at its default value.
            switch (fields[0])
            {
                case "TS":
                    accmkt = AccMarket.Stock;
                    break;
                case "OS":
                    accmkt = AccMarket.FR_Stock;
                    break;
                case "TF":
                    accmkt = AccMarket.Future;
                    break;
                case "OF":
                    accmkt = AccMarket.FR_Futures;
                    break;
            }

            AccRec acc;
            if (fields[4].StartsWith("SUB")) // 子帳號
                acc = AccRec.FetchAccRec(accmkt, fields[1], fields[3], fields[4], fields[5]);
            else
                acc = AccRec.FetchAccRec(accmkt, fields[1], fields[3], fields[2], fields[5]);


            if (acc != null)
            {
                // Market flags accumulate, so an account reported for several markets carries all
                // of them.
                acc.AccMarket |= accmkt;
                acc.ID = this.ConnectID;
                if (!this._AccRecs.Contains(acc))
                    this._AccRecs.Add(acc);
            }
            this.OnCanTradeAccList?.Invoke(this._AccRecs, "");
            string message = "";
            // Loads the certificate per account callback using field 4 as the ID, in addition to
            // the one loaded during the login.
            if (LoadCertById(fields[4], out message))
            {
                this.InfoLog(acc?.AccKey + "-" + fields[4] + " 憑證讀取完成");
            }
            else
            {
                this.doConnectionState(StateFlag.CapitalCertFailed, fields[4] + " 憑證讀取失敗: " + message);
            }
        }

        /// <summary>
        /// Sets the flag the login waits on after GetUserAccount.
        /// </summary>
        private void SKCom_OnComplete(string bstrUserID)
        {
            if (bstrUserID == _capitalConnectID)
            {
                _onCompleteReceived = true;
            }
        }

        /// <summary>
        /// Notifications raised by SKCom_OnReplyMessage; CapitalConnectProcess closes and clears
        /// them at the next login attempt.
        /// </summary>
        private List<NotificationForm> _notifications = new List<NotificationForm>();
        private object _notifications_Lock = new object();
        /// <summary>
        /// Shows each non-empty announcement for this ID as a notification and keeps it for later
        /// closing; one fixed placeholder message is skipped.
        /// </summary>
        private void SKCom_OnReplyMessage(string bstrUserID, string bstrMessage)
        {
            if (bstrUserID != _capitalConnectID)
            {
                return;
            }

            if (bstrMessage == "SKReplyLib_OnReplyMessage:Announcement callback.")
            {
                return;
            }
            if (string.IsNullOrEmpty(bstrMessage))
            {
                return;
            }

            this.InfoLog("群益接口公告:" + bstrMessage);
            var notification = NotificationManager.Information(bstrMessage, "群益接口公告", -1);
            lock (_notifications_Lock)
            {
                this._notifications.Add(notification);
            }
        }


        /// <summary>
        /// Routes parsed report lines by Type: N to orders, C to cancels, D to deals. S is only
        /// logged, B, P and U are dropped, and anything else, including the null Type of a short
        /// line, is logged as unparsable.
        /// </summary>
        private void SKCom_OnNewData(string bstrUserID, string bstrData)
        {
            if (bstrUserID != _capitalConnectID)
            {
                return;
            }
            this.InfoLog("收到券商回報: bstrUserID=" + bstrUserID + ", bstrData=" + bstrData);
            NewData data = new NewData(bstrData);
            switch (data.Type)
            {
                //N: Order
                case "N":
                    this.OnOrderReplyImpl(data);
                    return;

                //C: Cancel
                case "C":
                    this.OnOrderCancelImpl(data);
                    return;

                //D: Deal
                case "D":
                    this.OnOrderMatchImpl(data);
                    return;

                case "S":
                    this.InfoLog("動態退單回報: bstrUserID=" + bstrUserID + ", bstrData=" + bstrData);
                    return;
                case "B":
                    return;
                case "P":
                    return;
                case "U":
                    return;
                default:
                    this.InfoLog("無法解析的回報: bstrUserID=" + bstrUserID + ", bstrData=" + bstrData);
                    return;
            }
        }

        /// <summary>
        /// Handles one domestic position row of exactly 12 comma fields; other lengths are only
        /// logged. For sub logins, rows whose field 10 differs from the login ID are dropped and
        /// the account is found by fields 11 and 10, otherwise by field 1. Field 0 equal to ##
        /// means no position.
        /// </summary>
        private void SKCom_OnOpenInterestWithDetails(string bstrData)
        {
            string[] fields = bstrData.Split(',');
            if (fields.Length != 12)
            {
                this.InfoLog("[內期庫存回報] bstrData=" + bstrData);
                return;
            }
            if (_isSUBAccount && fields[10] != this._capitalConnectID) // 子帳號
            {
                this.InfoLog("[內期庫存回報] 非此子帳資料-忽略");
                return;
            }
            this.InfoLog("[內期庫存回報] bstrData=" + bstrData);
            AccRec acc = _isSUBAccount ? this.GetAccRec(fields[11], fields[10]) : this.GetAccRec(fields[1]);
            if (acc == null)
            {
                return;
            }
            if (fields[0] == "##") // 無庫存
            {
                return;
            }
            this.InfoLog("[內期庫存回報] 建立庫存");
            RpInventory inv = new RpInventory();
            inv.Account = acc;
            inv.Market = MarketType.TW_FUTURE;

            if (fields[0] == "TF")
            {
                inv.Cate = CommodityCategory.TW_FUTURE;
                // Futures symbols go through the symbol converter; option symbols are used as
                // received.
                inv.Symbol = new Symbol(((CapitalSymbolConverter)SymbolConverter).GetSymbolString_CaptialToFenvivia(fields[2]), "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_FUTURE);
            }
            else if (fields[0] == "TO")
            {
                inv.Cate = CommodityCategory.TW_OPTION;
                inv.Symbol = new Symbol(fields[2], "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_OPTION);

            }
            inv.Exchange = "TAIFEX";
            if (fields[3] == "B")
            {
                inv.BuySell = BuySell.BUY;
            }
            else if (fields[3] == "S")
            {
                inv.BuySell = BuySell.SELL;
            }
            // The price carries three implied decimals: 1234500 becomes 1234.500, that is 1234.5.
            double.TryParse(fields[6].Insert(fields[6].Length - 3, "."), out inv.Price);
            int totalQty = 0;
            int openQty = 0;
            int.TryParse(fields[4], out totalQty);
            int.TryParse(fields[5], out openQty);
            // Quantity is the absolute sum of the two counts; 2 and -5 give 3.
            inv.Quantity = Math.Abs((openQty + totalQty));
            this.OnQueryInventoryReply?.Invoke(new RpInventory[] { inv });
        }

        /// <summary>
        /// Same flow for oversea positions: exactly 13 fields, sub-account fields 11 and 12,
        /// account field 2.
        /// </summary>
        private void SKCom_OnOverseaFutureOpenInterest(string bstrData)
        {
            string[] fields = bstrData.Split(',');
            if (fields.Length != 13)
            {
                this.InfoLog("[外期庫存回報] bstrData=" + bstrData);
                return;
            }
            if (_isSUBAccount && fields[11] != this._capitalConnectID) // non sub
            {
                this.InfoLog("[外期庫存回報] 非此子帳資料-忽略");
                return;
            }
            this.InfoLog("[外期庫存回報] bstrData=" + bstrData);
            AccRec acc = _isSUBAccount ? this.GetAccRec(fields[12], fields[11]) : this.GetAccRec(fields[2]);
            if (acc == null)
            {
                return;
            }
            if (fields[0] == "##") // 無庫存
            {
                return;
            }
            this.InfoLog("[外期庫存回報] 建立庫存");
            RpInventory[] invs = new RpInventory[1];
            invs[0] = new RpInventory();
            invs[0].Account = acc;
            invs[0].Market = MarketType.FR_FUTURE;
            invs[0].Exchange = fields[0];
            invs[0].Cate = CommodityCategory.TW_FUTURE;
            // Field 3 holds seven characters and then the product; both parts are trimmed and
            // joined with the field 0 exchange as ym.p.exchange.
            string ym = fields[3].Substring(0, 7).Trim();
            string p = fields[3].Substring(7).Trim();
            invs[0].Symbol = new Symbol(ym + "." + p + "." + fields[0]);
            if (fields[5] == "B")
            {
                invs[0].BuySell = BuySell.BUY;
            }
            else if (fields[5] == "S")
            {
                invs[0].BuySell = BuySell.SELL;
            }
            // Five implied decimals: 12345000 becomes 123.45000.
            double.TryParse(fields[8].Insert(fields[8].Length - 5, "."), out invs[0].Price);

            int.TryParse(fields[6], out invs[0].Quantity);
            invs[0].Quantity = Math.Abs(invs[0].Quantity);
            this.OnQueryInventoryReply?.Invoke(invs);
        }

        private void SKCom_OnRealBalanceReport(string bstrData)
        {
            //SK API確認BalanceReport事件，未提供庫存訊息，另外群益使用已實現(0.3)/未實現(100.1)損益陣列，與其他券商(未實損益+已實損益)不同。
        }

        /// <summary>
        /// Each line replaces any entry with the same key, field 2 plus the last four characters of
        /// field 4; for a six-character field 4 this equals the key GetOverseaProductList builds.
        /// </summary>
        private void SKCom_OnOverseaFuture(string bstrData)
        {
            //外期商品代碼，一段時間連OnOverseaFuture若LoadOverseaCommodity有下載，會逐筆回傳一次。以List<Dictionary>形式記載海期商品規格檔資料
            //商交易所別?商品名稱(中)?商品名稱(英)?商品出版代碼?報價小數位數?交易價小數位數?保證金單位數量?反應名稱變更?行動標的標記?無漲跌幅標記?保證金類別?交材能否下新單(0.允許1.不允許)?
            //商品類型(0:FUTURE 1:OPTION 2:ETF 3:外匯保證金交易)?是否允許刪單(0.允許1.不允許)?最小跳動點數(以SKOverseaProductTypeE型態的定義)?最小跳動點數另一型態?
            //當日報價最高價?最低價?跳動點基準小數位數(0表示價格基準...3為報價基準01表示交易基準)?歷史報價單位點值(四捨五入,可能為整數或小數點)?
            //歷史交易單位點值(四捨五入,可能為整數或小數點)?沖銷年限(0-10年,0表示1年)?
            this.InfoLog("接收外期商品資料: bstrData=" + bstrData);
            string[] fields = bstrData.Split(';');
            string keyforhash = fields[2] + fields[4].Substring(fields[4].Length - 4);
            if (!_OVERSEA_PRODUCTS.ContainsKey(keyforhash))
            {
                _OVERSEA_PRODUCTS.Add(keyforhash, bstrData);
            }
            else
            {
                _OVERSEA_PRODUCTS.Remove(keyforhash);
                _OVERSEA_PRODUCTS.Add(keyforhash, bstrData);
            }
        }

        /// <summary>
        /// Parses exactly yyyyMMdd with the current culture and returns null when the text does not
        /// match.
        /// </summary>
        private DateTime? GetNullableDateTime(string time)
        {
            DateTime Finaltime;
            if (!DateTime.TryParseExact(time, "yyyyMMdd"
                , null, System.Globalization.DateTimeStyles.None, out Finaltime))
            {
                return null;
            }
            return Finaltime;
        }

        /// <summary>
        /// Concurrent constructors get distinct numbers; the first instance in the process gets 1.
        /// </summary>
        private static int GenerateBrokerSerialNumber()
        {
            lock (_REGISTER_LOCK)
            {
                _REGISTERED_NUMBER++;
                return _REGISTERED_NUMBER;
            }
        }

        /// <summary>
        /// Compares branch number plus account number with the key as one string, so branch 123 and
        /// account 456 match 123456; the first match wins.
        /// </summary>
        private AccRec GetAccRec(string key)
        {
            foreach (AccRec item in this._AccRecs)
            {
                if (item.BranchNo + item.AccNo == key)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares branch, account, a dash and sub number with trade account, a dash and sub
        /// account joined the same way.
        /// </summary>
        private AccRec GetAccRec(string tradeAccount, string subAccount)
        {
            foreach (AccRec item in this._AccRecs)
            {
                if (item.BranchNo + item.AccNo + "-" + item.SubNo == tradeAccount + "-" + subAccount)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Unbinds first so no handler is attached twice to the shared SKCom events. Library
        /// references come from the singleton, and the SK log path is set to CapitalLog under the
        /// startup folder.
        /// </summary>
        private void BindSKCom()
        {
            UnbindSKCom();
            lock (_BIND_LOCK)
            {
                this._centerLib = this._com.CenterLib;
                this._orderLib = this._com.OrderLib;
                this._replyLib = this._com.ReplyLib;

                this._centerLib.SKCenterLib_SetLogPath(Path.Combine(Application.StartupPath, "CapitalLog"));

                this._com.SKCom_OnAccount += SKCom_OnAccount;
                this._com.SKCom_OnAsyncOrder += SKCom_OnAsyncOrder;
                this._com.SKCom_OnOpenInterestWithDetails += SKCom_OnOpenInterestWithDetails;
                this._com.SKCom_OnOverseaFutureOpenInterest += SKCom_OnOverseaFutureOpenInterest;
                this._com.SKCom_OnRealBalanceReport += SKCom_OnRealBalanceReport;
                this._com.SKCom_OnOverseaFuture += SKCom_OnOverseaFuture;
                this._com.SKCom_OnNewData += SKCom_OnNewData;
                this._com.SKCom_OnComplete += SKCom_OnComplete;
                this._com.SKCom_OnReplyMessage += SKCom_OnReplyMessage;
                this._com.SKCom_OnSolaceReplyConnection += SKCom_OnSolaceReplyConnection;
                this._com.SKCom_OnSolaceReplyDisconnect += SKCom_OnSolaceReplyDisconnect;
                this._connectBinded = true;
            }
        }

        /// <summary>
        /// Detaches every handler BindSKCom attached and nulls the library references, which
        /// doDisconnect then reads as nothing left to close. An exception is logged and can leave
        /// the references set.
        /// </summary>
        private void UnbindSKCom()
        {
            lock (_BIND_LOCK)
            {
                if (this._com != null)
                {
                    try
                    {
                        this._com.SKCom_OnAccount -= SKCom_OnAccount;
                        this._com.SKCom_OnAsyncOrder -= SKCom_OnAsyncOrder;
                        this._com.SKCom_OnOpenInterestWithDetails -= SKCom_OnOpenInterestWithDetails;
                        this._com.SKCom_OnOverseaFutureOpenInterest -= SKCom_OnOverseaFutureOpenInterest;
                        this._com.SKCom_OnRealBalanceReport -= SKCom_OnRealBalanceReport;
                        this._com.SKCom_OnOverseaFuture -= SKCom_OnOverseaFuture;
                        this._com.SKCom_OnReplyMessage -= SKCom_OnReplyMessage;
                        this._com.SKCom_OnNewData -= SKCom_OnNewData;
                        this._com.SKCom_OnComplete -= SKCom_OnComplete;
                        this._com.SKCom_OnSolaceReplyConnection -= SKCom_OnSolaceReplyConnection;
                        this._com.SKCom_OnSolaceReplyDisconnect -= SKCom_OnSolaceReplyDisconnect;
                        this._centerLib = null;
                        this._orderLib = null;
                        this._replyLib = null;
                    }
                    catch (Exception e)
                    {
                        this.WarnLog("SKCom Dispose Exception: " + e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// SELF IDs pass without reading a certificate; results OK and 2005 pass; 1035 fails with a
        /// reinstall hint; any other result fails with the code message followed by a colon.
        /// </summary>
        private bool LoadCertById(string lpszUserID, out string message)
        {
            const string FAIL_CODE = ": ";
            if(this.GetAccountModeByID(lpszUserID) == ECapitalLoginAccountMode.SELF)
            {
                message = "SELF子帳無須進行憑證驗證";
                return true;
            }
            int iResult = this._orderLib.ReadCertByID(lpszUserID);
            if ((iResult == (int)ECapitalReturnCode.OK) || (iResult == 2005))
            {
                message = this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult) + ": 憑證驗證驗證成功";
                return true;
            }
            else if (iResult == 1035)
            {
                message = this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult) + ": 無法讀取憑證內容，請移除憑證後重新安裝";
                return false;
            }

            message = this._centerLib.SKCenterLib_GetReturnCodeMessage(iResult) + FAIL_CODE;
            return false;
            
        }
    }
}
