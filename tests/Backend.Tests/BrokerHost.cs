/*
 * Hosts one broker of type T for a test and turns what it reports into text lines that the test
 * can wait for. The constructor builds the broker through Invoke on an STA thread that runs a
 * message loop. It then sets the broker's reply delegates, so each callback adds a formatted line
 * under the _lines lock and wakes any waiters. WaitFor and After look up those lines by prefix,
 * and _taken lets each line satisfy at most one WaitFor. Tests in this assembly run one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Core.BaseBroker;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Does the platform's part for a test: creates the broker on a thread that pumps window
    /// messages, sets the delegates the platform sets, and keeps what the broker reports as lines.
    /// </summary>
    internal sealed class BrokerHost<T> : IDisposable where T : BaseBroker
    {
        /// <summary>
        /// The field is static in a generic class, so each closed type T gets its own UI thread,
        /// started when BrokerHost&lt;T&gt; is first used.
        /// </summary>
        private static readonly Control _UI = StartUI();
        private readonly List<string> _lines = new List<string>();
        /// <summary>
        /// Holds indexes into _lines that WaitFor has returned; After reads this set but never adds
        /// to it.
        /// </summary>
        private readonly HashSet<int> _taken = new HashSet<int>();
        public readonly Dictionary<string, Order> Orders = new Dictionary<string, Order>();
        public readonly T Broker;

        private readonly string _logFile = Path.Combine(Application.StartupPath, "Log", typeof(T).Name + ".log");
        private readonly long _logStart;

        public BrokerHost(Func<T> create)
        {
            // Records the log's length now, so Logged skips lines written before this host
            // existed; this is 0 when there is no log file yet.
            _logStart = File.Exists(_logFile) ? new FileInfo(_logFile).Length : 0;
            // Invoke runs create on the UI thread and blocks until it returns.
            Broker = (T)_UI.Invoke(create);
            // The delegates are set after create returns, so a report that create itself raises is
            // not kept.
            Broker.OnConnectionState = (state, message) => Add($"STATE {state}: {message}");
            Broker.OnCanTradeAccList = (accounts, message) => Add($"ACCOUNTS {accounts.Count}");
            Broker.OnOrderReply = (flag, order, message, qty) => Add($"ORDER {order.OrderID} {flag} {order.State} qty={qty} {message}");
            Broker.OnDealReply = (flag, order, deal, message) => Add($"DEAL {order.OrderID} {flag} {deal.DealQty}@{deal.DealPrice} {(deal.IsSummary ? "summary" : "single")} filled={order.FilledQuantity}");
            Broker.OnQueryInventoryReply = inventory => Array.ForEach(inventory, i => Add($"INVENTORY {i.Account.AccNo}-{i.Account.SubNo} {i.Symbol} {i.BuySell} {i.Quantity}@{i.Price}"));
        }

        private static Control StartUI()
        {
            Control ui = null;
            var ready = new ManualResetEventSlim();
            // ready.Wait below returns only after ui is made and its handle created, so Invoke
            // never sees a null control.
            var thread = new Thread(() =>
            {
                ui = new Control();
                ui.CreateControl();
                ready.Set();
                // Application.Run without a form keeps the message loop pumping; IsBackground
                // keeps the thread from holding the process open.
                Application.Run();
            }) { IsBackground = true };
            // The apartment must be set before Start.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
            return ui;
        }

        private void Add(string line)
        {
            lock (_lines)
            {
                _lines.Add(line);
                Monitor.PulseAll(_lines);
            }
        }

        /// <summary>The first report not taken yet that starts with the text; fails after the timeout.</summary>
        public string WaitFor(string start, int seconds = 10)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            lock (_lines)
            {
                while (true)
                {
                    // Scanning from index 0 each time returns the earliest untaken match; two
                    // "ORDER" lines at 0 and 1 go to the first and second WaitFor("ORDER").
                    for (int i = 0; i < _lines.Count; i++)
                    {
                        if (_lines[i].StartsWith(start) && _taken.Add(i))
                        {
                            return _lines[i];
                        }
                    }
                    TimeSpan left = end - DateTime.Now;
                    if (left <= TimeSpan.Zero)
                    {
                        // Assert.Fail throws, which ends the loop and lists every line kept.
                        Assert.Fail($"no report starting \"{start}\" in:\n" + string.Join("\n", _lines));
                    }
                    // Wait releases the lock until a PulseAll in Add or the time left runs out,
                    // then loops to scan again.
                    Monitor.Wait(_lines, left);
                }
            }
        }

        /// <summary>The reports not taken yet that start with the text, after waiting a while for more.</summary>
        public List<string> After(int milliseconds, string start)
        {
            // Sleeps outside the lock so callbacks can keep adding lines; the lines returned stay
            // untaken.
            Thread.Sleep(milliseconds);
            lock (_lines)
            {
                return _lines.Where((l, i) => l.StartsWith(start) && !_taken.Contains(i)).ToList();
            }
        }

        public void Connect(string host, string id, string password, string param1 = "", string param2 = "")
        {
            Broker.Connect(new BrokerConnectParam { ConnectHost = host, ConnectID = id, ConnectPwd = password, ConnectParam_1 = param1, ConnectParam_2 = param2 });
        }

        public Order Send(int account, Symbol symbol, int qty, double price, OrderPType type = OrderPType.Limit, double trigger = 0)
        {
            // The account is an index into AccRecs.
            Order order = Broker.CreateOrder(Broker.AccRecs[account], symbol, price, qty, type, OrderEType.NewPosition, TimeInForce.RestOfDay);
            order.O_TriggerPrice = trigger;
            // The key is the OrderID the order has before SendOrder.
            Orders[order.OrderID] = order;
            Broker.SendOrder(order);
            return order;
        }

        /// <summary>The lines that the broker logged since it was created that contain the text.</summary>
        public string[] Logged(string text)
        {
            using (var reader = new StreamReader(_logFile))
            {
                reader.BaseStream.Seek(_logStart, SeekOrigin.Begin);
                // Only lines carrying this broker's BrokerDesc followed by ": " count; splitting
                // on '\n' leaves any '\r' on each line.
                return reader.ReadToEnd().Split('\n').Where(l => l.Contains(Broker.BrokerDesc + ": ") && l.Contains(text)).ToArray();
            }
        }

        public static object Call(object target, string method, params object[] args)
        {
            Type type = target.GetType();
            // Walks up the base types until one declares the method, so private methods of a base
            // class can be reached.
            while (type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly) == null)
            {
                type = type.BaseType;
            }
            try
            {
                return type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // Rethrows the method's own exception instead of the reflection wrapper, so tests
                // can assert on its type.
                throw e.InnerException;
            }
        }

        public void Dispose()
        {
            Broker.Disconnect();
            Broker.Dispose();
        }
    }
}
