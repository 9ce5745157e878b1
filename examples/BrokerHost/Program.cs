// The start: does the host platform's part for one broker plug-in. It creates the broker on its
// UI thread, runs the window message loop, reads typed commands from standard input and prints
// what the broker reports. fill, announce, drop and hold act on the stand-in servers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Core.BaseBroker;
using SKCOMLib;
using SpeedyAPI32;

namespace BrokerHost
{
    /// <summary>
    /// Two threads share the work: Main's thread owns the broker and the message loop, and a
    /// background thread reads standard input and calls Run for each line. The broker's callbacks
    /// only print.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed whenever Run returns false, so a mistyped or unknown command shows the whole
        /// list.
        /// </summary>
        private const string USAGE = @"commands:
  connect <host> <id> <password> [param1] [param2]      (- for an empty value)
  order <account#> <symbol> <buy|sell> <qty> <price> <limit|market|range|stop|stoplimit|stopmarket> <rod|ioc|fok> [trigger]
        symbol: 2330.TWSE, 202703.TX.TAIFEX, TXO18000C7.TAIFEX or 202703.ES.CME
  cancel <order#>
  inventory <account#>
  query <account#>
  disconnect
  fill <order#> <qty> <price>      (the exchange fills an order)
  announce <text>                  (the broker announces a message)
  drop <code>                      (the server drops the connection)
  hold <on|off>                    (the server holds its answers to sent orders)
  quit";

        /// <summary>
        /// Set once in Main, before the input thread starts, so every command finds it set.
        /// </summary>
        private static BaseBroker _broker;
        /// <summary>
        /// Orders by OrderID, for cancel and fill. Only the input thread reads or writes it, so it
        /// takes no lock.
        /// </summary>
        private static readonly Dictionary<string, Order> _orders = new Dictionary<string, Order>();

