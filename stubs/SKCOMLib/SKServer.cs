// Stand-in for the servers behind Capital's order API: an in-process server with a user table and
// an overseas product list read from data files beside the program. It answers logins, accounts,
// orders, cancels and open-interest queries, and raises the API's events on a thread that pumps
// window messages, as a COM component does. What only the exchange or the broker's side can
// cause is a public method: Fill, Announce, Drop and HoldSendReplies.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StandIns;

namespace SKCOMLib
{
    public sealed class SKServer
    {
        public static SKServer Instance { get; } = new SKServer();

        private static readonly Dictionary<int, string> _MESSAGES = new Dictionary<int, string>
        {
            { 0, "OK" }, { 1, "VIP member" }, { 5, "Order accepted with a note" },
            { 101, "Login ID or password is wrong" }, { 102, "Not logged in" },
            { 103, "The account does not belong to this login" }, { 104, "No working order has this key" },
            { 105, "The order quantity must be above zero" }, { 106, "The price is not valid" },
            { 107, "No certificate for this ID" }, { 1035, "The certificate cannot be read" },
            { 2003, "Already logged in" }, { 2005, "The certificate is already read" },
            { 2018, "The order API declaration is not signed" }, { 2019, "The order API declaration state is not available" },
            { 3021, "The reply connection was lost" }, { 3022, "The reply connection was taken over" },
        };

        internal Action<string, string> Account, NewData, ReplyMessage;
        internal Action<int, int, string> AsyncOrder;
        internal Action<string> OpenInterest, OverseaOpenInterest, RealBalance, OverseaFuture, Complete;
        internal Action<string, int> ReplyConnection, ReplyDisconnect;

        private class User
        {
            public string ID, Password;
            public int MemberType, Cert;
            public string[] AccountLines;
        }

        /// <summary>An order as the client sends it; Price is the price string, Numerator the overseas fraction.</summary>
        internal class Request
        {
            public string Market, Account, Exchange = "", StockNo, YearMonth = "", Price, Numerator;
            public short BuySell;
            public int Qty;
            public bool Stop;
        }

        private class ServerOrder
        {
            public Request Request;
            public string LoginID, KeyNo, SeqNo, OrderNo, SmartKey;
            public double Price;
            public int Filled;
            public bool Working, AtExchange;
        }

        private class Execution
        {
            public ServerOrder Order;
            public int Qty;
            public double Price;
        }

        private readonly object _lock = new object();
        private readonly EventPump _pump = new EventPump("SKCOMLib");
        private readonly Dictionary<string, User> _users;
        private readonly string[] _products;
        private readonly HashSet<string> _loggedIn = new HashSet<string>();
        private readonly HashSet<string> _replyConnected = new HashSet<string>();
        private readonly HashSet<string> _certRead = new HashSet<string>();
        private readonly List<ServerOrder> _orders = new List<ServerOrder>();
        private readonly List<Execution> _fills = new List<Execution>();
        private readonly List<Action> _heldReplies = new List<Action>();
        private bool _holding;
        private int _lastNumber;

        private SKServer()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            _users = DataLines(Path.Combine(dir, "SKServerUsers.txt"))
                .Select(l => l.Split('\t'))
                .Select(f => new User { ID = f[0], Password = f[1], MemberType = int.Parse(f[2]), Cert = int.Parse(f[3]), AccountLines = f[4].Split('|') })
                .ToDictionary(u => u.ID);
            _products = DataLines(Path.Combine(dir, "SKServerProducts.txt")).ToArray();
        }

        private static IEnumerable<string> DataLines(string path)
        {
            return File.ReadAllLines(path).Where(l => l.Trim().Length > 0 && !l.StartsWith("#"));
        }

        internal static string GetMessage(int code)
        {
            return _MESSAGES.TryGetValue(code, out string message) ? message : "Code " + code;
        }

        /// <summary>Hands the event to each subscriber on the event thread, one call a subscriber, as a COM connection point does.</summary>
        private void Raise(Delegate handlers, params object[] args)
        {
            foreach (Delegate handler in handlers?.GetInvocationList() ?? new Delegate[0])
            {
                _pump.Post(() => handler.DynamicInvoke(args));
            }
        }

