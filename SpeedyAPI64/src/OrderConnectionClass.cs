/*
 * Declares the managed view of a COM order-connection object and the enumerations its members
 * exchange. OrderConnectionClass has no bodies of its own. Every method and event is extern, so
 * the runtime creates the COM class by its GUID and forwards each call to it. Strings are
 * marshalled as BSTRs and message objects as COM interface pointers. Requests go out through
 * methods such as Connect, Logon, NewOrder and Recover, and seven events are declared on the
 * IOrderConnectionEvents source interface for traffic coming back. The enums give every member an
 * explicit value, so the integers passed across the COM boundary stay fixed.
 */
namespace SpeedyAPI64
{
    /// <summary>
    /// ComImport with FCanCreate makes `new OrderConnectionClass()` create the COM object
    /// registered under this GUID rather than a managed instance. The ComSourceInterfaces string
    /// lists source interface names separated by null characters and must end with a double null,
    /// which is why it ends in \0\0. The class declares no fields, so all connection state lives
    /// inside the COM object and lasts only as long as that object does.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.TypeLibType(
        System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
    [System.Runtime.InteropServices.Guid("5B1F18E2-274D-44B5-8F74-C365CEC81E14")]
    [System.Runtime.InteropServices.ClassInterface(
        System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.ComSourceInterfaces(
        "SpeedyAPI64.IOrderConnectionEvents\0\0")]
    public class OrderConnectionClass : IOrderConnection, OrderConnection, 
        IOrderConnectionEvents_Event
    {
        /// <summary>
        /// AppName is marshalled as a BSTR, and a null string reaches the COM side as a null BSTR
        /// rather than an empty one. Create, Create2 and Create3 all take an AppName, but only
        /// Create3 reports its outcome through a return value and an out message.
        /// </summary>
        [System.Runtime.InteropServices.DispId(1)]
        public virtual extern void Create([System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string AppName);

        /// <summary>
        /// Destroy takes no arguments and returns nothing. Any failure can only surface as a COM
        /// exception, which the runtime raises from a failing HRESULT.
        /// </summary>
        [System.Runtime.InteropServices.DispId(2)]
        public virtual extern void Destroy();

        /// <summary>
        /// RemotePort is a plain 32-bit int with no range check on this side, so a value outside
        /// the TCP port range is passed through unchanged. Connect2 takes the same two arguments
        /// plus TimeoutSec.
        /// </summary>
        [System.Runtime.InteropServices.DispId(3)]
        public virtual extern void Connect(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string RemoteIP, 
            [System.Runtime.InteropServices.In()] int RemotePort);

        [System.Runtime.InteropServices.DispId(4)]
        public virtual extern void Disconnect();

        /// <summary>
        /// Logon sends ID, PASSWD and Account as BSTRs and Type as the integer value of a
        /// ConnectionTypeEnum. It returns void, so no logon result comes back from the call itself;
        /// the class declares an OnLogonReply event instead.
        /// </summary>
        [System.Runtime.InteropServices.DispId(5)]
        public virtual extern void Logon(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string ID, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string PASSWD, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Account, 
            [System.Runtime.InteropServices.In()] ConnectionTypeEnum Type);

        /// <summary>
        /// NewOrder, ReplaceOrder, CancelOrder, Quote, QuoteCancel, QuoteRequest,
        /// OrderStatusRequest and NewsRequest each pass their message as a COM interface pointer
        /// (UnmanagedType.Interface), so the server receives a reference to the object rather than
        /// a serialized copy. None of them returns a value, so any reply can only arrive through
        /// the declared events, such as OnExecutionReport.
        /// </summary>
        [System.Runtime.InteropServices.DispId(6)]
        public virtual extern void NewOrder(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            NewOrderMessage Msg);

        [System.Runtime.InteropServices.DispId(7)]
        public virtual extern void ReplaceOrder(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            ReplaceOrderMessage Msg);

        [System.Runtime.InteropServices.DispId(8)]
        public virtual extern void CancelOrder(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            CancelOrderMessage Msg);

        [System.Runtime.InteropServices.DispId(9)]
        public virtual extern void Quote(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuoteMessage Msg);

        [System.Runtime.InteropServices.DispId(10)]
        public virtual extern void QuoteCancel(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuoteCancelMessage Msg);

        [System.Runtime.InteropServices.DispId(11)]
        public virtual extern void QuoteRequest(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            QuoteRequestMessage Msg);

        /// <summary>
        /// BeginTime is passed as a raw string, so its format is whatever the COM object parses; no
        /// DateTime conversion happens here. The class declares an OnRecoverFinished event
        /// alongside this call.
        /// </summary>
        [System.Runtime.InteropServices.DispId(12)]
        public virtual extern void Recover(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] 
            string BeginTime, 
            [System.Runtime.InteropServices.In()] RecoverTypeEnum Type, 
            [System.Runtime.InteropServices.In()] RecoverMarketEnum Market);

        [System.Runtime.InteropServices.DispId(16)]
        public virtual extern void SetLanguage(
            [System.Runtime.InteropServices.In()] MessageLanguageEnum Lang);

        /// <summary>
        /// Returns a C# long, a 64-bit value produced entirely by the COM object from the market
        /// and message type; this wrapper neither caches nor checks it.
        /// </summary>
        [System.Runtime.InteropServices.DispId(201)]
        public virtual extern long GenerateUniqueID(
            [System.Runtime.InteropServices.In()] MarketEnum Market, 
            [System.Runtime.InteropServices.In()] MessageTypeEnum Type);

        /// <summary>
        /// GetBrokerID and SetBrokerID both take a MarketEnum. The runtime converts the returned
        /// BSTR to a managed string and frees the native copy.
        /// </summary>
        [System.Runtime.InteropServices.DispId(202)]
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string GetBrokerID(
            [System.Runtime.InteropServices.In()] MarketEnum Market);

        [System.Runtime.InteropServices.DispId(203)]
        public virtual extern void SetBrokerID(
            [System.Runtime.InteropServices.In()] MarketEnum Market, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Value);

        [System.Runtime.InteropServices.DispId(204)]
        public virtual extern void Create2(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string AppName);

        /// <summary>
        /// FileName is passed unchanged as a BSTR; no path checks happen in managed code.
        /// </summary>
        [System.Runtime.InteropServices.DispId(207)]
        public virtual extern void SetDebugLog(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);

        [System.Runtime.InteropServices.DispId(208)]
        public virtual extern void OrderStatusRequest(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            OrderStatusRequestMessage Msg);

        /// <summary>
        /// Recover2 places EndTime right after BeginTime. Both are strings, so swapping them
        /// compiles without error and reverses the range the COM object receives.
        /// </summary>
        [System.Runtime.InteropServices.DispId(209)]
        public virtual extern void Recover2(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] 
            string BeginTime, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] 
            string EndTime, 
            [System.Runtime.InteropServices.In()] RecoverTypeEnum Type, 
            [System.Runtime.InteropServices.In()] RecoverMarketEnum Market);

