// Stand-in for the host trading platform that loads broker plug-ins: orders, accounts, symbols,
// inventory and the enums that the plug-ins use. The two plug-ins were written against two
// releases of the platform, so an enum member may carry both releases' names.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Core.BaseBroker
{
    public enum MarketType { TW_STOCK, TW_FUTURE, FR_FUTURE }
    public enum CommodityCategory { Stock, TW_FUTURE, TW_OPTION }
    public enum OrderPType { Limit, Market, Range, Stop, StopLimit, StopMarket }
    public enum OrderEType { NewPosition }
    public enum TimeInForce { RestOfDay, ImmediateOrCancel, FillOrKill }
    public enum OrderSide { Buy, Sell }
    public enum BuySell { BUY, SELL }
    public enum OrderState { New, Sending, SendOK, SendFailed, Ordered, OrderFailed, Canceling, Canceled, PFilled, Filled }

    [Flags]
    public enum AccMarket { None = 0, Stock = 1, FR_Stock = 2, Future = 4, FR_Futures = 8 }

    public enum StateFlag
    {
        LoginOK, Connected = LoginOK, LoginFailed, ConnectError, AccountConnectFailed, CapitalCertFailed,
        Disconnected, AbnormalDisconnected
    }

    public enum OrderReplyFlag
    {
        ORDER_SEND_OK, ORDER_SEND_FAILED, OrderReject = ORDER_SEND_FAILED, ORDER_ORDER_OK, OrderOk = ORDER_ORDER_OK,
        ORDER_ORDER_FAILED, OrderRejected = ORDER_ORDER_FAILED, ORDER_CANCEL_OK, CancelOk = ORDER_CANCEL_OK, ORDER_CANCEL_FAILED, CancelFailed = ORDER_CANCEL_FAILED
    }

    public enum DealReplyFlag { DealPartialFilled, OnDeal = DealPartialFilled, DealFilled, DealDone = DealFilled }

    /// <summary>
    /// A symbol as the platform writes it: "YYYYMM.PRODUCT.EXCHANGE" for futures, or a code and
    /// an exchange. O_Code is the product or code, YYYYMM the contract month (0 for none).
    /// </summary>
    public class Symbol
    {
        public Symbol(string code, string exchange, MarketType market, CommodityCategory cate)
        {
            string[] parts = code.Split('.');
            if (parts.Length == 2 && parts[0].Length == 6 && int.TryParse(parts[0], out int yyyymm))
            {
                YYYYMM = yyyymm;
                O_Code = parts[1];
            }
            else
            {
                O_Code = code;
            }
            M_Exchange = exchange;
            Market = market;
            Cate = cate;
        }

        /// <summary>A futures symbol "YYYYMM.PRODUCT.EXCHANGE"; TAIFEX is the domestic exchange.</summary>
        public Symbol(string symbol)
            : this(symbol.Substring(0, symbol.LastIndexOf('.')), symbol.Substring(symbol.LastIndexOf('.') + 1),
                  symbol.EndsWith(".TAIFEX") ? MarketType.TW_FUTURE : MarketType.FR_FUTURE, CommodityCategory.TW_FUTURE)
        {
        }

        public string O_Code { get; }
        public int YYYYMM { get; }
        public string M_Exchange { get; }
        public MarketType Market { get; }
        public CommodityCategory Cate { get; }

        public override string ToString()
        {
            return (YYYYMM > 0 ? YYYYMM + "." : "") + O_Code + "." + M_Exchange;
        }
    }

    /// <summary>
    /// A trading account, one object per key for the whole process, so that every broker and
    /// every login line that names the same account shares it.
    /// </summary>
    public class AccRec
    {
        private static readonly Dictionary<string, AccRec> _ACCOUNTS = new Dictionary<string, AccRec>();

        public string AccKey { get; private set; }
        public string BranchNo { get; private set; }
        public string AccNo { get; private set; }
        public string SubNo { get; private set; }
        public string Name { get; private set; }
        public string ID { get; set; }
        public AccMarket AccMarket { get; set; }

        public static string GenerateAccKey(string branchNo, string accNo, string subNo)
        {
            return branchNo + "|" + accNo + "|" + subNo;
        }

        public static AccRec FetchAccRec(string key)
        {
            lock (_ACCOUNTS)
            {
                if (!_ACCOUNTS.TryGetValue(key, out AccRec acc))
                {
                    string[] parts = key.Split('|');
                    acc = new AccRec { AccKey = key, BranchNo = parts[0], AccNo = parts[1], SubNo = parts[2] };
                    _ACCOUNTS.Add(key, acc);
                }
                return acc;
            }
        }

        public static AccRec FetchAccRec(AccMarket market, string branchNo, string accNo, string subNo, string name)
        {
            AccRec acc = FetchAccRec(GenerateAccKey(branchNo, accNo, subNo));
            acc.Name = name;
            acc.AccMarket |= market;
            return acc;
        }

        public void CleanAccMarket()
        {
            AccMarket = AccMarket.None;
        }

        public override string ToString()
        {
            return $"{BranchNo}-{AccNo}" + (string.IsNullOrEmpty(SubNo) ? "" : "-" + SubNo) + $" {Name} [{AccMarket}]";
        }
    }

    /// <summary>
    /// An order as the platform hands it to a broker. The side comes from the sign of the
    /// quantity (negative sells); O_Quantity is kept positive.
    /// </summary>
    public class Order
    {
        private static int _LAST_ID;

        public Order(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log = "")
        {
            OrderID = Interlocked.Increment(ref _LAST_ID).ToString();
            AccRec = acc;
            Symbol = symb;
            O_Price = pri;
            O_Quantity = Math.Abs(qty);
            O_Side1 = qty < 0 ? OrderSide.Sell : OrderSide.Buy;
            O_PType = ptype;
            O_EType = etype;
            O_TIF = tif;
        }

        public string OrderID { get; }
        public AccRec AccRec { get; }
        public Symbol Symbol { get; }
        public double O_Price { get; }
        public double O_TriggerPrice { get; set; }
        public int O_Quantity { get; }
        public OrderSide O_Side1 { get; }
        public OrderPType O_PType { get; }
        public OrderEType O_EType { get; }
        public TimeInForce O_TIF { get; }

        public OrderState State { get; set; } = OrderState.New;
        public int FilledQuantity { get; set; }
        public int CanceledQuantity { get; set; }
        public string SendingKey { get; set; }
        public string OrigOrderKey { get; set; }
        public string AmendOrderKey { get; set; }
        public string OrderNo { get; set; }
        public string TTime { get; set; }
        public DateTime LastTime { get; set; }
    }

    public class RpInventory
    {
        public AccRec Account;
        public MarketType Market;
        public CommodityCategory Cate;
        public Symbol Symbol;
        public string Exchange;
        public BuySell BuySell;
        public double Price;
        public int Quantity;
    }
}
