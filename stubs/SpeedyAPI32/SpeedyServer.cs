// Stand-in for the Speedy order server: an in-process server with the address it takes
// connections on and a user table read from SpeedyServer.txt beside the program. It answers
// logons, new orders, cancels and recoveries with execution reports, raised on a thread that
// pumps window messages. What only the exchange or the server's side can cause is a public
// method: Fill and Drop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIns;

namespace SpeedyAPI32
{
    public sealed class SpeedyServer
    {
        public static SpeedyServer Instance { get; } = new SpeedyServer();

        private class User
        {
            public string ID, Password;
            public string[] Accounts;
        }

        private class ServerOrder
        {
            public string UserID, Account;
            public ExecutionReportMessage Last;
            public bool Working { get { return Last.OrderStatus == OrderStatusEnum.New || Last.OrderStatus == OrderStatusEnum.PartiallyFilled; } }
        }

        private readonly object _lock = new object();
        private readonly EventPump _pump = new EventPump("SpeedyAPI32");
        private readonly string _address;
        private readonly Dictionary<string, User> _users;
        private readonly HashSet<OrderConnectionClass> _connected = new HashSet<OrderConnectionClass>();
        private readonly Dictionary<OrderConnectionClass, string> _loggedOn = new Dictionary<OrderConnectionClass, string>();
        private readonly List<ServerOrder> _orders = new List<ServerOrder>();
        private long _lastID;

        private SpeedyServer()
        {
            string[] lines = File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SpeedyServer.txt"))
                .Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).ToArray();
            _address = lines[0].Trim();
            _users = lines.Skip(1).Select(l => l.Split('\t'))
                .Select(f => new User { ID = f[0], Password = f[1], Accounts = f[2].Split(',') })
                .ToDictionary(u => u.ID);
        }

        internal void Connect(OrderConnectionClass conn, string address)
        {
            lock (_lock)
            {
                if (address == _address && _connected.Add(conn))
                {
                    _pump.Post(conn.RaiseConnected);
                }
                else if (address != _address)
                {
                    _pump.Post(conn.RaiseDisconnected);
                }
            }
        }

        internal void Disconnect(OrderConnectionClass conn)
        {
            lock (_lock)
            {
                _loggedOn.Remove(conn);
                if (_connected.Remove(conn))
                {
                    _pump.Post(conn.RaiseDisconnected);
                }
            }
        }

        internal void Logon(OrderConnectionClass conn, string id, string password, string account)
        {
            lock (_lock)
            {
                LogonResultEnum result;
                string message;
                if (!_connected.Contains(conn) || !_users.TryGetValue(id ?? "", out User user) || user.Password != password || !user.Accounts.Contains(account))
                {
                    result = LogonResultEnum.InvalidLoginInformation;
                    message = "The logon ID, password or account is wrong";
                }
                else if (_loggedOn.Any(p => p.Value == id && p.Key != conn))
                {
                    result = LogonResultEnum.AlreadyLoggedOn;
                    message = id + " is logged on elsewhere";
                }
                else
                {
                    _loggedOn[conn] = id;
                    result = LogonResultEnum.Success;
                    message = id + " logged on";
                }
                int connectionID = _connected.Count;
                _pump.Post(() => conn.RaiseLogonReply(message, result, connectionID));
            }
        }

        internal long GenerateUniqueID()
        {
            lock (_lock)
            {
                return ++_lastID;
            }
        }

