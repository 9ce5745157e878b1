/*
 * Keeps one set of Capital's center, order and reply library objects for the whole process and
 * lets callers reach them through GetInstance. Event subscriptions pass straight through to the
 * order or reply library, so a handler runs whenever that library raises its event. GetCodeMessage
 * turns a library return code into text, and SendQueryWork picks the open-interest request for a
 * market and logs its return code with that text. Replies to the requests arrive later through the
 * matching events, not from the call.
 */
using System;
using SKCOMLib;

namespace CapitalCom
{
    public enum ECapitalReturnCode
    {
        /// <summary>
        /// Zero is the only code given a name here; any other code is turned into text by
        /// GetCodeMessage.
        /// </summary>
        OK = 0,
    }

    public enum EMarketType
    {
        TwFuture,
        FrFuture,
        /// <summary>
        /// SendQueryWork sends TwStock, and any value other than TwFuture and FrFuture, to the real
        /// balance report.
        /// </summary>
        TwStock,
    }

    /// <summary>
    /// The process's one holder of Capital's three libraries. Its events are the libraries' own:
    /// a handler added here is added to the library that raises the event.
    /// </summary>
    public class SKCom
    {
        /// <summary>
        /// Built by the static initializer once, when the type is first used, so every caller
        /// shares the same three library objects.
        /// </summary>
        private static readonly SKCom _INSTANCE = new SKCom();

        public static SKCom GetInstance()
        {
            return _INSTANCE;
        }

        public SKCenterLib CenterLib { get; } = new SKCenterLib();
        public SKOrderLib OrderLib { get; } = new SKOrderLib();
        public SKReplyLib ReplyLib { get; } = new SKReplyLib();

        /// <summary>
        /// Because the library properties never change, a handler removed here comes off the same
        /// library object it was added to.
        /// </summary>
        public event Action<string, string> SKCom_OnAccount { add { OrderLib.OnAccount += value; } remove { OrderLib.OnAccount -= value; } }
        public event Action<int, int, string> SKCom_OnAsyncOrder { add { OrderLib.OnAsyncOrder += value; } remove { OrderLib.OnAsyncOrder -= value; } }
        public event Action<string> SKCom_OnOpenInterestWithDetails { add { OrderLib.OnOpenInterest += value; } remove { OrderLib.OnOpenInterest -= value; } }
        public event Action<string> SKCom_OnOverseaFutureOpenInterest { add { OrderLib.OnOverseaFutureOpenInterest += value; } remove { OrderLib.OnOverseaFutureOpenInterest -= value; } }
        public event Action<string> SKCom_OnRealBalanceReport { add { OrderLib.OnRealBalanceReport += value; } remove { OrderLib.OnRealBalanceReport -= value; } }
        public event Action<string> SKCom_OnOverseaFuture { add { OrderLib.OnOverseaFuture += value; } remove { OrderLib.OnOverseaFuture -= value; } }
        public event Action<string, string> SKCom_OnNewData { add { ReplyLib.OnNewData += value; } remove { ReplyLib.OnNewData -= value; } }
        public event Action<string> SKCom_OnComplete { add { ReplyLib.OnComplete += value; } remove { ReplyLib.OnComplete -= value; } }
        public event Action<string, string> SKCom_OnReplyMessage { add { ReplyLib.OnReplyMessage += value; } remove { ReplyLib.OnReplyMessage -= value; } }
        public event Action<string, int> SKCom_OnSolaceReplyConnection { add { ReplyLib.OnSolaceReplyConnection += value; } remove { ReplyLib.OnSolaceReplyConnection -= value; } }
        public event Action<string, int> SKCom_OnSolaceReplyDisconnect { add { ReplyLib.OnSolaceReplyDisconnect += value; } remove { ReplyLib.OnSolaceReplyDisconnect -= value; } }

        public string GetCodeMessage(int code)
        {
            return CenterLib.SKCenterLib_GetReturnCodeMessage(code);
        }

        /// <summary>Asks for the overseas product list; the products arrive through SKCom_OnOverseaFuture.</summary>
        public int GetOverseaFutures()
        {
            return OrderLib.GetOverseaFutures();
        }

        /// <summary>
        /// Asks for the open interest of the account in the market; the lines arrive through the
        /// market's event, and the outcome of the request goes to log.
        /// </summary>
        public void SendQueryWork(EMarketType market, string loginID, string account, Action<string> log)
        {
            // Set in every branch, the default included, so the log line always has a code to
            // show.
            int code;
            switch (market)
            {
                case EMarketType.TwFuture:
                    code = OrderLib.GetOpenInterest(loginID, account);
                    break;
                case EMarketType.FrFuture:
                    code = OrderLib.GetOverseaFutureOpenInterest(loginID, account);
                    break;
                default:
                    code = OrderLib.GetRealBalanceReport(loginID, account);
                    break;
            }
            log($"庫存查詢 {market}: Account={account}, Code={code}, Msg={GetCodeMessage(code)}");
        }
    }
}
