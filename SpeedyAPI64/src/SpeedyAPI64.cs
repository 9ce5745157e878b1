/*
 * Declares the managed view of an unmanaged COM order-connection component. It has four parts: a
 * dual interface the client calls, a dispatch-only interface through which the component calls
 * back with events, enums that carry numeric codes across that boundary, and delegates whose
 * signatures match the event methods. No member here has a managed body. Each IOrderConnection
 * call is marshaled by the runtime to the COM object, and each event arrives as an IDispatch call
 * matched on its DispId. Strings cross as BSTRs, message objects as COM interface pointers and
 * enums as 32-bit integers, so numeric values and DispIds must agree with the registered
 * component.
 */
namespace SpeedyAPI64
{

/// <summary>
/// The interface is dual, so it is reached both through IDispatch by DispId and through its
/// vtable. The order of members here sets the vtable slots, so
/// don't reorder, insert or remove members without matching the registered server.
/// </summary>
[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable | System.Runtime.InteropServices.TypeLibTypeFlags.FDual)]
[System.Runtime.InteropServices.GuidAttribute("19382553-D24D-420C-ADCF-8DE6261CF806")]
[System.Runtime.InteropServices.ComImport()]
public interface IOrderConnection
{
    /// <summary>
    /// InternalCall on a ComImport member means the runtime forwards the call to the COM object.
    /// Without PreserveSig, each native method returns an HRESULT, and a failing one is raised as a
    /// .NET exception rather than returned. The three IUnknown slots and four IDispatch slots come
    /// first, so Create sits at vtable slot 7 (counting from zero).
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(1)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Create([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string AppName);

    [System.Runtime.InteropServices.DispIdAttribute(2)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Destroy();

    /// <summary>
    /// RemotePort crosses as a plain 32-bit int with no range check on this side, so zero, a
    /// negative value or anything above 65535 reaches the component unchanged.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(3)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Connect([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RemoteIP, [System.Runtime.InteropServices.In()] int RemotePort);

    [System.Runtime.InteropServices.DispIdAttribute(4)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Disconnect();

    /// <summary>
    /// Each string is converted to a BSTR for the call, and a null string goes across as a null
    /// BSTR rather than an empty one. Type crosses as its underlying integer.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(5)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Logon([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ID, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string PASSWD, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Account, [System.Runtime.InteropServices.In()] ConnectionTypeEnum Type);

    /// <summary>
    /// UnmanagedType.Interface passes the message as a COM interface pointer. The same marshaling
    /// is used by ReplaceOrder, CancelOrder, the three quote methods, OrderStatusRequest and
    /// NewsRequest.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(6)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void NewOrder([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] NewOrderMessage Msg);

    [System.Runtime.InteropServices.DispIdAttribute(7)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void ReplaceOrder([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ReplaceOrderMessage Msg);

    [System.Runtime.InteropServices.DispIdAttribute(8)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void CancelOrder([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] CancelOrderMessage Msg);

    [System.Runtime.InteropServices.DispIdAttribute(9)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Quote([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] QuoteMessage Msg);

    [System.Runtime.InteropServices.DispIdAttribute(10)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void QuoteCancel([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] QuoteCancelMessage Msg);

    [System.Runtime.InteropServices.DispIdAttribute(11)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void QuoteRequest([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] QuoteRequestMessage Msg);

    /// <summary>
    /// BeginTime travels as text and nothing here checks its format. Type and Market cross as
    /// integers, so only their numeric values matter to the component.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(12)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Recover([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string BeginTime, [System.Runtime.InteropServices.In()] RecoverTypeEnum Type, [System.Runtime.InteropServices.In()] RecoverMarketEnum Market);

    /// <summary>
    /// DispIds jump from 12 to 16 here, but vtable slots follow declaration order and ignore that
    /// gap. SetLanguage is the 13th member, so it occupies slot 7 + 12 = 19.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(16)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void SetLanguage([System.Runtime.InteropServices.In()] MessageLanguageEnum Lang);

    /// <summary>
    /// C# long is 64 bits on every platform. Because PreserveSig is absent, the native method
    /// writes this value through a trailing out parameter while its HRESULT reports success or
    /// failure.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(201)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    long GenerateUniqueID([System.Runtime.InteropServices.In()] MarketEnum Market, [System.Runtime.InteropServices.In()] MessageTypeEnum Type);

    /// <summary>
    /// The return attribute makes the marshaler turn the BSTR the component allocates into a
    /// managed string and then free the native copy. A null BSTR comes back as null.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(202)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
    string GetBrokerID([System.Runtime.InteropServices.In()] MarketEnum Market);

    /// <summary>
    /// Market is sent as its integer code, for example 3 for mOTC. Value follows the same BSTR
    /// rules as the other string inputs.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(203)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void SetBrokerID([System.Runtime.InteropServices.In()] MarketEnum Market, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Value);

    /// <summary>
    /// Create2 has the same parameter list as Create but its own DispId (204) and slot (7 + 16 =
    /// 23). Late-bound and early-bound callers therefore reach different native entries for the two
    /// methods.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(204)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Create2([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string AppName);

    [System.Runtime.InteropServices.DispIdAttribute(207)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void SetDebugLog([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string FileName);

    [System.Runtime.InteropServices.DispIdAttribute(208)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OrderStatusRequest([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] OrderStatusRequestMessage Msg);

    /// <summary>
    /// Recover2 has the same arguments as Recover plus an EndTime string inserted second. Swapping
    /// argument positions here would silently pass the end text as the begin text, since both are
    /// BSTRs.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(209)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Recover2([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string BeginTime, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string EndTime, [System.Runtime.InteropServices.In()] RecoverTypeEnum Type, [System.Runtime.InteropServices.In()] RecoverMarketEnum Market);

    [System.Runtime.InteropServices.DispIdAttribute(211)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void NewsRequest([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] NewsMessage NewsReq);

    /// <summary>
    /// Without MarshalAs, a bool on a COM interface method marshals as VARIANT_BOOL, so true
    /// arrives as -1 and false as 0.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(212)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void LockThisAE([System.Runtime.InteropServices.In()] bool Locked);

    [System.Runtime.InteropServices.DispIdAttribute(215)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void AddSellSide([System.Runtime.InteropServices.In()] SellSideTypeEnum SellSide);

    [System.Runtime.InteropServices.DispIdAttribute(216)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void RemoveSellSide([System.Runtime.InteropServices.In()] SellSideTypeEnum SellSide);

    /// <summary>
    /// All five strings are independent BSTR inputs. An unset token can be passed as null, which
    /// goes across as a null BSTR.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(219)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void LogonProxy([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ID, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Password, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Account, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Token1, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Token2);

    [System.Runtime.InteropServices.DispIdAttribute(220)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void LockAE([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string AE, [System.Runtime.InteropServices.In()] bool IsLock);

    /// <summary>
    /// Connect2 is a separate entry from Connect rather than an overload: COM has no overloading,
    /// so each form needs its own name, DispId and slot.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(221)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void Connect2([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string RemoteIP, [System.Runtime.InteropServices.In()] int RemotePort, [System.Runtime.InteropServices.In()] int TimeoutSec);

    /// <summary>
    /// Both the argument and the result are BSTRs. The returned one is converted to a managed
    /// string and freed by the marshaler.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(222)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
    string URLEncode([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string URL);

    /// <summary>
    /// Create3 is declared before SupportAPI even though its DispId (226) is higher than
    /// SupportAPI's (224). Late-bound callers go by number and early-bound ones by slot: 35 here,
    /// 36 for SupportAPI. Swapping the two declarations would make early-bound calls hit the wrong
    /// native method. Message is output only: nothing is sent in, and the component allocates the
    /// BSTR that comes back.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(226)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    bool Create3([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string AppName, [System.Runtime.InteropServices.In()] APIEnum UseAPI, [System.Runtime.InteropServices.Out()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] out string Message);

    /// <summary>
    /// The bool result is the native [out, retval] value, marshaled from VARIANT_BOOL. The HRESULT
    /// is consumed separately and turned into an exception on failure.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(224)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    bool SupportAPI([System.Runtime.InteropServices.In()] APIEnum Value);

    /// <summary>
    /// Only the symbol text crosses. Whether it qualifies is decided entirely by the component, and
    /// the answer returns as a VARIANT_BOOL.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(229)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    bool IsTAIFEXFutures([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Symbol);

    [System.Runtime.InteropServices.DispIdAttribute(230)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    bool IsTAIFEXOptions([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Symbol);

    /// <summary>
    /// Market crosses as an integer and the other four arguments as BSTRs. This is the 33rd and
    /// last member, at slot 39, so any new member belongs after it to keep earlier slots stable.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(231)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void CancelWorking([System.Runtime.InteropServices.In()] CancelMarketEnum Market, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string AE, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Account, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string UserData, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string ProdID);
}

/// <summary>
/// The interface is IDispatch-only. The server raises
/// these events purely by DispId, so the numbers below matter and the member order does not.
/// </summary>
[System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
[System.Runtime.InteropServices.GuidAttribute("1AE89F65-E901-4703-81E5-87A562181F4C")]
[System.Runtime.InteropServices.InterfaceTypeAttribute(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIDispatch)]
[System.Reflection.DefaultMemberAttribute("OnConnected")]
[System.Runtime.InteropServices.ComImport()]
public interface IOrderConnectionEvents
{
    /// <summary>
    /// DispId 0 is DISPID_VALUE, the dispatch default member, which is why DefaultMember on the
    /// interface names OnConnected.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(0)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnConnected();

    [System.Runtime.InteropServices.DispIdAttribute(1)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnDisconnected();

    /// <summary>
    /// A sink receives the message as an interface pointer and ExecPossDup as its integer code. The
    /// parameter order must match what the component packs into the dispatch arguments.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(3)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnExecutionReport([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ExecutionReportMessage Msg, [System.Runtime.InteropServices.In()] ExecDupEnum ExecPossDup);

    /// <summary>
    /// Count arrives as a 32-bit signed int, and nothing here constrains its range.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(4)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnRecoverFinished([System.Runtime.InteropServices.In()] int Count);

    [System.Runtime.InteropServices.DispIdAttribute(5)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnNews([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] NewsMessage News);

    /// <summary>
    /// Numbering jumps from 5 to 201. Dispatch matches the exact DispId, so a sink method tagged
    /// with any other number is never invoked for this event. Result arrives as the raw
    /// LogonResultEnum integer.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(201)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnLogonReply([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Message, [System.Runtime.InteropServices.In()] LogonResultEnum Result, [System.Runtime.InteropServices.In()] int ConnectionID);

    /// <summary>
    /// Both arguments are passed by value as integers; Result is a CancelWorkingResultEnum code.
    /// </summary>
    [System.Runtime.InteropServices.DispIdAttribute(202)]
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
    void OnCancelWorking([System.Runtime.InteropServices.In()] CancelWorkingResultEnum Result, [System.Runtime.InteropServices.In()] int Count);
}

/// <summary>
/// The GUID gives the enum its type-library identity. The values themselves are what cross the
/// interface, as 32-bit integers.
/// </summary>
[System.Runtime.InteropServices.GuidAttribute("EBD97219-9C36-4268-B2D7-BC3281BF1E73")]
public enum LogonResultEnum
{
    /// <summary>
    /// Values are out of numeric order: 1 is success, 0 failure and -1 a third state. Testing
    /// Result &gt; 0 therefore isolates lrOK, while testing Result != 0 would also accept
    /// ltAlreadyLogon.
    /// </summary>
    lrOK = 1,
    /// <summary>
    /// Zero is also default(LogonResultEnum), so an uninitialized field of this type reads as
    /// lrFailed.
    /// </summary>
    lrFailed = 0,
    ltAlreadyLogon = -1,
}

/// <summary>
/// Codes 0 to 7 are contiguous. The default value, 0, is mFutures, so an unset MarketEnum field
/// sends futures to GenerateUniqueID, GetBrokerID or SetBrokerID.
/// </summary>
[System.Runtime.InteropServices.GuidAttribute("118031D4-0F11-44A7-B0A8-90158332ED69")]
public enum MarketEnum
{
    mFutures = 0,
    mOptions = 1,
    mTSE = 2,
    mOTC = 3,
    mPATSFutures = 4,
    mPATSOptions = 5,
    mCNFutures = 6,
    mCNOptions = 7,
}

/// <summary>
/// Only 0 and 1 are named. Casting any other int still compiles and is passed to SetLanguage
/// unchanged.
/// </summary>
[System.Runtime.InteropServices.GuidAttribute("456C96BD-F7BC-4D5E-8A88-5F6748C5596D")]
public enum MessageLanguageEnum
{
    mlEnglish = 0,
    mlChinese = 1,
}

/// <summary>
/// mtNone is 0 and is therefore the default value. Codes 1 to 9 run contiguously, with no gaps
/// between mtNew and mtNews.
/// </summary>
[System.Runtime.InteropServices.GuidAttribute("3097E59C-2BF9-48A1-968B-36D821DAE219")]
public enum MessageTypeEnum
{
    mtNone = 0,
    mtNew = 1,
    mtCancel = 2,
    mtReplace = 3,
    mtQuote = 4,
    mtQuoteCancel = 5,
    mtQuoteRequest = 6,
    mtOrderStatusRequest = 7,
    mtExecutionReport = 8,
    mtNews = 9,
}

/// <summary>
/// Codes run contiguously from 0 to 17, with orrNone as the default. An int outside that range
/// still casts to this type without error, so a switch over it needs a default branch.
/// </summary>
[System.Runtime.InteropServices.GuidAttribute("ADCB581F-3F2C-4FC2-9CBD-82D47E89F472")]
public enum OrdRejReasonEnum
{
    orrNone = 0,
    orrBrokerExchangeOption = 1,
    orrUnknownSymbol = 2,
    orrExchangeClosed = 3,
    orrOrderExceedsLimit = 4,
    orrTooLateToEnter = 5,
    orrUnknownOrder = 6,
    orrDuplicateOrder = 7,
    orrDuplicateVerballyCommunicatedOrder = 8,
    orrStaleOrder = 9,
    orrTradeAlongRequired = 10,
    orrInvalidInvestorID = 11,
    orrUnsupportedOrderCharacteristic = 12,
    orrSurveillenceOption = 13,
    orrIncorrectQuantity = 14,
    orrIncorrectAllocatedQuantity = 15,
    orrUnknownAccount = 16,
    orrOther = 17,
}

/// <summary>
/// Each delegate repeats the parameter list and marshaling attributes of the matching
/// IOrderConnectionEvents method. ComVisible(false) keeps these delegate types out of what COM
/// sees.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnConnectedEventHandler();

[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnDisconnectedEventHandler();

/// <summary>
/// The marshaling on Msg and ExecPossDup mirrors OnExecutionReport exactly. If either signature
/// changes, the other must change with it.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnExecutionReportEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] ExecutionReportMessage Msg, [System.Runtime.InteropServices.In()] ExecDupEnum ExecPossDup);

[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnRecoverFinishedEventHandler([System.Runtime.InteropServices.In()] int Count);

[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnNewsEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] NewsMessage News);

/// <summary>
/// Parameter order here must stay Message, Result, ConnectionID, matching OnLogonReply under DispId
/// 201.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnLogonReplyEventHandler([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string Message, [System.Runtime.InteropServices.In()] LogonResultEnum Result, [System.Runtime.InteropServices.In()] int ConnectionID);

/// <summary>
/// This matches OnCancelWorking: a CancelWorkingResultEnum followed by a 32-bit Count.
/// </summary>
[System.Runtime.InteropServices.ComVisible(false)]
public delegate void IOrderConnectionEvents_OnCancelWorkingEventHandler([System.Runtime.InteropServices.In()] CancelWorkingResultEnum Result, [System.Runtime.InteropServices.In()] int Count);
}
