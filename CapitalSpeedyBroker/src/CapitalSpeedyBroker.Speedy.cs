/*
 * Handles the events raised by the order connection `_speedyConn` and turns its execution reports
 * into order-pool work. The connect, disconnect and logon callbacks are queued onto
 * `_speedyInvoke`'s thread with BeginInvoke. There they set IsBrokerConnected, log on through the
 * proxy or as DMA once the socket is up, and report state through doConnectionState. Each
 * execution report is routed by OrderStatus into one or two ReplyWork items, keyed by the report's
 * NID and queued with `_orderPool.SendWork`. The Process*Reply overrides receive a ReplyWork
 * together with its Order, update the order, notify the pool and raise OnOrderReply or
 * OnDealReply. EnableConnect and DisableConnect are the two steps that the shared connection
 * thread runs for this broker.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using SpeedyAPI32;
using Core.BaseBroker;
using System.Windows.Forms;
using KwayExceptionLib;
using KWTools.NetworkSupport;

namespace CapitalSpeedyBroker
{
    public partial class CapitalSpeedyBroker
    {
        /// <summary>
        /// Logon can only follow the socket connect, so it is issued from this callback.
        /// BeginInvoke queues the work, so the callback returns before the logon runs on
        /// `_speedyInvoke`'s thread.
        /// </summary>
        private void Speedy_OnConnected()
        {
            _speedyInvoke.BeginInvoke(new MethodInvoker(() =>
            {
                IsBrokerConnected = true;
                // Takes one snapshot of `_speedyConnParam`, which doConnect may replace from
                // another thread, so the check and the logon call read the same object.
                var speedyConnParam = _speedyConnParam;
                // A proxy login logs on through the proxy; every other login type logs on directly
                // as DMA.
                if (speedyConnParam.LoginType == ELoginType.Proxy)
                {
                    _speedyConn.LogonProxy(speedyConnParam.SpeedyLoginID,
                        speedyConnParam.SpeedyLoginPwd,
                        speedyConnParam.SpeedyAccount,
                        "SpeedyProxy",
                        "601008");
                }
                else
                {
                    _speedyConn.Logon(speedyConnParam.SpeedyLoginID,
                        speedyConnParam.SpeedyLoginPwd,
                        speedyConnParam.SpeedyAccount,
                        ConnectionTypeEnum.DMA);
                }
                // Written as soon as the logon has been requested. Whether the logon succeeded
                // arrives later in Speedy_OnLogonReply.
                InfoLog($"CapitalSpeedyBroker-{ConnectID} 連線完成");
            }));
        }
        private void Speedy_OnDisconnected()
        {
            _speedyInvoke.BeginInvoke(new MethodInvoker(() =>
            {
                // Cleared on `_speedyInvoke`'s thread, in the same queue as the connect callback,
                // so the two updates keep the order in which they were raised.
                IsBrokerConnected = false;
                InfoLog("連線中斷");
                doConnectionState(StateFlag.AbnormalDisconnected, "伺服器連線中斷");
            }));
        }

        /// <summary>
        /// Completes the connect sequence. On success the broker is reported Connected and the
        /// accounts gathered during doConnect are published; on failure it reports LoginFailed.
        /// </summary>
        private void Speedy_OnLogonReply(string message, LogonResultEnum result, int connectionID)
        {
            _speedyInvoke.BeginInvoke(new MethodInvoker(() =>
            {
                if (result == LogonResultEnum.Success)
                {
                    var speedyConnParam = _speedyConnParam;
                    // Only a proxy login whose ID is "SELF" plus four more characters, eight in
                    // all (e.g. "SELF1234"), gets a certificate check. ReadCertByID returning 0 or
                    // 2005 counts as found. Any other code reports LoginFailed and returns before
                    // Connected is reported.
                    if ((speedyConnParam.LoginType == ELoginType.Proxy)
                        && speedyConnParam.SpeedyLoginID.StartsWith("SELF")
                        && (speedyConnParam.SpeedyLoginID.Length == 8))
                    {
                        int certResult = _orderLib.ReadCertByID(speedyConnParam.SpeedyLoginID);
                        bool isSucc = certResult == 0 
                            || certResult == 2005;
                        if (!isSucc)
                        {
                            doConnectionState(StateFlag.LoginFailed, $"找不到{speedyConnParam.SpeedyLoginID}憑證資料，請確認憑證是否已安裝");
                            return;
                        }
                    }

                    InfoLog($"SpeedyLogon: {message}");
                    // _AccRecs was filled by SKCom_OnAccount while doConnect waited for it, so the
                    // accounts published here are the ones that wait collected.
                    OnCanTradeAccList?.Invoke(_AccRecs,"");
                    doConnectionState(StateFlag.Connected, "連線完成");
                }
                else
                {
                    var msg = string.Empty;
                    // InvalidLoginInformation gets its own wording. Every other non-success result
                    // is reported with the already-logged-in wording.
                    if (result == LogonResultEnum.InvalidLoginInformation)
                    {
                        msg = $"登入失敗:{message}";
                    }
                    else 
                    { 
                        msg = $"登入失敗，此帳號已登入:{message}";
                    }
                    WarnLog(msg);
                    doConnectionState(StateFlag.LoginFailed, msg);
                }
            }));
        }
        /// <summary>
        /// Runs on the thread that raises the event, not on `_speedyInvoke`. Every reply is queued
        /// on `_orderPool` under the report's NID. Order statuses other than the five listed below
        /// are only logged.
        /// </summary>
        private void Speedy_OnExecutionReport(ExecutionReportMessage msg, ExecDupEnum execPossDup)
        {
            // An exception while formatting the log lines is swallowed, so the status dispatch
            // below still runs.
            try
            {
                InfoLog($"OrderKey={msg.NID}/OrderID={msg.OrderID}/SymbID={msg.Symbol}/BrokerID={msg.BrokerID}/Side={msg.Side}/LastQty={msg.LastQty}/Pri= {msg.Price} ");
                InfoLog(msg.Src);
            }
            catch (Exception)
            {
            }
            switch (msg.OrderStatus)
            {
                // New, Cancelled and Rejected first queue a send-OK acknowledgement and then their
                // own reply. Fills skip the acknowledgement.
                case OrderStatusEnum.New:
                    DoOrderAck(msg);
                    DoOrderReply(msg);
                    break;
                case OrderStatusEnum.Cancelled:
                    DoOrderAck(msg);
                    DoOrderCancel(msg);
                    break;
                case OrderStatusEnum.Rejected:
                    DoOrderAck(msg);
                    DoOrderReject(msg);
                    break;
                // Partial and full fills share one path; ProcessDealReply works out the new
                // quantity from CumQty.
                case OrderStatusEnum.PartiallyFilled:
                case OrderStatusEnum.Filled:
                    DoOrderMatch(msg);
                    break;
            }
        }
        private void Speedy_OnRecoverFinished(int Count)
        {
            // Only logs how many orders were recovered after doQueryOrder's Recover call.
            InfoLog(string.Format("Orders recover end: {0}", Count));
        }
        #region SpeedyProcess

        /// <summary>
        /// Classifies a login ID. Exactly eight characters starting with "SELF" gives SELF, and
        /// more than ten characters starting with "SUB" gives SUB. For example, "SUB1234567" (ten
        /// characters) is Normal, while "SUB12345678" is SUB. A null id throws on Length.
        /// </summary>
        internal ECapitalLoginAccountMode GetAccountModeByID(string id)
        {
            if (id.Length == 8 && id.Substring(0, 4) == "SELF")
            {
                return ECapitalLoginAccountMode.SELF;
            }
            else if (id.Length > 10 && id.Substring(0, 3) == "SUB")
            {
                return ECapitalLoginAccountMode.SUB;
            }
            else
            {
                return ECapitalLoginAccountMode.Normal;
            }
        }

        /// <summary>
        /// The Description attributes hold the display text for each mode. doConnect only tells
        /// Normal apart from the other two.
        /// </summary>
        internal enum ECapitalLoginAccountMode
        {
            [Description("一般會員")]
            Normal = 0,
            [Description("SELF")]
            SELF,
            [Description("SUB")]
            SUB
        }

        /// <summary>
        /// Runs on the shared worker thread and connects on _speedyInvoke's thread; a failed
        /// Connect is logged and not thrown.
        /// </summary>
        private void EnableConnect()
        {
            if (_speedyConn != null)
            {
                try
                {
                    // Connect runs synchronously on `_speedyInvoke`'s thread; Control.Invoke
                    // rethrows any exception from it here, where it is caught.
                    _speedyInvoke.Invoke(new MethodInvoker(() => _speedyConn.Connect(_speedyConnParam.SpeedyHost, _speedyConnParam.SpeedyPort)));
                }
                catch (Exception e)
                {
                    WarnLog($"SpeedyConn 連線 Exception : {e.Message}\n{e.GetSimplifiedStackTrace()}");
                }
            }
        }

        /// <summary>
        /// The disconnect step for the shared connection thread. Unlike EnableConnect, it calls
        /// Disconnect directly on the caller's thread rather than through `_speedyInvoke`;
        /// exceptions are logged and swallowed.
        /// </summary>
        private void DisableConnect()
        {
            if (_speedyConn != null)
            {
                try
                {
                    _speedyConn.Disconnect();
                }
                catch (Exception e)
                {
                    WarnLog($"SpeedyConn 中斷連線 Exception : {e.Message}\n{e.GetSimplifiedStackTrace()}");
                }
            }
        }


        /// <summary>
        /// The NID is the search key for every ReplyWork built here. It is the same string
        /// doSendOrder registered with `_orderPool.OnOrderSend` when it sent the order.
        /// </summary>
        private void DoOrderAck(ExecutionReportMessage msg)
        {
            string OrderKey = msg.NID.ToString();
            _orderPool.SendWork(ReplyWork.BuildSendOKReply(OrderKey, OrderKey, "", msg));
        }
        protected override void ProcessSendReply(ReplyWork reply, Order order)
        {
            _orderPool.OnSendOk(reply, order);
        }

        /// <summary>
        /// Carries the exchange OrderID along with the NID key; ProcessOrderReply copies it onto
        /// the order.
        /// </summary>
        private void DoOrderReply(ExecutionReportMessage msg)
        {
            string OrderKey = msg.NID.ToString();
            _orderPool.SendWork(ReplyWork.BuildOrderOKReply(OrderKey, OrderKey, msg.OrderID, "", msg));
        }
        private void DoOrderReject(ExecutionReportMessage msg)
        {
            string OrderKey = msg.NID.ToString();
            _orderPool.SendWork(ReplyWork.BuildOrderFailedReply(OrderKey, "", "", "", msg));
        }
        /// <summary>
        /// On success the exchange OrderID becomes both OrderNo and AmendOrderKey; doCancelOrder
        /// later sends AmendOrderKey as CancelOrderMessage.OrderID. On failure, an empty
        /// AmendOrderKey means the order never got an OrderID, so the new order is rejected.
        /// Otherwise the rejection is treated as a failed cancel and queued again as a
        /// cancel-failed reply under the same SearchKeys.
        /// </summary>
        protected override void ProcessOrderReply(ReplyWork reply, Order order)
        {
            var msg = (ExecutionReportMessage)reply.OriginalData;
            if (reply.RequestSuccess)
            {
                order.OrderNo = msg.OrderID;
                order.AmendOrderKey = msg.OrderID;
                _orderPool.OnOrderOk(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.OrderOk, order, "委託成功");
            }
            else
            {
                if (string.IsNullOrEmpty(order.AmendOrderKey))
                {
                    _orderPool.OnOrderFailed(reply, order);
                    OnOrderReply?.Invoke(OrderReplyFlag.OrderRejected, order, msg.Text);
                }
                else
                {
                    _orderPool.SendWork(ReplyWork.BuildCancelFailedReply(reply.SearchKeys, "", msg));
                }
            }
        }

        private void DoOrderCancel(ExecutionReportMessage msg)
        {
            string OrderKey = msg.NID.ToString();
            // The two quantities are passed as zero; ProcessCancelReply reads only RequestSuccess
            // and the message text.
            _orderPool.SendWork(ReplyWork.BuildCancelOKReply(OrderKey, 0, 0, "", msg));
        }
        protected override void ProcessCancelReply(ReplyWork reply, Order order)
        {
            var msg = (ExecutionReportMessage)reply.OriginalData;

            if (!reply.RequestSuccess)
            {
                _orderPool.OnCancelFailed(reply, order);
                OnOrderReply?.Invoke(OrderReplyFlag.CancelFailed, order, msg.Text);
                return;
            }
            _orderPool.OnCancelOk(reply, order);
            OnOrderReply?.Invoke(OrderReplyFlag.CancelOk, order, "");
        }

        /// <summary>
        /// CumQty is passed as the deal quantity, and the deal time is stamped locally in HHmmssfff
        /// form (e.g. 093015250) instead of being taken from the report.
        /// </summary>
        private void DoOrderMatch(ExecutionReportMessage msg)
        {
            string OrderKey = msg.NID.ToString();
            _orderPool.SendWork(ReplyWork.BuildDealReply(
                  OrderKey,
                  msg.CumQty,
                  msg.Price,
                  DateTime.Now.ToString("HHmmssfff"),
                  "", msg));
        }
        protected override void ProcessDealReply(ReplyWork reply, Order order)
        {
            var msg = (ExecutionReportMessage)reply.OriginalData;
            // The new fill is the cumulative quantity minus what the order already records. For
            // example, CumQty 7 with FilledQuantity 5 gives 2. A report that adds nothing gives
            // zero or less and is dropped, so repeated reports do not count twice.
            var filledQty = msg.CumQty - order.FilledQuantity;
            if (filledQty <= 0)
                return;
            order.LastTime = DateTime.Now;

            DealReplyData newdeal;
            // If the increment equals the report's LastQty, it is one deal. Otherwise several
            // fills are folded together, and a summary deal is built from the previously filled
            // quantity.
            if (filledQty == msg.LastQty)
            {
                newdeal = DealReplyData.BuildDealbySingle(reply.DealTime, reply.DealPrice, filledQty);
            }
            else
            {
                newdeal = DealReplyData.BuildDealbySummary(reply.DealTime, reply.DealPrice, filledQty, order.FilledQuantity);
            }
            // DealDone once the total reaches the ordered quantity (e.g. 5 filled + 2 new against
            // 7 ordered); otherwise OnDeal. It is computed from FilledQuantity as read above,
            // before `_orderPool.OnDeal` runs.
            DealReplyFlag flag = (order.FilledQuantity + filledQty >= order.O_Quantity) ? DealReplyFlag.DealDone : DealReplyFlag.OnDeal;
            _orderPool.OnDeal(newdeal, reply, order);
            OnDealReply?.Invoke(flag, order, newdeal);
        }
        #endregion
    }
}
