// Part of the stand-ins in stubs/: a thread that pumps window messages, as the thread of a COM
// component or of a window does, and runs what it is handed there, in order.
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Windows.Forms;

namespace StandIns
{
    internal sealed class EventPump
    {
        private readonly Control _control = new Control();
        private readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();
        private readonly string _name;

        public EventPump(string name)
        {
            _name = name;
            var ready = new ManualResetEventSlim();
            var thread = new Thread(() =>
            {
                _control.CreateControl();
                ready.Set();
                Application.Run();
            }) { IsBackground = true, Name = name };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.Wait();
        }

        /// <summary>
        /// Runs the action later on the pump's thread, after those posted before it; what it
        /// throws is written out, as a COM caller would drop it.
        /// </summary>
        public void Post(Action action)
        {
            _queue.Enqueue(action);
            _control.BeginInvoke(new MethodInvoker(RunNext));
        }

        private void RunNext()
        {
            if (!_queue.TryDequeue(out Action action))
            {
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine($"[{_name}] event handler failed: {(e.InnerException ?? e).Message}");
            }
        }

        public T Call<T>(Func<T> func)
        {
            return (T)_control.Invoke(func);
        }
    }
}
