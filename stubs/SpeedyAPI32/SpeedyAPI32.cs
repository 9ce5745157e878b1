// Stand-in for the Speedy order server's 32-bit interop (SpeedyAPI32): the connection, the
// messages and the enums, with the members that the CapitalSpeedyBroker plug-in uses. A
// connection hands every call to SpeedyServer, the in-process server behind it.
using System;

namespace SpeedyAPI32
{
    public enum MarketEnum { TAIE, TAIW }
    public enum MessageTypeEnum { NewOrderMessage }
    public enum OrderTypeEnum { Null, Limit, Market, RangeMarket, Stop }
    public enum TimeInForceEnum { ROD, IOC, FOK }
    public enum PositionEffectEnum { Open, Close }
    public enum SideEnum { Buy, Sell }
    public enum TradingSessionIDEnum { RegularDay }
    public enum RecoverTypeEnum { Order }
    public enum RecoverMarketEnum { TelSpeedy }
    public enum ConnectionTypeEnum { DMA }
    public enum LogonResultEnum { Success, InvalidLoginInformation, AlreadyLoggedOn }
    public enum OrderStatusEnum { New, PartiallyFilled, Filled, Cancelled, Rejected }
    public enum ExecDupEnum { NewExecution, PossibleDuplicate }

    /// <summary>The messages are plain classes here; the "…Class" names are the ones that callers create.</summary>
    public class NewOrderMessage
    {
        public long NID { get; set; }
        public string AE { get; set; }
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public string Symbol { get; set; }
        public MarketEnum Market { get; set; }
        public SideEnum Side { get; set; }
        public int OrderQty { get; set; }
        public double Price { get; set; }
        public OrderTypeEnum OrderType { get; set; }
        public TimeInForceEnum TimeInForce { get; set; }
        public PositionEffectEnum PositionEffect { get; set; }
        public TradingSessionIDEnum TradingSessionID { get; set; }
        public string Data { get; set; }
    }

    public class NewOrderMessageClass : NewOrderMessage { }

    public class CancelOrderMessage
    {
        public long NID { get; set; }
        public string AE { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public MarketEnum Market { get; set; }
        public string OrderID { get; set; }
        public SideEnum Side { get; set; }
    }

    public class CancelOrderMessageClass : CancelOrderMessage { }

    /// <summary>The server's report of an order's state; Src is the report as text.</summary>
    public class ExecutionReportMessage
    {
        public long NID { get; internal set; }
        public string OrderID { get; internal set; }
        public string Symbol { get; internal set; }
        public string BrokerID { get; internal set; }
        public SideEnum Side { get; internal set; }
        public OrderStatusEnum OrderStatus { get; internal set; }
        public int OrderQty { get; internal set; }
        public int CumQty { get; internal set; }
        public int LastQty { get; internal set; }
        public int LeavesQty { get; internal set; }
        public double Price { get; internal set; }
        public string Text { get; internal set; }
        public string Src { get { return $"NID={NID}|OrderID={OrderID}|Status={OrderStatus}|Qty={OrderQty}|CumQty={CumQty}|LastQty={LastQty}|LeavesQty={LeavesQty}|Price={Price}|Text={Text}"; } }

        /// <summary>A copy with the new status and no last fill.</summary>
        internal ExecutionReportMessage Next(OrderStatusEnum status)
        {
            var next = (ExecutionReportMessage)MemberwiseClone();
            next.OrderStatus = status;
            next.LastQty = 0;
            return next;
        }
    }

    public interface OrderConnection
    {
        event Action OnConnected;
        event Action OnDisconnected;
        event Action<string, LogonResultEnum, int> OnLogonReply;
        event Action<ExecutionReportMessage, ExecDupEnum> OnExecutionReport;
        event Action<int> OnRecoverFinished;

        void Connect(string RemoteIP, int RemotePort);
        void Disconnect();
        void Logon(string ID, string PASSWD, string Account, ConnectionTypeEnum Type);
        void LogonProxy(string ID, string Password, string Account, string Token1, string Token2);
        long GenerateUniqueID(MarketEnum Market, MessageTypeEnum Type);
        void NewOrder(NewOrderMessage Msg);
        void CancelOrder(CancelOrderMessage Msg);
        void Recover(string BeginTime, RecoverTypeEnum Type, RecoverMarketEnum Market);
    }

    /// <summary>One connection to the Speedy server; its events come on the server's event thread.</summary>
    public class OrderConnectionClass : OrderConnection
    {
        public event Action OnConnected;
        public event Action OnDisconnected;
        public event Action<string, LogonResultEnum, int> OnLogonReply;
        public event Action<ExecutionReportMessage, ExecDupEnum> OnExecutionReport;
        public event Action<int> OnRecoverFinished;

        private SpeedyServer Server { get { return SpeedyServer.Instance; } }

        public void Connect(string RemoteIP, int RemotePort) { Server.Connect(this, RemoteIP + ":" + RemotePort); }
        public void Disconnect() { Server.Disconnect(this); }
        public void Logon(string ID, string PASSWD, string Account, ConnectionTypeEnum Type) { Server.Logon(this, ID, PASSWD, Account); }
        public void LogonProxy(string ID, string Password, string Account, string Token1, string Token2) { Server.Logon(this, ID, Password, Account); }
        public long GenerateUniqueID(MarketEnum Market, MessageTypeEnum Type) { return Server.GenerateUniqueID(); }
        public void NewOrder(NewOrderMessage Msg) { Server.NewOrder(this, Msg); }
        public void CancelOrder(CancelOrderMessage Msg) { Server.CancelOrder(this, Msg); }
        public void Recover(string BeginTime, RecoverTypeEnum Type, RecoverMarketEnum Market) { Server.Recover(this); }

        internal void RaiseConnected() { OnConnected?.Invoke(); }
        internal void RaiseDisconnected() { OnDisconnected?.Invoke(); }
        internal void RaiseLogonReply(string message, LogonResultEnum result, int connectionID) { OnLogonReply?.Invoke(message, result, connectionID); }
        internal void RaiseExecutionReport(ExecutionReportMessage report, ExecDupEnum dup) { OnExecutionReport?.Invoke(report, dup); }
        internal void RaiseRecoverFinished(int count) { OnRecoverFinished?.Invoke(count); }
    }
}
