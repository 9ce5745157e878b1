// Stand-in for the host trading platform's shared libraries that the broker plug-ins use:
// enum flags, exception stack traces, network addresses and popup notifications.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Windows.Forms;

namespace ExtLib.Enum
{
    public static class EnumExtension
    {
        /// <summary>True when every bit of flag is set in value.</summary>
        public static bool IsContain<T>(this T value, T flag) where T : struct, System.Enum
        {
            long bits = Convert.ToInt64(flag);
            return (Convert.ToInt64(value) & bits) == bits;
        }
    }
}

namespace FenviviaExceptionLib
{
    public static class ExceptionExtension
    {
        /// <summary>The stack trace's frames on one line, innermost first.</summary>
        public static string GetSimplifiedStackTrace(this Exception e)
        {
            return string.Join(" <- ", (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }
    }
}

namespace KwayExceptionLib
{
    public static class ExceptionExtension
    {
        public static string GetSimplifiedStackTrace(this Exception e)
        {
            return FenviviaExceptionLib.ExceptionExtension.GetSimplifiedStackTrace(e);
        }
    }
}

namespace KWTools.NetworkSupport
{
    public static class NetworkHelper
    {
        /// <summary>The first address of this machine in the family; the loopback one when it has no other.</summary>
        public static string GetLocalIP(AddressFamily family)
        {
            IPAddress ip = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .FirstOrDefault(a => a.AddressFamily == family);
            return (ip ?? (family == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Loopback : IPAddress.Loopback)).ToString();
        }

        /// <summary>Reads "ip:port" with an IP address and a port from 1 to 65535.</summary>
        public static bool TryParseNetAddress(string address, out string ip, out int port)
        {
            ip = null;
            port = 0;
            int colon = (address ?? "").LastIndexOf(':');
            if (colon < 0 || !IPAddress.TryParse(address.Substring(0, colon), out _)
                || !int.TryParse(address.Substring(colon + 1), out port) || port < 1 || port > 65535)
            {
                port = 0;
                return false;
            }
            ip = address.Substring(0, colon);
            return true;
        }
    }
}

namespace PopupNotification
{
    /// <summary>A plain window that shows a notification's text.</summary>
    public class NotificationForm : Form
    {
        public NotificationForm(string text, string title)
        {
            Text = title;
            Width = 360;
            Height = 160;
            Controls.Add(new Label { Text = text, Dock = DockStyle.Fill });
        }
    }

    /// <summary>
    /// Shows notifications on a window thread of its own, so that any thread may ask for one. The
    /// text is written to the console too. The window stays until it is closed.
    /// </summary>
    public static class NotificationManager
    {
        private static readonly StandIns.EventPump _UI = new StandIns.EventPump("Notifications");

        public static NotificationForm Information(string text, string title, int timeout)
        {
            return Show(text, title);
        }

        public static NotificationForm Warning(string text, int timeout)
        {
            return Show(text, "Warning");
        }

        public static void CloseNotification(NotificationForm form)
        {
            _UI.Post(form.Close);
        }

        private static NotificationForm Show(string text, string title)
        {
            Console.WriteLine($"[Notification] {title}: {text}");
            return _UI.Call(() =>
            {
                var form = new NotificationForm(text, title);
                form.Show();
                return form;
            });
        }
    }
}
