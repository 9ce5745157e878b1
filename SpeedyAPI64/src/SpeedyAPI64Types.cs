namespace SpeedyAPI64
{
    /// <summary>
    /// The coclass interface: what a caller holds for the component, with its methods and its
    /// events. CoClass lets "new OrderConnection()" create OrderConnectionClass.
    /// </summary>
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("19382553-D24D-420C-ADCF-8DE6261CF806")]
    [System.Runtime.InteropServices.CoClass(typeof(OrderConnectionClass))]
    public interface OrderConnection : IOrderConnection, IOrderConnectionEvents_Event
    {
    }

    /// <summary>
    /// The .NET events of IOrderConnectionEvents. IOrderConnectionEvents_EventProvider advises a
    /// sink on the component's connection point for each handler that is added.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterface(typeof(IOrderConnectionEvents), typeof(IOrderConnectionEvents_EventProvider))]
    [System.Runtime.InteropServices.TypeLibType(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IOrderConnectionEvents_Event
    {
        event IOrderConnectionEvents_OnConnectedEventHandler OnConnected;
        event IOrderConnectionEvents_OnDisconnectedEventHandler OnDisconnected;
        event IOrderConnectionEvents_OnExecutionReportEventHandler OnExecutionReport;
        event IOrderConnectionEvents_OnRecoverFinishedEventHandler OnRecoverFinished;
        event IOrderConnectionEvents_OnNewsEventHandler OnNews;
        event IOrderConnectionEvents_OnLogonReplyEventHandler OnLogonReply;
        event IOrderConnectionEvents_OnCancelWorkingEventHandler OnCancelWorking;
    }

    /// <summary>
    /// The message objects of the type library, handed to the component by reference. No file
    /// here reads or writes their fields.
    /// </summary>
    public interface NewOrderMessage { }
    public interface ReplaceOrderMessage { }
    public interface CancelOrderMessage { }
    public interface QuoteMessage { }
    public interface QuoteCancelMessage { }
    public interface QuoteRequestMessage { }
    public interface OrderStatusRequestMessage { }
    public interface NewsMessage { }
    public interface ExecutionReportMessage { }
}
