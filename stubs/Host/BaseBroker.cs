// Stand-in for the host trading platform that loads broker plug-ins: the broker base class, its
// connect parameters and attributes. Only the members that the plug-ins call or override.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Core
{
    public class GlobalData
    {
        private static readonly GlobalData _INSTANCE = new GlobalData();
        public static GlobalData GetInstance() { return _INSTANCE; }

        /// <summary>The registry path under the current user where the platform keeps its settings.</summary>
        public string ApplicationRegPath { get; } = @"Software\BrokerHost";
    }
}

namespace Core.BaseBroker.Attributes
{
    /// <summary>Names the connect file that the platform offers for the broker.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultBrokerConnectFileAttribute : Attribute
    {
        public DefaultBrokerConnectFileAttribute(string fileName) { FileName = fileName; }
        public string FileName { get; }
    }

    /// <summary>Lets the user edit the broker's connect parameters.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CanEditParamAttribute : Attribute { }
}

namespace Core.BaseBroker
{
    public interface IBrokerConnectParam
    {
        string ConnectHost { get; }
        string ConnectID { get; }
        string ConnectPwd { get; }
        string ConnectParam_1 { get; }
        string ConnectParam_2 { get; }
    }

    /// <summary>The connect parameters that the platform hands to a broker.</summary>
    public class BrokerConnectParam : IBrokerConnectParam
    {
        public string ConnectHost { get; set; } = "";
        public string ConnectID { get; set; } = "";
        public string ConnectPwd { get; set; } = "";
        public string ConnectParam_1 { get; set; } = "";
        public string ConnectParam_2 { get; set; } = "";
    }

    public delegate void OrderReplyHandler(OrderReplyFlag flag, Order order, string message, int quantity = 0);
    public delegate void DealReplyHandler(DealReplyFlag flag, Order order, DealReplyData deal, string message = "");

    public abstract class BaseBroker : IDisposable
    {
        private static readonly object _LOG_LOCK = new object();
        private static readonly string _LOG_DIR = Path.Combine(Application.StartupPath, "Log");

        protected readonly List<AccRec> _AccRecs = new List<AccRec>();
        protected readonly OrderPool _orderPool;

        /// <summary>Set by the platform: how it hears of orders, deals, accounts, inventory and connection states.</summary>
        public OrderReplyHandler OnOrderReply;
        public DealReplyHandler OnDealReply;
        public Action<List<AccRec>, string> OnCanTradeAccList;
        public Action<RpInventory[]> OnQueryInventoryReply;
        public Action<StateFlag, string> OnConnectionState;

        protected BaseBroker()
        {
            Directory.CreateDirectory(_LOG_DIR);
            _orderPool = new OrderPool(this);
            InitSymbolConverter();
        }

        public abstract string BrokerID { get; }
        public abstract string ArkOrdID { get; }
        public virtual bool HasReconnect { get { return false; } }
        protected virtual bool HasSymbolConverter { get { return false; } }
        protected object SymbolConverter { get; set; }

        /// <summary>The broker's symbol converter file, beside the program.</summary>
        protected string SymbolConverterXMLPath
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, GetType().Name + ".SymbolConverter.xml"); }
        }

        /// <summary>The broker's name from its Description attribute.</summary>
        public virtual string BrokerDesc
        {
            get { return GetType().GetCustomAttribute<DescriptionAttribute>()?.Description ?? GetType().Name; }
        }

        public string ConnectID { get; private set; } = "";
        public List<AccRec> AccRecs { get { lock (_AccRecs) { return _AccRecs.ToList(); } } }

        protected virtual void InitSymbolConverter() { }

        /// <summary>Keeps the connect ID and runs doConnect on a thread of its own.</summary>
        public void Connect(IBrokerConnectParam cParam)
        {
            ConnectID = cParam.ConnectID;
            new Thread(() =>
            {
                try
                {
                    doConnect(cParam);
                }
                catch (Exception e)
                {
                    ErrorLog("doConnect: " + e.Message);
                }
            }) { IsBackground = true }.Start();
        }

        public void Disconnect() { doDisconnect(); }
        public bool SendOrder(Order order) { return doSendOrder(order); }
        public bool CancelOrder(Order order) { return doCancelOrder(order); }
        public void QueryInventory(AccRec acc) { doQueryInventory(acc); }
        public void QueryOrder(AccRec acc) { doQueryOrder(acc); }

        public abstract Order CreateOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "");
        protected abstract bool doConnect(IBrokerConnectParam cParam);
        protected abstract void doDisconnect();
        protected abstract bool doSendOrder(Order order);
        protected abstract bool doCancelOrder(Order order);
        protected abstract void doQueryInventory(AccRec acc);
        protected abstract void doQueryOrder(AccRec acc);
        protected abstract void ProcessSendReply(ReplyWork reply, Order order);
        protected abstract void ProcessOrderReply(ReplyWork reply, Order order);
        protected abstract void ProcessCancelReply(ReplyWork reply, Order order);
        protected abstract void ProcessDealReply(ReplyWork reply, Order order);

        /// <summary>Called by the order pool's worker with a reply and the order it found.</summary>
        internal void DispatchReply(ReplyWork reply, Order order)
        {
            switch (reply.Type)
            {
                case ReplyType.Send: ProcessSendReply(reply, order); break;
                case ReplyType.Order: ProcessOrderReply(reply, order); break;
                case ReplyType.Cancel: ProcessCancelReply(reply, order); break;
                case ReplyType.Deal: ProcessDealReply(reply, order); break;
            }
        }

        protected void doConnectionState(StateFlag state, string message)
        {
            OnConnectionState?.Invoke(state, message);
        }

        public void InfoLog(string message) { Log("INFO", message); }
        public void WarnLog(string message) { Log("WARN", message); }
        public void ErrorLog(string message) { Log("ERROR", message); }

        private void Log(string level, string message)
        {
            string line = $"{DateTime.Now:HH:mm:ss.fff} [{level}] {BrokerDesc}: {message}";
            lock (_LOG_LOCK)
            {
                Console.WriteLine(line);
                File.AppendAllText(Path.Combine(_LOG_DIR, GetType().Name + ".log"), line + Environment.NewLine);
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