        [System.Runtime.InteropServices.DispId(211)]
        public virtual extern void NewsRequest(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.Interface)] 
            NewsMessage NewsReq);

        /// <summary>
        /// LockThisAE takes only a bool, while LockAE names its target with an AE string. Both
        /// bools use the default COM interop marshalling, which is VARIANT_BOOL.
        /// </summary>
        [System.Runtime.InteropServices.DispId(212)]
        public virtual extern void LockThisAE(
            [System.Runtime.InteropServices.In()] bool Locked);

        /// <summary>
        /// AddSellSide and RemoveSellSide each take a single SellSideTypeEnum, so several sell
        /// sides need several calls.
        /// </summary>
        [System.Runtime.InteropServices.DispId(215)]
        public virtual extern void AddSellSide(
            [System.Runtime.InteropServices.In()] SellSideTypeEnum SellSide);

        [System.Runtime.InteropServices.DispId(216)]
        public virtual extern void RemoveSellSide(
            [System.Runtime.InteropServices.In()] SellSideTypeEnum SellSide);

        /// <summary>
        /// Unlike Logon, LogonProxy takes five BSTR strings and no ConnectionTypeEnum. Token1 and
        /// Token2 follow Account, and because all five are strings, a misordered call still
        /// compiles.
        /// </summary>
        [System.Runtime.InteropServices.DispId(219)]
        public virtual extern void LogonProxy(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string ID, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] 
            string Password, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Account, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Token1, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Token2);

        [System.Runtime.InteropServices.DispId(220)]
        public virtual extern void LockAE(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string AE, 
            [System.Runtime.InteropServices.In()] bool IsLock);

        [System.Runtime.InteropServices.DispId(221)]
        public virtual extern void Connect2(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string RemoteIP, 
            [System.Runtime.InteropServices.In()] int RemotePort, 
            [System.Runtime.InteropServices.In()] int TimeoutSec);

        /// <summary>
        /// URLEncode is an instance member, so even this string-in, string-out call needs a created
        /// COM object to run.
        /// </summary>
        [System.Runtime.InteropServices.DispId(222)]
        [return: System.Runtime.InteropServices.MarshalAs(
            System.Runtime.InteropServices.UnmanagedType.BStr)]
        public virtual extern string URLEncode(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string URL);

        /// <summary>
        /// Create3 returns a bool and fills Message through an out BSTR, which the runtime converts
        /// to a managed string after the call. UseAPI is an APIEnum, the same type SupportAPI
        /// takes.
        /// </summary>
        [System.Runtime.InteropServices.DispId(226)]
        public virtual extern bool Create3(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string AppName, 
            [System.Runtime.InteropServices.In()] APIEnum UseAPI, 
            [System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr), 
            System.Runtime.InteropServices.Out()] out string Message);

        [System.Runtime.InteropServices.DispId(224)]
        public virtual extern bool SupportAPI(
            [System.Runtime.InteropServices.In()] APIEnum Value);

        /// <summary>
        /// IsTAIFEXFutures and IsTAIFEXOptions each take a symbol string and return a bool decided
        /// wholly by the COM object; no managed check runs first.
        /// </summary>
        [System.Runtime.InteropServices.DispId(229)]
        public virtual extern bool IsTAIFEXFutures(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Symbol);

        [System.Runtime.InteropServices.DispId(230)]
        public virtual extern bool IsTAIFEXOptions(
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Symbol);

        /// <summary>
        /// After the CancelMarketEnum come four strings in the order AE, Account, UserData, ProdID.
        /// Swapping any two compiles silently. The class also declares an OnCancelWorking event.
        /// </summary>
        [System.Runtime.InteropServices.DispId(231)]
        public virtual extern void CancelWorking(
            [System.Runtime.InteropServices.In()] CancelMarketEnum Market, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string AE, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string Account, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string UserData, 
            [System.Runtime.InteropServices.In(), 
            System.Runtime.InteropServices.MarshalAs(
                System.Runtime.InteropServices.UnmanagedType.BStr)] string ProdID);

        /// <summary>
        /// The events are extern as well. Adding a handler makes the runtime subscribe to the COM
        /// connection point for IOrderConnectionEvents, and removing it unsubscribes.
        /// </summary>
        public virtual extern event IOrderConnectionEvents_OnConnectedEventHandler OnConnected;
        public virtual extern event IOrderConnectionEvents_OnDisconnectedEventHandler OnDisconnected;
        public virtual extern event IOrderConnectionEvents_OnExecutionReportEventHandler OnExecutionReport;
        public virtual extern event IOrderConnectionEvents_OnRecoverFinishedEventHandler OnRecoverFinished;
        public virtual extern event IOrderConnectionEvents_OnNewsEventHandler OnNews;
        public virtual extern event IOrderConnectionEvents_OnLogonReplyEventHandler OnLogonReply;
        public virtual extern event IOrderConnectionEvents_OnCancelWorkingEventHandler OnCancelWorking;
    }
    
    /// <summary>
    /// Values run from 0 to 6 without gaps. Enums cross the COM boundary as their integer values,
    /// so renumbering any member changes what the COM object receives.
    /// </summary>
    [System.Runtime.InteropServices.Guid("42F5A218-2911-4D6B-9ACF-B4029D7144BD")]
    public enum OrderSourceEnum
    {
        osDedicatedLine = 0, 
        osAPI = 1, 
        osMobile = 2, 
        osWeb = 3, 
        osPCApplication = 4, 
        osVoice = 5, 
        osGeneral = 6,
    }
    
    /// <summary>
    /// osNone is 0, so a default-initialized OrderStatusEnum reads as osNone. Values 1 to 12 are
    /// contiguous, and each pending state sits just before the state it leads to, for example
    /// osPendingNew 1 and osNew 2.
    /// </summary>
    [System.Runtime.InteropServices.Guid("D48C711D-41BC-4008-8F59-B2BA9C266124")]
    public enum OrderStatusEnum
    {
        osNone = 0, 
        osPendingNew = 1, 
        osNew = 2, 
        osPendingReplace = 3, 
        osReplaced = 4, 
        osPendingCancel = 5, 
        osCanceled = 6, 
        osPartiallyFilled = 7, 
        osFilled = 8, 
        osQuoteAccept = 9, 
        osExpired = 10, 
        osRejected = 11, 
        osQuoteRequestAccept = 12,
    }
    
    /// <summary>
    /// Declaration order differs from numeric order: otMarketWithProtection is listed last but has
    /// value 3, between otLimit (2) and otStop (4). Code that sorts or compares by value must use
    /// the numbers, not the listing order.
    /// </summary>
    [System.Runtime.InteropServices.Guid("E56FDD04-7CB6-44CB-940A-FFEC1A619382")]
    public enum OrderTypeEnum
    {
        otNone = 0, 
        otMarket = 1, 
        otLimit = 2, 
        otStop = 4, 
        otStopLimit = 5, 
        otMarketWithProtection = 3,
    }
    
    /// <summary>
    /// peMarketMaker is 9, leaving 6 to 8 unused. Casting an int such as 7 to this type gives a
    /// value that matches no named member, and Enum.IsDefined returns false for it.
    /// </summary>
    [System.Runtime.InteropServices.Guid("66D645AF-823A-4A88-9D46-A410F7DAFC6C")]
    public enum PositionEffectEnum
    {
        peOpen = 0, 
        peClose = 1, 
        peRolled = 2, 
        peDayTradeOpen = 3, 
        peAuto = 4, 
        peAutoToday = 5, 
        peMarketMaker = 9,
    }
    
    /// <summary>
    /// The enum value is not the base itself: pbBase32 is 2, not 32, and pbNone is the zero
    /// default.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C1A9EF08-6511-439F-A199-52DD19998C40")]
    public enum PriceBaseEnum
    {
        pbNone = 0, 
        pbBase4 = 1, 
        pbBase32 = 2, 
        pbBase64 = 3, 
        pbBase128 = 4,
    }
    
    /// <summary>
    /// rmAll is 4, in the middle of the list. Code that treats the highest value as covering every
    /// market would pick rmCNFutures (6) instead.
    /// </summary>
    [System.Runtime.InteropServices.Guid("8543AA2E-78E1-46C9-8F82-FCFA0D983431")]
    public enum RecoverMarketEnum
    {
        rmFutures = 0, 
        rmOption = 1, 
        rmTSE = 2, 
        rmOTC = 3, 
        rmAll = 4, 
        rmPATSFutures = 5, 
        rmCNFutures = 6,
    }
    
    /// <summary>
    /// rtAll is 2, a separate value rather than a combination: rtConfirm (0) combined with rtFilled
    /// (1) by OR gives 1, not 2.
    /// </summary>
    [System.Runtime.InteropServices.Guid("C99EA598-BADF-46E5-BA9C-988AC5D959CD")]
    public enum RecoverTypeEnum
    {
        rtConfirm = 0, 
        rtFilled = 1, 
        rtAll = 2,
    }
    
    /// <summary>
    /// There is no None member, so a default-initialized SellSideTypeEnum is ssTAIFEX (0).
    /// </summary>
    [System.Runtime.InteropServices.Guid("A4E7C9AD-A048-4584-B501-6611DE625FED")]
    public enum SellSideTypeEnum
    {
        ssTAIFEX = 0, 
        ssTSEOTC = 1, 
        ssPATS = 2, 
        ssSGCN = 3,
    }
    
    /// <summary>
    /// sNone is 0, so a default-initialized side is neither buy nor sell.
    /// </summary>
    [System.Runtime.InteropServices.Guid("B66CD9F6-D845-40C7-93A6-B629E85493B7")]
    public enum SideEnum
    {
        sNone = 0, 
        sBuy = 1, 
        sSell = 2,
    }
    
    /// <summary>
    /// tetNewAndFilled (6) is its own value, not a combination of tetNew (0) and tetFilled (3). The
    /// enum has no Flags attribute, and 0 | 3 is just 3, which is tetFilled.
    /// </summary>
    [System.Runtime.InteropServices.Guid("6938D6C5-42CC-4CA3-AADA-9D8E484DA927")]
    public enum TMPExecTypeEnum
    {
        tetNew = 0, 
        tetCanceled = 1, 
        tetReplaced = 2, 
        tetFilled = 3, 
        tetPxReplaced = 4, 
        tetOrderStatus = 5, 
        tetNewAndFilled = 6,
    }
    
    /// <summary>
    /// tifTFXQ is 8, leaving 4 to 7 unused, and tifNone is the zero default.
    /// </summary>
    [System.Runtime.InteropServices.Guid("5837EC46-8580-4FD0-A64F-2A108C19CBF2")]
    public enum TimeInForceEnum
    {
        tifNone = 0, 
        tifROD = 1, 
        tifIOC = 2, 
        tifFOK = 3, 
        tifTFXQ = 8,
    }
    
    /// <summary>
    /// tsNormal is 0, so a default-initialized session ID reads as tsNormal. Values 0 to 6 are
    /// contiguous.
    /// </summary>
    [System.Runtime.InteropServices.Guid("FEA4082A-D956-4CA6-A935-3C7808C0E387")]
    public enum TradingSessionIDEnum
    {
        tsNormal = 0, 
        tsOddLot = 1, 
        tsOffHour = 2, 
        tsAuction = 3, 
        tsLend = 4, 
        tsTender = 5, 
        tsTenderEx = 6,
    }
}