        /// <summary>Send replies wait while they are held.</summary>
        private void Reply(Action reply)
        {
            if (_holding)
            {
                _heldReplies.Add(reply);
            }
            else
            {
                reply();
            }
        }

        private string NextNumber()
        {
            return (++_lastNumber).ToString("0000000000000");
        }

        internal int Login(string id, string password)
        {
            lock (_lock)
            {
                if (!_users.TryGetValue(id ?? "", out User user) || user.Password != password)
                {
                    return 101;
                }
                return _loggedIn.Add(id) ? 0 : 2003;
            }
        }

        internal int GetLoginType(string id)
        {
            lock (_lock)
            {
                return _loggedIn.Contains(id) ? _users[id].MemberType : 102;
            }
        }

        /// <summary>The certificate of the user whose login ID or account ID this is.</summary>
        internal int ReadCert(string id)
        {
            lock (_lock)
            {
                // The certificate result comes from the Cert column of the user table, and any
                // nonzero value there is returned as the error code. The library instead reads a
                // certificate installed on the machine.
                User user = _users.Values.FirstOrDefault(u => u.ID == id || u.AccountLines.Any(l => l.Split(',')[4] == id));
                if (user == null)
                {
                    return 107;
                }
                if (user.Cert != 0)
                {
                    return user.Cert;
                }
                return _certRead.Add(id) ? 0 : 2005;
            }
        }

        /// <summary>Each logged-in user's account lines, then OnComplete for that user.</summary>
        internal int GetUserAccount()
        {
            lock (_lock)
            {
                if (_loggedIn.Count == 0)
                {
                    return 102;
                }
                foreach (string id in _loggedIn)
                {
                    foreach (string line in _users[id].AccountLines)
                    {
                        Raise(Account, id, line);
                    }
                    Raise(Complete, id);
                }
                return 0;
            }
        }

        internal int GetOverseaFutures()
        {
            foreach (string line in _products)
            {
                Raise(OverseaFuture, line);
            }
            return 0;
        }

        internal int ConnectReply(string id)
        {
            lock (_lock)
            {
                if (!_loggedIn.Contains(id))
                {
                    return 102;
                }
                _replyConnected.Add(id);
                Raise(ReplyConnection, id, 0);
                return 0;
            }
        }

        internal int CloseReply(string id)
        {
            lock (_lock)
            {
                if (_loggedIn.Contains(id))
                {
                    _replyConnected.Remove(id);
                    Raise(ReplyDisconnect, id, 0);
                }
                return 0;
            }
        }

        /// <summary>
        /// Checks the login and the account, then answers later: OnAsyncOrder with the order's key
        /// and its "N" report. A stop order for TAIFEX waits on the server as a smart order until a
        /// fill triggers it; an overseas stop order is answered with code 5.
        /// </summary>
        internal int Send(string loginID, bool async, Request request, out string message)
        {
            lock (_lock)
            {
                int code = !_loggedIn.Contains(loginID) ? 102 : !OwnsAccount(loginID, request.Account) ? 103 : 0;
                message = GetMessage(code);
                if (code != 0)
                {
                    return code;
                }
                int threadID = ++_lastNumber;
                var order = new ServerOrder { Request = request, LoginID = loginID, KeyNo = NextNumber(), SeqNo = NextNumber(), OrderNo = "O" + (_lastNumber % 100000).ToString("00000") };
                message = async ? threadID.ToString() : order.KeyNo;
                int error = request.Qty <= 0 ? 105 : !ParsePrice(request, out order.Price) ? 106 : 0;
                bool smart = request.Stop && request.Market != "OF";
                if (error == 0)
                {
                    order.Working = true;
                    order.SmartKey = smart ? "S" + order.KeyNo.Substring(5) : null;
                    _orders.Add(order);
                }
                Reply(() =>
                {
                    if (error != 0)
                    {
                        Raise(AsyncOrder, threadID, error, GetMessage(error));
                    }
                    else if (smart)
                    {
                        Raise(AsyncOrder, threadID, 0, $"STP：{order.SmartKey} KEY:{order.KeyNo.Substring(0, 6)}-{order.KeyNo.Substring(6)} accepted");
                    }
                    else
                    {
                        Raise(AsyncOrder, threadID, request.Stop ? 5 : 0, request.Stop ? "ORDER OK#KEY:" + order.KeyNo : order.KeyNo);
                        ToExchange(order);
                    }
                });
                return 0;
            }
        }

