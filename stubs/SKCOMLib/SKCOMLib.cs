// Stand-in for Capital's order API (SKCOMLib): the three libraries and the order structures, with
// the members that CapitalCom and the broker plug-ins call. They hand every call to SKServer, the
// in-process server behind them.
using System;

namespace SKCOMLib
{
    public struct STOCKORDER
    {
        public string bstrFullAccount;
        public string bstrStockNo;
        public short sPeriod;
        public short sFlag;
        public short sBuySell;
        public string bstrPrice;
        public int nQty;
    }

    public struct FUTUREORDER
    {
        public string bstrFullAccount;
        public string bstrStockNo;
        public string bstrMovingPoint;
        public string bstrPrice;
        public string bstrTrigger;
        public string bstrSettlementMonth;
        public int nQty;
        public int nOrderPriceType;
        public short sBuySell;
        public short sDayTrade;
        public short sNewClose;
        public short sTradeType;
    }

    public struct OVERSEAFUTUREORDER
    {
        public string bstrFullAccount;
        public string bstrExchangeNo;
        public string bstrStockNo;
        public string bstrYearMonth;
        public string bstrOrder;
        public string bstrOrderNumerator;
        public string bstrTrigger;
        public string bstrTriggerNumerator;
        public int nQty;
        public short sBuySell;
        public short sDayTrade;
        public short sNewClose;
        public short sSpecialTradeType;
        public short sTradeType;
    }

    public struct CANCELSTRATEGYORDER
    {
        public string bstrLogInID;
        public string bstrFullAccount;
        public string bstrSmartKey;
        public string bstrOrderNo;
        public string bstrLongActionKey;
        public int nMarket;
        public int nTradeKind;
    }

    public class SKCenterLib
    {
        private SKServer Server { get { return SKServer.Instance; } }

        public int SKCenterLib_Login(string bstrUserID, string bstrPassword) { return Server.Login(bstrUserID, bstrPassword); }
        public string SKCenterLib_GetReturnCodeMessage(int nCode) { return SKServer.GetMessage(nCode); }
        /// <summary>
        /// The flag is ignored and 0 is always returned, whereas the library uses the flag to
        /// choose which of its servers it connects to.
        /// </summary>
        public int SKCenterLib_SetAuthority(int nAuthorityFlag) { return 0; }
        /// <summary>
        /// The path is ignored and 0 is returned, so nothing is logged; the library writes its log
        /// files under this path.
        /// </summary>
        public int SKCenterLib_SetLogPath(string bstrPath) { return 0; }
    }

    public class SKOrderLib
    {
        private SKServer Server { get { return SKServer.Instance; } }

        public event Action<string, string> OnAccount { add { Server.Account += value; } remove { Server.Account -= value; } }
        public event Action<int, int, string> OnAsyncOrder { add { Server.AsyncOrder += value; } remove { Server.AsyncOrder -= value; } }
        public event Action<string> OnOpenInterest { add { Server.OpenInterest += value; } remove { Server.OpenInterest -= value; } }
        public event Action<string> OnOverseaFutureOpenInterest { add { Server.OverseaOpenInterest += value; } remove { Server.OverseaOpenInterest -= value; } }
        public event Action<string> OnRealBalanceReport { add { Server.RealBalance += value; } remove { Server.RealBalance -= value; } }
        public event Action<string> OnOverseaFuture { add { Server.OverseaFuture += value; } remove { Server.OverseaFuture -= value; } }

        /// <summary>
        /// This always returns 0 without any check, whereas the library can fail here and return an
        /// error code.
        /// </summary>
        public int SKOrderLib_Initialize() { return 0; }
        public int SKOrderLib_GetLoginType(string bstrLogInID) { return Server.GetLoginType(bstrLogInID); }
        /// <summary>
        /// Nothing is loaded and 0 is returned, while the library downloads the commodity data at
        /// this call. Here, GetOverseaFutures reads the server's product list whether or not
        /// LoadOOCommodity was called.
        /// </summary>
        public int SKOrderLib_LoadOSCommodity() { return 0; }
        public int SKOrderLib_LoadOOCommodity() { return 0; }
        public int GetUserAccount() { return Server.GetUserAccount(); }
        public int ReadCertByID(string bstrLogInID) { return Server.ReadCert(bstrLogInID); }
        public int GetOverseaFutures() { return Server.GetOverseaFutures(); }
        public int GetOpenInterest(string bstrLogInID, string bstrAccount) { return Server.QueryPositions(bstrLogInID, bstrAccount, "TF"); }
        public int GetOverseaFutureOpenInterest(string bstrLogInID, string bstrAccount) { return Server.QueryPositions(bstrLogInID, bstrAccount, "OF"); }
        public int GetRealBalanceReport(string bstrLogInID, string bstrAccount) { return Server.QueryPositions(bstrLogInID, bstrAccount, "TS"); }

        /// <summary>
        /// Only the account, stock number, side, price and quantity are sent. sPeriod and sFlag are
        /// dropped here, whereas the library sends them with the order.
        /// </summary>
        public int SendStockOrder(string bstrLogInID, bool bAsyncOrder, ref STOCKORDER pOrder, out string bstrMessage)
        {
            return Server.Send(bstrLogInID, bAsyncOrder, new SKServer.Request
            {
                Market = "TS", Account = pOrder.bstrFullAccount, StockNo = pOrder.bstrStockNo,
                BuySell = pOrder.sBuySell, Price = pOrder.bstrPrice, Qty = pOrder.nQty
            }, out bstrMessage);
        }

