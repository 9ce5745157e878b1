// Stand-in for the host trading platform that loads broker plug-ins: the order pool that files
// each order under its keys and hands each broker reply to the broker with the order it is for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Core.BaseBroker
{
    public enum ReplyType { Send, Order, Cancel, Deal }

    /// <summary>
    /// One reply from a broker's API. SearchKeys find the order; NewKey is a key that the reply
    /// gives the order from now on.
    /// </summary>
    public class ReplyWork
    {
        public ReplyType Type { get; private set; }
        public string[] SearchKeys { get; private set; }
        public string NewKey { get; private set; }
        public bool RequestSuccess { get; private set; }
        public string Message { get; private set; }
        public object OriginalData { get; private set; }
        public int LeftQty { get; private set; }
        public int DealQty { get; private set; }
        public double DealPrice { get; private set; }
        public string DealTime { get; private set; }

        private static ReplyWork Build(ReplyType type, bool success, string[] keys, string newKey, string message, object data)
        {
            return new ReplyWork { Type = type, RequestSuccess = success, SearchKeys = keys, NewKey = newKey, Message = message, OriginalData = data };
        }

        public static ReplyWork BuildSendOKReply(string key, string newKey, string message, object data) { return BuildSendOKReply(new[] { key }, newKey, message, data); }
        public static ReplyWork BuildSendOKReply(string[] keys, string newKey, string message, object data) { return Build(ReplyType.Send, true, keys, newKey, message, data); }
        public static ReplyWork BuildSendFailedReply(string key, string newKey, string message, object data) { return Build(ReplyType.Send, false, new[] { key }, newKey, message, data); }
        public static ReplyWork BuildOrderOKReply(string key, string newKey, string orderNo, string message, object data) { return BuildOrderOKReply(new[] { key }, newKey, orderNo, message, data); }
        public static ReplyWork BuildOrderOKReply(string[] keys, string newKey, string orderNo, string message, object data) { return Build(ReplyType.Order, true, keys, newKey, message, data); }
        public static ReplyWork BuildOrderFailedReply(string key, string newKey, string orderNo, string message, object data) { return BuildOrderFailedReply(new[] { key }, newKey, orderNo, message, data); }
        public static ReplyWork BuildOrderFailedReply(string[] keys, string newKey, string orderNo, string message, object data) { return Build(ReplyType.Order, false, keys, newKey, message, data); }
        public static ReplyWork BuildCancelFailedReply(string[] keys, string message, object data) { return Build(ReplyType.Cancel, false, keys, null, message, data); }
        public static ReplyWork BuildCancelOKReply(string key, int leftQty, double price, string message, object data) { return BuildCancelOKReply(new[] { key }, leftQty, price, message, data); }

        /// <summary>leftQty is what stays working after the cancel; 0 cancels the rest of the order.</summary>
        public static ReplyWork BuildCancelOKReply(string[] keys, int leftQty, double price, string message, object data)
        {
            ReplyWork reply = Build(ReplyType.Cancel, true, keys, null, message, data);
            reply.LeftQty = leftQty;
            return reply;
        }

        public static ReplyWork BuildDealReply(string key, int qty, double price, string time, string message, object data)
        {
            ReplyWork reply = Build(ReplyType.Deal, true, new[] { key }, null, message, data);
            reply.DealQty = qty;
            reply.DealPrice = price;
            reply.DealTime = time;
            return reply;
        }
    }

    /// <summary>One deal as the platform records it; a summary deal stands for several fills.</summary>
    public class DealReplyData
    {
        public string DealTime { get; private set; }
        public double DealPrice { get; private set; }
        public int DealQty { get; private set; }
        public bool IsSummary { get; private set; }

        public static DealReplyData BuildDealbySingle(string time, double price, int qty)
        {
            return new DealReplyData { DealTime = time, DealPrice = price, DealQty = qty };
        }

        public static DealReplyData BuildDealbySummary(string time, double price, int qty, int filledBefore)
        {
            return new DealReplyData { DealTime = time, DealPrice = price, DealQty = qty, IsSummary = true };
        }
    }

    /// <summary>
    /// Files each order under its keys. SendWork queues a reply; one worker thread takes the
    /// replies in arrival order, finds the order by any of the reply's SearchKeys and hands both
    /// to the broker's Process…Reply. A reply whose order is not filed yet waits until a key of
    /// its is filed.
    /// </summary>
    public class OrderPool
    {
        private readonly BaseBroker _broker;
        private readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();
        private readonly List<ReplyWork> _waiting = new List<ReplyWork>();
        private readonly BlockingCollection<ReplyWork> _queue = new BlockingCollection<ReplyWork>();

        internal OrderPool(BaseBroker broker)
        {
            _broker = broker;
            new Thread(Work) { IsBackground = true, Name = "OrderPool" }.Start();
        }

        public void SendWork(ReplyWork reply) { _queue.Add(reply); }

        private void Work()
        {
            foreach (ReplyWork reply in _queue.GetConsumingEnumerable())
            {
                Order order;
                lock (_orders)
                {
                    order = reply.SearchKeys.Where(k => k != null && _orders.ContainsKey(k)).Select(k => _orders[k]).FirstOrDefault();
                    if (order == null)
                    {
                        _waiting.Add(reply);
                        continue;
                    }
                }
                try
                {
                    _broker.DispatchReply(reply, order);
                }
                catch (Exception e)
                {
                    _broker.ErrorLog($"{reply.Type} reply [{string.Join(",", reply.SearchKeys)}]: {e.Message}");
                }
            }
        }

        private void File(string key, Order order)
        {
            if (string.IsNullOrEmpty(key))
            {
                return;
            }
            lock (_orders)
            {
                _orders[key] = order;
                foreach (ReplyWork reply in _waiting.Where(r => r.SearchKeys.Contains(key)).ToList())
                {
                    _waiting.Remove(reply);
                    _queue.Add(reply);
                }
            }
        }

        public void OnOrderSend(string key, Order order)
        {
            order.SendingKey = key;
            order.State = OrderState.Sending;
            File(key, order);
        }

        public void OnSendOk(ReplyWork reply, Order order)
        {
            File(reply.NewKey, order);
            if (order.State == OrderState.Sending)
            {
                order.State = OrderState.SendOK;
            }
        }

        public void OnSendFailed(ReplyWork reply, Order order)
        {
            order.State = OrderState.SendFailed;
        }

        public void OnOrderOk(ReplyWork reply, Order order)
        {
            File(reply.NewKey, order);
            if (order.FilledQuantity == 0 && order.State != OrderState.Canceled)
            {
                order.State = OrderState.Ordered;
            }
        }

        public void OnOrderFailed(ReplyWork reply, Order order)
        {
            order.State = OrderState.OrderFailed;
        }

        public void OnOrderCancel(string key, Order order)
        {
            File(key, order);
            if (order.State == OrderState.Ordered || order.State == OrderState.PFilled)
            {
                order.State = OrderState.Canceling;
            }
        }

        public void OnCancelOk(ReplyWork reply, Order order)
        {
            int working = order.O_Quantity - order.FilledQuantity - order.CanceledQuantity;
            order.CanceledQuantity += Math.Max(0, working - reply.LeftQty);
            order.State = reply.LeftQty > 0 ? WorkingState(order) : OrderState.Canceled;
        }

        public void OnCancelFailed(ReplyWork reply, Order order)
        {
            order.State = WorkingState(order);
        }

        public void OnDeal(DealReplyData deal, ReplyWork reply, Order order)
        {
            order.FilledQuantity += deal.DealQty;
            order.LastTime = DateTime.Now;
            order.State = order.FilledQuantity >= order.O_Quantity ? OrderState.Filled : OrderState.PFilled;
        }

        private static OrderState WorkingState(Order order)
        {
            return order.FilledQuantity >= order.O_Quantity ? OrderState.Filled : order.FilledQuantity > 0 ? OrderState.PFilled : OrderState.Ordered;
        }
    }
}
