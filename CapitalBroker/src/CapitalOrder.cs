namespace CapitalBroker
{
    using System;
    using System.Globalization;
    using Core.BaseBroker;

    /// <summary>
    /// Marks the broker whose logs the platform uploads under Capital's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CapitalLogUploadAttribute : Attribute
    {
    }

    /// <summary>
    /// An order with the fields of Capital's order structures worked out from it, its symbol and
    /// the symbol converter.
    /// </summary>
    public class CapitalOrder : Order
    {
        public CapitalOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log, CapitalSymbolConverter converter)
            : base(acc, symb, pri, qty, ptype, etype, tif, log)
        {
            switch (symb.Market)
            {
                case MarketType.TW_STOCK:
                    Order_bstrStockNo = symb.O_Code;
                    break;
                case MarketType.TW_FUTURE:
                    Order_bstrStockNo = converter.GetSymbolString_FenviviaToCaptial(symb);
                    break;
                default:
                    // The product plus yyMM, the key of the overseas product list.
                    Order_bstrStockNo = symb.O_Code + (symb.YYYYMM % 10000).ToString("0000");
                    break;
            }
        }

        /// <summary>The smart-order key from a stop order's first reply; empty until then.</summary>
        public string STP_PreKey { get; set; } = string.Empty;

        /// <summary>True while a stop order waits as a smart order, before it reaches the exchange.</summary>
        public bool STP_PreOrdering { get; set; }

        public string Order_bstrFullAccount { get { return AccRec.BranchNo + AccRec.AccNo; } }
        public string Order_bstrStockNo { get; }

        /// <summary>0: cash stock trade.</summary>
        public short Order_StkTradeFlag { get { return 0; } }

        /// <summary>0 buys, 1 sells.</summary>
        public short Order_sBuySell { get { return (short)(O_Side1 == OrderSide.Sell ? 1 : 0); } }

        /// <summary>"M" for a market order, "P" for a range-market order, else the price.</summary>
        public string Order_bstrPrice
        {
            get { return O_PType == OrderPType.Market ? "M" : O_PType == OrderPType.Range ? "P" : O_Price.ToString(CultureInfo.InvariantCulture); }
        }

        public int Order_nQty { get { return O_Quantity; } }
        public string Order_bstrTrigger { get { return O_TriggerPrice.ToString(CultureInfo.InvariantCulture); } }

        /// <summary>0: not a day trade.</summary>
        public short Order_sDayTrade { get { return 0; } }

        /// <summary>0 opens a position.</summary>
        public short Order_NewClose { get { return (short)(O_EType == OrderEType.NewPosition ? 0 : 1); } }

        /// <summary>0 ROD, 1 IOC, 2 FOK.</summary>
        public short Order_sTradeType
        {
            get { return (short)(O_TIF == TimeInForce.RestOfDay ? 0 : O_TIF == TimeInForce.ImmediateOrCancel ? 1 : 2); }
        }

        /// <summary>Overseas price type: 0 limit, 1 market, 2 stop limit, 3 stop market.</summary>
        public short Order_usSpecialTradeType
        {
            get { return (short)(O_PType == OrderPType.Market ? 1 : O_PType == OrderPType.StopLimit ? 2 : O_PType == OrderPType.StopMarket ? 3 : 0); }
        }
    }
}