        /// <summary>
        /// Main's thread runs Application.Run, so it is marked as a single-threaded apartment, as
        /// Windows Forms and COM components expect.
        /// </summary>
        [STAThread]
        public static int Main(string[] args)
        {
            // Exactly one argument that names one of the two brokers; anything else exits with 1.
            if (args.Length != 1 || (args[0] != "CapitalBroker" && args[0] != "CapitalSpeedyBroker"))
            {
                Console.WriteLine("usage: BrokerHost CapitalBroker|CapitalSpeedyBroker");
                return 1;
            }
            // UTF-8 without a byte order mark, so no mark bytes come before the first line of
            // output.
            Console.OutputEncoding = new System.Text.UTF8Encoding(false);
            // The cast gives both branches of the conditional the type BaseBroker.
            _broker = args[0] == "CapitalBroker" ? new CapitalBroker.CapitalBroker() : (BaseBroker)new CapitalSpeedyBroker.CapitalSpeedyBroker();
            // The callbacks are set before the input thread starts, so no connect can report
            // before they are in place.
            _broker.OnConnectionState = (state, message) => Print($"STATE {state}: {message}");
            _broker.OnCanTradeAccList = (accounts, message) =>
            {
                Print("ACCOUNTS");
                // Numbered from 1, the numbers that Account takes back, so entry 1 is accounts[0].
                for (int i = 0; i < accounts.Count; i++)
                {
                    Print($"  {i + 1}. {accounts[i]}");
                }
            };
            _broker.OnOrderReply = (flag, order, message, quantity) =>
                Print($"ORDER #{order.OrderID} {flag} state={order.State} qty={quantity} filled={order.FilledQuantity} canceled={order.CanceledQuantity} {message}");
            _broker.OnDealReply = (flag, order, deal, message) =>
                Print($"DEAL #{order.OrderID} {flag} {deal.DealQty}@{deal.DealPrice}{(deal.IsSummary ? " (summary)" : "")} filled={order.FilledQuantity}/{order.O_Quantity} state={order.State}");
            _broker.OnQueryInventoryReply = inventory =>
            {
                foreach (RpInventory inv in inventory)
                {
                    Print($"INVENTORY {inv.Account.BranchNo}{inv.Account.AccNo} {inv.Symbol} {inv.BuySell} {inv.Quantity}@{inv.Price}");
                }
            };
            // The control is created on Main's thread so that the input thread can later use its
            // BeginInvoke to run code on the thread of the message loop.
            var ui = new Control();
            ui.CreateControl();
            // A background thread, so it cannot keep the process alive once Main returns, even
            // while it is blocked in ReadLine.
            new Thread(() =>
            {
                string line;
                // End of input, where ReadLine gives null, or the word quit ends the loop.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    try
                    {
                        // RemoveEmptyEntries turns runs of spaces into single separators, so
                        // "cancel   3" gives two words.
                        if (!Run(line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
                        {
                            Print(USAGE);
                        }
                    }
                    catch (Exception e)
                    {
                        // A command that throws is reported, and the loop goes on with the next
                        // line.
                        Print("error: " + e.Message);
                    }
                }
                // Application.ExitThread must run on the loop's thread. Posting it through ui ends
                // Application.Run below, and the broker is disposed after that.
                ui.BeginInvoke(new MethodInvoker(Application.ExitThread));
            }) { IsBackground = true }.Start();
            // Runs without a form until ExitThread is posted.
            Application.Run();
            _broker.Dispose();
            return 0;
        }

        private static void Print(string text)
        {
            Console.WriteLine(">> " + text);
        }

        /// <summary>
        /// A "-" and a missing word both give "". For example, "connect - id pw" gives an empty
        /// host, and param1 and param2 are empty when they are left out.
        /// </summary>
        private static string Value(string[] words, int index)
        {
            return words.Length > index && words[index] != "-" ? words[index] : "";
        }

        /// <summary>Runs one command; false when its fields are missing or wrong.</summary>
        private static bool Run(string[] words)
        {
            // A blank line does nothing and prints no usage.
            if (words.Length == 0)
            {
                return true;
            }
            // Each case's when clause checks the word count and the arguments. When none matches,
            // control falls through to false and the caller prints the usage.
            switch (words[0])
            {
                // The ID and password are taken as typed, so a "-" is sent literally there; only
                // the host and the two params go through Value.
                case "connect" when words.Length >= 4 && words.Length <= 6:
                    _broker.Connect(new BrokerConnectParam
                    {
                        ConnectHost = Value(words, 1), ConnectID = words[2], ConnectPwd = words[3],
                        ConnectParam_1 = Value(words, 4), ConnectParam_2 = Value(words, 5)
                    });
                    return true;
                case "order" when words.Length >= 8 && words.Length <= 9:
                    return SendOrder(words);
                // An unknown order number fails the guard and counts as a wrong command.
                case "cancel" when words.Length == 2 && _orders.ContainsKey(words[1]):
                    _broker.CancelOrder(_orders[words[1]]);
                    return true;
                // Account is called twice, once in the guard and once for the query.
                case "inventory" when words.Length == 2 && Account(words[1]) != null:
                    _broker.QueryInventory(Account(words[1]));
                    return true;
                case "query" when words.Length == 2 && Account(words[1]) != null:
                    _broker.QueryOrder(Account(words[1]));
                    return true;
                case "disconnect" when words.Length == 1:
                    _broker.Disconnect();
                    return true;
                // Fill acts on the order server directly and finds the order by its AmendOrderKey,
                // not by its OrderID. An order without a key is looked up as "".
                case "fill" when words.Length == 4 && _orders.ContainsKey(words[1]) && int.TryParse(words[2], out int qty) && double.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out double price):
                    string key = _orders[words[1]].AmendOrderKey ?? "";
                    // The server is chosen by the broker's type: SKServer for CapitalBroker,
                    // SpeedyServer otherwise.
                    bool filled = _broker is CapitalBroker.CapitalBroker ? SKServer.Instance.Fill(key, qty, price) : SpeedyServer.Instance.Fill(key, qty, price);
                    Print(filled ? "filled" : "no working order " + words[1]);
                    return true;
                // The text goes to SKServer whichever broker runs. The words are joined with
                // single spaces, so extra spaces in the text are lost.
                case "announce" when words.Length >= 2:
                    SKServer.Instance.Announce(string.Join(" ", words, 1, words.Length - 1));
                    return true;
                // The code reaches only SKServer. SpeedyServer.Drop takes none, though the code
                // must still parse as a number.
                case "drop" when words.Length == 2 && int.TryParse(words[1], out int code):
                    if (_broker is CapitalBroker.CapitalBroker)
                    {
                        SKServer.Instance.Drop(code);
                    }
                    else
                    {
                        SpeedyServer.Instance.Drop();
                    }
                    return true;
                // Acts on SKServer whichever broker runs.
                case "hold" when words.Length == 2 && (words[1] == "on" || words[1] == "off"):
                    SKServer.Instance.HoldSendReplies(words[1] == "on");
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A 1-based index into AccRecs: with two accounts, "2" gives the second, and "0" or "3"
        /// gives null.
        /// </summary>
        private static AccRec Account(string number)
        {
            List<AccRec> accounts = _broker.AccRecs;
            return int.TryParse(number, out int i) && i >= 1 && i <= accounts.Count ? accounts[i - 1] : null;
        }

        /// <summary>
        /// Checks every field before anything is created. Any bad field returns false, so the usage
        /// is printed and no order exists.
        /// </summary>
        private static bool SendOrder(string[] words)
        {
            AccRec account = Account(words[1]);
            Symbol symbol = ParseSymbol(words[2]);
            if (account == null || symbol == null || (words[3] != "buy" && words[3] != "sell")
                || !int.TryParse(words[4], out int qty) || qty <= 0
                || !double.TryParse(words[5], NumberStyles.Float, CultureInfo.InvariantCulture, out double price)
                || !Enum.TryParse(words[6], true, out OrderPType ptype) || int.TryParse(words[6], out _)
                || !TryParseTif(words[7], out TimeInForce tif))
            {
                return false;
            }
            // Stays 0 when no ninth word is given.
            double trigger = 0;
            if (words.Length == 9 && !double.TryParse(words[8], NumberStyles.Float, CultureInfo.InvariantCulture, out trigger))
            {
                return false;
            }
            // A sell is passed as a negative quantity: "sell 3" gives -3, and "buy 3" gives 3.
            Order order = _broker.CreateOrder(account, symbol, price, words[3] == "sell" ? -qty : qty, ptype, OrderEType.NewPosition, tif);
            // Set before SendOrder, so the order is sent with its trigger.
            order.O_TriggerPrice = trigger;
            // Recorded before sending, so cancel and fill accept the number at once. A repeated
            // OrderID replaces the earlier entry.
            _orders[order.OrderID] = order;
            Print($"ORDER #{order.OrderID} created: {words[3]} {qty} {symbol} {ptype} {price} {tif}");
            _broker.SendOrder(order);
            return true;
        }

        private static bool TryParseTif(string text, out TimeInForce tif)
        {
            // Any other text leaves FillOrKill in tif, but the method then returns false.
            tif = text == "rod" ? TimeInForce.RestOfDay : text == "ioc" ? TimeInForce.ImmediateOrCancel : TimeInForce.FillOrKill;
            return text == "rod" || text == "ioc" || text == "fok";
        }

        /// <summary>"2330.TWSE" a stock, "YYYYMM.PRODUCT.TAIFEX" a TAIFEX future, "CODE.TAIFEX" an option, "YYYYMM.PRODUCT.EXCHANGE" an overseas future.</summary>
        private static Symbol ParseSymbol(string text)
        {
            // Accepts two parts ending in TWSE or TAIFEX, or three parts that start with a
            // six-digit number. Anything else gives null, and the order is rejected.
            string[] parts = text.Split('.');
            if (parts.Length == 2 && parts[1] == "TWSE")
            {
                return new Symbol(parts[0], "TWSE", MarketType.TW_STOCK, CommodityCategory.Stock);
            }
            if (parts.Length == 2 && parts[1] == "TAIFEX")
            {
                // Every two-part TAIFEX code is taken as an option, so a future must use the
                // three-part form, such as 202703.TX.TAIFEX.
                return new Symbol(parts[0], "TAIFEX", MarketType.TW_FUTURE, CommodityCategory.TW_OPTION);
            }
            if (parts.Length == 3 && parts[0].Length == 6 && int.TryParse(parts[0], out _))
            {
                // The whole text, for example "202703.ES.CME", goes to the Symbol constructor.
                return new Symbol(text);
            }
            return null;
        }
    }
}
