/*
 * Tests an event provider for COM events by giving it a fake connection point that is also its own
 * container. Two handlers are added, and the test checks that the provider asked for the events
 * interface and advised one sink per handler. It then calls every sink, and checks that removing a
 * handler unadvises only that handler's sink and that disposing unadvises the rest.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using SpeedyAPI64;
using Xunit;

namespace Backend.Tests
{
    public class SpeedyAPI64Tests
    {
        /// <summary>A connection point that keeps the sinks advised on it by cookie.</summary>
        private class Point : IConnectionPoint, IConnectionPointContainer
        {
            /// <summary>
            /// Keyed by the cookie that Advise handed out, so the count shows how many sinks are
            /// advised at any moment.
            /// </summary>
            public readonly Dictionary<int, object> Sinks = new Dictionary<int, object>();
            public Guid Asked;
            /// <summary>
            /// Advise pre-increments, so the first sink gets cookie 101, the second 102, and a
            /// re-added handler 103.
            /// </summary>
            private int _next = 100;
            /// <summary>
            /// Records the requested interface id for the test to check, and hands back this object
            /// as the point.
            /// </summary>
            public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { Asked = riid; ppCP = this; }
            public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = ++_next; Sinks[pdwCookie] = pUnkSink; }
            /// <summary>
            /// Fails the test if a cookie is unadvised that was never advised or is already gone.
            /// </summary>
            public void Unadvise(int dwCookie) { Assert.True(Sinks.Remove(dwCookie)); }
            /// <summary>
            /// Members the test does not need throw, so any call to them fails the test.
            /// </summary>
            public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) => throw new NotSupportedException();
            public void GetConnectionInterface(out Guid pIID) => throw new NotSupportedException();
            public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) => throw new NotSupportedException();
            public void EnumConnections(out IEnumConnections ppEnum) => throw new NotSupportedException();
        }

        [Fact]
        public void EachHandlerGetsItsOwnSinkAndRemovingOrDisposingUnadvisesIt()
        {
            var point = new Point();
            var provider = new IOrderConnectionEvents_EventProvider(point);
            var heard = new List<string>();
            IOrderConnectionEvents_OnConnectedEventHandler connected = () => heard.Add("connected");
            IOrderConnectionEvents_OnLogonReplyEventHandler logon = (m, r, id) => heard.Add($"logon {m} {r} {id}");

            provider.OnConnected += connected;
            provider.OnLogonReply += logon;

            Assert.Equal(typeof(IOrderConnectionEvents).GUID, point.Asked);
            Assert.Equal(2, point.Sinks.Count);
            // Every sink gets both calls, yet each message may land once only, so a sink must pass
            // on just its own handler's event.
            foreach (IOrderConnectionEvents sink in point.Sinks.Values)
            {
                sink.OnConnected();
                sink.OnLogonReply("ok", LogonResultEnum.lrOK, 7);
            }
            Assert.Equal(new[] { "connected", "logon ok lrOK 7" }, heard);

            provider.OnConnected -= connected;
            var left = Assert.Single(point.Sinks.Values);
            heard.Clear();
            ((IOrderConnectionEvents)left).OnConnected();
            ((IOrderConnectionEvents)left).OnLogonReply("again", LogonResultEnum.lrFailed, 8);
            // The connected call on the remaining sink adds nothing, since its handler was
            // removed.
            Assert.Equal(new[] { "logon again lrFailed 8" }, heard);

            provider.OnConnected += connected;
            Assert.Equal(2, point.Sinks.Count);
            // Disposing unadvises every sink still advised; the release that follows refuses this managed point.
            Assert.Throws<ArgumentException>(() => provider.Dispose());
            // The sinks are gone even though Dispose threw.
            Assert.Empty(point.Sinks);
        }
    }
}
