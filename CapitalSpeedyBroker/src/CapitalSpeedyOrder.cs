using System;
using Core.BaseBroker;

namespace CapitalSpeedyBroker
{
    /// <summary>
    /// Marks the broker whose logs the platform uploads under Capital Speedy's name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class CapitalSpeedyLogUploadAttribute : Attribute
    {
    }

    /// <summary>
    /// An order sent through the Speedy server; doSendOrder builds the Speedy message from the
    /// order's own fields.
    /// </summary>
    public class CapitalSpeedyOrder : Order
    {
        public CapitalSpeedyOrder(AccRec acc, Symbol symb, double pri, int qty, OrderPType ptype, OrderEType etype, TimeInForce tif, string log)
            : base(acc, symb, pri, qty, ptype, etype, tif, log)
        {
        }
    }

    /// <summary>
    /// How the Speedy logon is made. Proxy is 0, the value of ECapitalLoginAccountMode.Normal,
    /// which Speedy_OnConnected compares it with.
    /// </summary>
    public enum ELoginType
    {
        Proxy = 0,
        DMA,
        DMA_Self,
    }

    /// <summary>
    /// The connect parameters as ParseSpeedyParam reads them: the SKCOMLib login, the Speedy
    /// server and the Speedy logon. AccRec is the account that SKCom_OnAccount reports.
    /// </summary>
    public class CapitalSpeedyConnectParam
    {
        public ELoginType LoginType { get; set; }
        public string ConnKey { get; set; }
        public string SKLibLoginID { get; set; }
        public string SKLibLoginPwd { get; set; }
        public string SpeedyHost { get; set; }
        public int SpeedyPort { get; set; }
        public string SpeedyLoginID { get; set; }
        public string SpeedyLoginPwd { get; set; }
        public AccRec AccRec { get; set; }

        /// <summary>The account number of AccRec ("x.y" gives y), the part that doSendOrder sends.</summary>
        public string SpeedyAccount
        {
            get { return AccRec?.AccNo.Split('.')[1]; }
        }
    }
}