        private bool OwnsAccount(string loginID, string account)
        {
            return _users[loginID].AccountLines.Select(l => l.Split(',')).Any(f => f[1] + f[3] == account);
        }

        /// <summary>Market orders ("M", "P") take no price; an overseas price adds its fraction of the product's denominator.</summary>
        private bool ParsePrice(Request request, out double price)
        {
            price = 0;
            if (request.Price == "M" || request.Price == "P")
            {
                return true;
            }
            if (!double.TryParse(request.Price, NumberStyles.Float, CultureInfo.InvariantCulture, out price))
            {
                return false;
            }
            if (request.Market == "OF" && double.TryParse(request.Numerator, NumberStyles.Float, CultureInfo.InvariantCulture, out double numerator))
            {
                string[] product = _products.Select(l => l.Split(';')).FirstOrDefault(f => f[2] == request.StockNo && f[4] == request.YearMonth);
                if (product == null)
                {
                    return false;
                }
                price += numerator / int.Parse(product[5]);
            }
            return price > 0 || request.Market == "OF";
        }

        private void ToExchange(ServerOrder order)
        {
            order.AtExchange = true;
            Raise(NewData, order.LoginID, Report(order, "N", order.Request.Qty, 0, order.Request.Qty, order.Price));
        }

        /// <summary>A 48-field report line, in the layout that the broker's NewData reads.</summary>
        private static string Report(ServerOrder order, string type, int qty, int beforeQty, int afterQty, double price)
        {
            var f = new string[48];
            f[0] = order.KeyNo;
            f[1] = order.Request.Market;
            f[2] = type;
            f[3] = "N";
            f[5] = order.Request.Account;
            f[6] = order.Request.BuySell == 0 ? "B" : "S";
            f[7] = order.Request.Exchange;
            f[8] = order.Request.StockNo;
            f[10] = order.OrderNo;
            f[11] = price.ToString(CultureInfo.InvariantCulture);
            f[20] = qty.ToString();
            f[21] = beforeQty.ToString();
            f[22] = afterQty.ToString();
            f[23] = f[29] = DateTime.Now.ToString("yyyyMMdd");
            f[24] = DateTime.Now.ToString("HH:mm:ss");
            f[26] = order.LoginID;
            f[47] = order.SeqNo;
            return string.Join(",", f.Select(x => x ?? ""));
        }

        /// <summary>Cancels the rest of a working order found by its key, or a smart order by its smart key.</summary>
        internal int Cancel(string loginID, string account, string key, out string message)
        {
            lock (_lock)
            {
                ServerOrder order = _orders.FirstOrDefault(o => o.Working && o.LoginID == loginID && o.Request.Account == account && (o.KeyNo == key || o.SmartKey == key));
                int code = !_loggedIn.Contains(loginID) ? 102 : order == null ? 104 : 0;
                message = GetMessage(code);
                if (order != null)
                {
                    order.Working = false;
                    int left = order.Request.Qty - order.Filled;
                    if (order.AtExchange)
                    {
                        Raise(NewData, loginID, Report(order, "C", left, left, 0, order.Price));
                    }
                }
                return code;
            }
        }