        /// <summary>Answers New with an order ID, or Rejected with the reason for a bad order.</summary>
        internal void NewOrder(OrderConnectionClass conn, NewOrderMessage msg)
        {
            lock (_lock)
            {
                var report = new ExecutionReportMessage
                {
                    NID = msg.NID, Symbol = msg.Symbol, BrokerID = msg.BrokerID, Side = msg.Side,
                    OrderQty = msg.OrderQty, LeavesQty = msg.OrderQty, Price = msg.Price, OrderStatus = OrderStatusEnum.New
                };
                _loggedOn.TryGetValue(conn, out string userID);
                report.Text = userID == null ? "Not logged on"
                    : !_users[userID].Accounts.Contains(msg.Account) ? "The account is not of this logon"
                    : msg.OrderQty <= 0 ? "The quantity must be above zero"
                    : string.IsNullOrEmpty(msg.Symbol) ? "No symbol"
                    : msg.OrderType == OrderTypeEnum.Null ? "No order type"
                    : msg.OrderType != OrderTypeEnum.Market && msg.OrderType != OrderTypeEnum.RangeMarket && msg.Price <= 0 ? "The price must be above zero"
                    : null;
                if (report.Text != null)
                {
                    report.OrderStatus = OrderStatusEnum.Rejected;
                    report.LeavesQty = 0;
                }
                else
                {
                    report.OrderID = "S" + (_orders.Count + 1).ToString("00000");
                }
                var order = new ServerOrder { UserID = userID, Account = msg.Account, Last = report };
                _orders.Add(order);
                Send(order, report);
            }
        }

        /// <summary>Answers Cancelled for a working order of the logon and account, Rejected otherwise.</summary>
        internal void CancelOrder(OrderConnectionClass conn, CancelOrderMessage msg)
        {
            lock (_lock)
            {
                _loggedOn.TryGetValue(conn, out string userID);
                ServerOrder order = _orders.FirstOrDefault(o => o.UserID != null && o.UserID == userID && o.Account == msg.Account && o.Last.NID == msg.NID);
                bool working = order != null && order.Working;
                ExecutionReportMessage report = working ? order.Last.Next(OrderStatusEnum.Cancelled)
                    : order?.Last.Next(OrderStatusEnum.Rejected) ?? new ExecutionReportMessage { NID = msg.NID, OrderID = msg.OrderID, Symbol = msg.Symbol, OrderStatus = OrderStatusEnum.Rejected };
                if (working)
                {
                    report.LeavesQty = 0;
                    order.Last = report;
                }
                else
                {
                    report.Text = "No working order to cancel";
                }
                _pump.Post(() => conn.RaiseExecutionReport(report, ExecDupEnum.NewExecution));
            }
        }

        /// <summary>Replays the latest report of each order of the logon, then OnRecoverFinished with their count.</summary>
        internal void Recover(OrderConnectionClass conn)
        {
            lock (_lock)
            {
                _loggedOn.TryGetValue(conn, out string userID);
                List<ExecutionReportMessage> reports = _orders.Where(o => o.UserID != null && o.UserID == userID).Select(o => o.Last).ToList();
                foreach (ExecutionReportMessage report in reports)
                {
                    _pump.Post(() => conn.RaiseExecutionReport(report, ExecDupEnum.PossibleDuplicate));
                }
                _pump.Post(() => conn.RaiseRecoverFinished(reports.Count));
            }
        }

        /// <summary>Sends the report to every connection logged on as the order's user.</summary>
        private void Send(ServerOrder order, ExecutionReportMessage report)
        {
            foreach (OrderConnectionClass conn in _loggedOn.Where(p => p.Value == order.UserID).Select(p => p.Key).ToList())
            {
                _pump.Post(() => conn.RaiseExecutionReport(report, ExecDupEnum.NewExecution));
            }
        }

        /// <summary>
        /// The exchange fills a working order, found by its order ID or its NID. Returns false when
        /// no working order has the key.
        /// </summary>
        public bool Fill(string key, int qty, double price)
        {
            lock (_lock)
            {
                ServerOrder order = _orders.FirstOrDefault(o => o.Working && (o.Last.OrderID == key || o.Last.NID.ToString() == key));
                if (order == null || qty <= 0)
                {
                    return false;
                }
                qty = Math.Min(qty, order.Last.LeavesQty);
                ExecutionReportMessage report = order.Last.Next(qty == order.Last.LeavesQty ? OrderStatusEnum.Filled : OrderStatusEnum.PartiallyFilled);
                report.CumQty += qty;
                report.LastQty = qty;
                report.LeavesQty -= qty;
                report.Price = price;
                order.Last = report;
                Send(order, report);
                return true;
            }
        }

        /// <summary>The server drops every connection.</summary>
        public void Drop()
        {
            lock (_lock)
            {
                foreach (OrderConnectionClass conn in _connected.ToList())
                {
                    Disconnect(conn);
                }
            }
        }
    }
}
