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

    public interface NewOrderMessage
    {
        long NID { get; set; }
        string AE { get; set; }
        string Account { get; set; }
        string BrokerID { get; set; }
        string Symbol { get; set; }
        MarketEnum Market { get; set; }
        SideEnum Side { get; set; }
        int OrderQty { get; set; }
        double Price { get; set; }
        OrderTypeEnum OrderType { get; set; }
        TimeInForceEnum TimeInForce { get; set; }
        PositionEffectEnum PositionEffect { get; set; }
        TradingSessionIDEnum TradingSessionID { get; set; }
        string Data { get; set; }
    }

    public class NewOrderMessageClass : NewOrderMessage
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

    public interface CancelOrderMessage
    {
        long NID { get; set; }
        string AE { get; set; }
        string Account { get; set; }
        string Symbol { get; set; }
        MarketEnum Market { get; set; }
        string OrderID { get; set; }
        SideEnum Side { get; set; }
    }

    public class CancelOrderMessageClass : CancelOrderMessage
    {
        public long NID { get; set; }
        public string AE { get; set; }
        public string Account { get; set; }
        public string Symbol { get; set; }
        public MarketEnum Market { get; set; }
        public string OrderID { get; set; }
        public SideEnum Side { get; set; }
    }

    public interface ExecutionReportMessage
    {
        long NID { get; }
        string OrderID { get; }
        string Symbol { get; }
        string BrokerID { get; }
        SideEnum Side { get; }
        OrderStatusEnum OrderStatus { get; }
        int OrderQty { get; }
        int CumQty { get; }
        int LastQty { get; }
        int LeavesQty { get; }
        double Price { get; }
        string Text { get; }
        string Src { get; }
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