        /// <summary>
        /// Open interest of the account in one market (TF covers futures and options), from the
        /// server's own fills: one line a position, or a "##" line when there is none.
        /// </summary>
        internal int QueryPositions(string loginID, string account, string market)
        {
            lock (_lock)
            {
                if (!_loggedIn.Contains(loginID))
                {
                    return 102;
                }
                if (!OwnsAccount(loginID, account))
                {
                    return 103;
                }
                // Positions come only from Fill calls made in this process, so every account
                // starts each run with no open interest. The broker's own servers report the
                // account's actual holdings.
                var positions = _fills
                    .Where(x => x.Order.Request.Account == account && (x.Order.Request.Market == market || (market == "TF" && x.Order.Request.Market == "TO")))
                    .GroupBy(x => new { x.Order.LoginID, x.Order.Request.Market, x.Order.Request.Exchange, x.Order.Request.StockNo, x.Order.Request.YearMonth })
                    .Select(g => new { g.Key, Net = g.Sum(x => x.Order.Request.BuySell == 0 ? x.Qty : -x.Qty), Fills = g.ToList() })
                    .Where(p => p.Net != 0)
                    .ToList();
                Action<string> handlers = market == "TF" ? OpenInterest : market == "OF" ? OverseaOpenInterest : RealBalance;
                if (positions.Count == 0)
                {
                    string[] none = new string[market == "OF" ? 13 : 12];
                    none[0] = "##";
                    none[market == "OF" ? 2 : 1] = account;
                    Raise(handlers, string.Join(",", none));
                }
                foreach (var p in positions)
                {
                    short side = (short)(p.Net > 0 ? 0 : 1);
                    var sameSide = p.Fills.Where(x => x.Order.Request.BuySell == side).ToList();
                    double price = sameSide.Sum(x => x.Price * x.Qty) / sameSide.Sum(x => x.Qty);
                    string bs = p.Net > 0 ? "B" : "S";
                    string line = market == "OF"
                        ? string.Join(",", p.Key.Exchange, "", account, p.Key.YearMonth.PadRight(7) + p.Key.StockNo, "", bs, Math.Abs(p.Net), "", Math.Round(price * 100000), "", "", p.Key.LoginID, account)
                        : market == "TF"
                        ? string.Join(",", p.Key.Market, account, p.Key.StockNo, bs, Math.Abs(p.Net), 0, Math.Round(price * 1000), "", "", "", p.Key.LoginID, account)
                        : string.Join(",", account, p.Key.StockNo, p.Net, price.ToString(CultureInfo.InvariantCulture));
                    Raise(handlers, line);
                }
                return 0;
            }
        }

        /// <summary>
        /// The exchange fills a working order, found by its key, order number or smart key: a smart
        /// order goes to the exchange first. Returns false when no working order has the key.
        /// </summary>
        public bool Fill(string key, int qty, double price)
        {
            lock (_lock)
            {
                ServerOrder order = _orders.FirstOrDefault(o => o.Working && (o.KeyNo == key || o.OrderNo == key || o.SmartKey == key));
                if (order == null || qty <= 0)
                {
                    return false;
                }
                if (!order.AtExchange)
                {
                    ToExchange(order);
                }
                qty = Math.Min(qty, order.Request.Qty - order.Filled);
                order.Filled += qty;
                order.Working = order.Filled < order.Request.Qty;
                _fills.Add(new Execution { Order = order, Qty = qty, Price = price });
                Raise(NewData, order.LoginID, Report(order, "D", qty, 0, order.Request.Qty - order.Filled, price));
                return true;
            }
        }

        /// <summary>The broker announces a message to every user whose reply connection is up.</summary>
        public void Announce(string text)
        {
            lock (_lock)
            {
                foreach (string id in _replyConnected)
                {
                    Raise(ReplyMessage, id, text);
                }
            }
        }

        /// <summary>The server drops every reply connection with the code.</summary>
        public void Drop(int code)
        {
            lock (_lock)
            {
                foreach (string id in _replyConnected.ToList())
                {
                    _replyConnected.Remove(id);
                    Raise(ReplyDisconnect, id, code);
                }
            }
        }

        /// <summary>While held, the answers to sent orders wait; releasing sends them in order.</summary>
        public void HoldSendReplies(bool hold)
        {
            lock (_lock)
            {
                _holding = hold;
                if (!hold)
                {
                    _heldReplies.ForEach(r => r());
                    _heldReplies.Clear();
                }
            }
        }
    }
}
