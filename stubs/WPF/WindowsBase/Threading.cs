// Stands in for WPF (WindowsBase: System.Windows.Threading) in the tests' process on Linux, where WPF does not run:
// the members the code below the views calls. One dispatcher thread runs what is invoked on it and the timers' ticks.
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace System.Windows.Threading
{
    /// <summary>
    /// All dispatched work and every timer tick run on one shared background thread in arrival
    /// order, whatever the object or priority, while WPF gives each thread its own dispatcher.
    /// </summary>
    public enum DispatcherPriority
    {
        Invalid = -1, Inactive, SystemIdle, ApplicationIdle, ContextIdle, Background, Input, Loaded, Render, DataBind, Normal, Send
    }

    public class DispatcherObject
    {
        public Dispatcher Dispatcher => Dispatcher.Current;
    }

    public sealed class Dispatcher
    {
        internal static readonly Dispatcher Current = new Dispatcher();
        private readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private readonly Thread thread;

        private Dispatcher()
        {
            this.thread = new Thread(() =>
            {
                foreach (var action in this.queue.GetConsumingEnumerable())
                {
                    action();
                }
            }) { IsBackground = true, Name = "Dispatcher" };
            this.thread.Start();
        }

        public void Invoke(Action callback) => this.InvokeAsync(callback).Task.GetAwaiter().GetResult();

        /// <summary>
        /// The priority is ignored, so work runs strictly in queue order.
        /// </summary>
        public DispatcherOperation BeginInvoke(Delegate method, DispatcherPriority priority, params object[] args) => this.BeginInvoke(method, args);

        public DispatcherOperation BeginInvoke(Delegate method, params object[] args) => this.InvokeAsync(() => method.DynamicInvoke(args));

        public DispatcherOperation InvokeAsync(Action callback) => new DispatcherOperation(this.Run(() => { callback(); return true; }));

        public DispatcherOperation<TResult> InvokeAsync<TResult>(Func<TResult> callback) => new DispatcherOperation<TResult>(this.Run(callback));

        internal void Post(Action action) => this.queue.Add(action);

        private Task<TResult> Run<TResult>(Func<TResult> callback)
        {
            var result = new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            void Execute()
            {
                try
                {
                    result.SetResult(callback());
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            }

            // On the dispatcher thread the callback runs at once, where WPF's InvokeAsync and
            // BeginInvoke would queue it.
            if (Thread.CurrentThread == this.thread)
            {
                Execute();
            }
            else
            {
                this.queue.Add(Execute);
            }

            return result.Task;
        }
    }

    public class DispatcherOperation
    {
        internal DispatcherOperation(Task task)
        {
            this.Task = task;
        }

        public Task Task { get; }
    }

    public class DispatcherOperation<TResult> : DispatcherOperation
    {
        internal DispatcherOperation(Task<TResult> task)
            : base(task)
        {
            this.Task = task;
        }

        public new Task<TResult> Task { get; }
    }

    public class DispatcherTimer
    {
        private Timer timer;

        public TimeSpan Interval { get; set; }

        public event EventHandler Tick;

        public void Start()
        {
            this.Stop();
            this.timer = new Timer(_ => Dispatcher.Current.Post(() => this.Tick?.Invoke(this, EventArgs.Empty)), null, this.Interval, this.Interval);
        }

        public void Stop()
        {
            this.timer?.Dispose();
            this.timer = null;
        }
    }
}

namespace System.Windows
{
    public class DependencyObject : Threading.DispatcherObject
    {
    }
}