        public int SendFutureOrder(string bstrLogInID, bool bAsyncOrder, ref FUTUREORDER pOrder, out string bstrMessage)
        {
            return Server.Send(bstrLogInID, bAsyncOrder, Future(pOrder, "TF", false), out bstrMessage);
        }

        public int SendFutureSTPOrderV1(string bstrLogInID, bool bAsyncOrder, ref FUTUREORDER pOrder, out string bstrMessage)
        {
            return Server.Send(bstrLogInID, bAsyncOrder, Future(pOrder, "TF", true), out bstrMessage);
        }

        public int SendOptionOrder(string bstrLogInID, bool bAsyncOrder, ref FUTUREORDER pOrder, out string bstrMessage)
        {
            return Server.Send(bstrLogInID, bAsyncOrder, Future(pOrder, "TO", false), out bstrMessage);
        }

        public int SendOptionStopLossOrder(string bstrLogInID, bool bAsyncOrder, ref FUTUREORDER pOrder, out string bstrMessage)
        {
            return Server.Send(bstrLogInID, bAsyncOrder, Future(pOrder, "TO", true), out bstrMessage);
        }

        /// <summary>sSpecialTradeType 2 and 3 are the stop orders.</summary>
        public int SendOverseaFutureOrder(string bstrLogInID, bool bAsyncOrder, ref OVERSEAFUTUREORDER pOrder, out string bstrMessage)
        {
            // sDayTrade, sNewClose and sTradeType are dropped here, whereas the library sends
            // them. A type 3 order sends only its trigger price and fraction, so the order price
            // is not sent.
            return Server.Send(bstrLogInID, bAsyncOrder, new SKServer.Request
            {
                Market = "OF", Account = pOrder.bstrFullAccount, Exchange = pOrder.bstrExchangeNo, StockNo = pOrder.bstrStockNo,
                YearMonth = pOrder.bstrYearMonth, BuySell = pOrder.sBuySell, Qty = pOrder.nQty,
                Stop = pOrder.sSpecialTradeType >= 2,
                Price = pOrder.sSpecialTradeType == 3 ? pOrder.bstrTrigger : pOrder.bstrOrder,
                Numerator = pOrder.sSpecialTradeType == 3 ? pOrder.bstrTriggerNumerator : pOrder.bstrOrderNumerator
            }, out bstrMessage);
        }

        public int CancelOrderBySeqNo(string bstrLogInID, bool bAsyncOrder, string bstrAccount, string bstrSeqNo, out string bstrMessage)
        {
            return Server.Cancel(bstrLogInID, bstrAccount, bstrSeqNo, out bstrMessage);
        }

        public int OverSeaCancelOrderBySeqNo(string bstrLogInID, bool bAsyncOrder, string bstrAccount, string bstrSeqNo, out string bstrMessage)
        {
            return Server.Cancel(bstrLogInID, bstrAccount, bstrSeqNo, out bstrMessage);
        }

        /// <summary>
        /// The stock number is matched as one order's key, so this cancels at most that one order.
        /// The library instead cancels the account's working orders in that stock.
        /// </summary>
        public int CancelOrderByStockNo(string bstrLogInID, bool bAsyncOrder, string bstrAccount, string bstrSeqNo, out string bstrMessage)
        {
            return Server.Cancel(bstrLogInID, bstrAccount, bstrSeqNo, out bstrMessage);
        }

        public int CancelTFStrategyOrderV1(ref CANCELSTRATEGYORDER pCancelOrder, bool bAsyncOrder, out string bstrMessage)
        {
            return Server.Cancel(pCancelOrder.bstrLogInID, pCancelOrder.bstrFullAccount, pCancelOrder.bstrSmartKey, out bstrMessage);
        }

        /// <summary>
        /// Only these fields are sent. The trigger, price type, day-trade, new/close and trade-type
        /// fields of FUTUREORDER are dropped, and a stop order sends bstrPrice as its price.
        /// </summary>
        private static SKServer.Request Future(FUTUREORDER order, string market, bool stop)
        {
            return new SKServer.Request
            {
                Market = market, Account = order.bstrFullAccount, StockNo = order.bstrStockNo, BuySell = order.sBuySell,
                Price = order.bstrPrice, Qty = order.nQty, Stop = stop
            };
        }
    }

    public class SKReplyLib
    {
        private SKServer Server { get { return SKServer.Instance; } }

        public event Action<string, string> OnNewData { add { Server.NewData += value; } remove { Server.NewData -= value; } }
        public event Action<string> OnComplete { add { Server.Complete += value; } remove { Server.Complete -= value; } }
        public event Action<string, string> OnReplyMessage { add { Server.ReplyMessage += value; } remove { Server.ReplyMessage -= value; } }
        public event Action<string, int> OnSolaceReplyConnection { add { Server.ReplyConnection += value; } remove { Server.ReplyConnection -= value; } }
        public event Action<string, int> OnSolaceReplyDisconnect { add { Server.ReplyDisconnect += value; } remove { Server.ReplyDisconnect -= value; } }

        public int SKReplyLib_ConnectByID(string bstrUserID) { return Server.ConnectReply(bstrUserID); }
        public int SKReplyLib_SolaceCloseByID(string bstrUserID) { return Server.CloseReply(bstrUserID); }
    }
}
