// Part of the phone stand-in: the app's main thread (its SynchronizationContext, Device's platform services, timers)
// and the count of HTTP requests in flight, from which the phone knows when the app is idle.
using System.Diagnostics.Tracing;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CaldazaPhone;

/// <summary>One thread that runs posted work, async continuations and due timers in order.</summary>
public sealed class MainLoop : SynchronizationContext, IPlatformServices
{
    sealed class Timer { public DateTime Due; public TimeSpan Interval; public Func<bool> Callback; }

    readonly object _lock = new();
    readonly Queue<Action> _queue = new();
    readonly List<Timer> _timers = new();
    readonly Thread _thread;
    bool _stopped, _executing;
    long _stamp;

    public MainLoop()
    {
        this._thread = new Thread(this.Run) { IsBackground = true, Name = "main" };
        this._thread.Start();
    }

    /// <summary>An exception that escaped the app's code on the main thread (the app crashes).</summary>
    public event Action<Exception> Crashed;

    /// <summary>Called with each URL the app asks the system to open.</summary>
    public Action<Uri> OpenUri { get; set; }

    /// <summary>Changes whenever work is queued or done.</summary>
    public long Stamp => Interlocked.Read(ref this._stamp);

    /// <summary>No work queued or running (timers waiting for their time don't count).</summary>
    public bool IsIdle { get { lock (this._lock) return this._queue.Count == 0 && !this._executing; } }

    public bool IsMainThread => Thread.CurrentThread == this._thread;

    public override void Post(SendOrPostCallback d, object state) => this.Enqueue(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => this.Invoke(() => { d(state); return 0; });

    public override SynchronizationContext CreateCopy() => this;

    void Enqueue(Action action)
    {
        lock (this._lock)
        {
            if (this._stopped) return;
            this._queue.Enqueue(action);
            Interlocked.Increment(ref this._stamp);
            Monitor.PulseAll(this._lock);
        }
    }

    /// <summary>Runs <paramref name="f"/> on the main thread and returns its result (its exception is thrown here).</summary>
    public T Invoke<T>(Func<T> f)
    {
        if (this.IsMainThread) return f();
        T result = default;
        Exception error = null;
        using var done = new ManualResetEventSlim();
        this.Enqueue(() =>
        {
            try { result = f(); } catch (Exception e) { error = e; } finally { done.Set(); }
        });
        while (!done.Wait(100))
            lock (this._lock) if (this._stopped) throw new InvalidOperationException("The phone's main loop has stopped.");
        if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
        return result;
    }

    /// <summary>Stops running work: queued work and timers are dropped.</summary>
    public void Stop()
    {
        lock (this._lock)
        {
            this._stopped = true;
            this._queue.Clear();
            this._timers.Clear();
            Monitor.PulseAll(this._lock);
        }
    }

    void Run()
    {
        SetSynchronizationContext(this);
        while (true)
        {
            Action next;
            lock (this._lock)
            {
                while (true)
                {
                    if (this._stopped) return;
                    var now = DateTime.UtcNow;
                    foreach (var t in this._timers.Where(t => t.Due <= now).OrderBy(t => t.Due).ToList())
                    {
                        this._timers.Remove(t);
                        this._queue.Enqueue(() => { if (t.Callback()) this.AddTimer(t.Interval, t.Callback); });
                    }
                    if (this._queue.Count > 0) break;
                    if (this._timers.Count == 0) Monitor.Wait(this._lock);
                    else Monitor.Wait(this._lock, TimeSpan.FromTicks(Math.Max(0, (this._timers.Min(t => t.Due) - now).Ticks)));
                }
                next = this._queue.Dequeue();
                this._executing = true;
            }
            try { next(); }
            catch (Exception e) { this.Crashed?.Invoke(e); }
            finally
            {
                lock (this._lock) this._executing = false;
                Interlocked.Increment(ref this._stamp);
            }
        }
    }

    void AddTimer(TimeSpan interval, Func<bool> callback)
    {
        lock (this._lock)
        {
            if (this._stopped) return;
            this._timers.Add(new Timer { Due = DateTime.UtcNow + interval, Interval = interval, Callback = callback });
            Monitor.PulseAll(this._lock);
        }
    }

    // ---- IPlatformServices: what Device asks of the platform ----

    public bool IsInvokeRequired => !this.IsMainThread;

    public string RuntimePlatform => Device.Android;

    public void BeginInvokeOnMainThread(Action action) => this.Enqueue(action);

    public void StartTimer(TimeSpan interval, Func<bool> callback) => this.AddTimer(interval, callback);

    public void OpenUriAction(Uri uri) => this.OpenUri?.Invoke(uri);

    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch
    {
        NamedSize.Micro => 10, NamedSize.Small => 14, NamedSize.Large => 22, _ => 18,
    };
}

/// <summary>Counts the HttpClient requests in flight in this process (from the start of a send to its response being read).</summary>
sealed class HttpWatch : EventListener
{
    static int _inFlight;
    static long _stamp;
    static HttpWatch _instance;

    public static void Ensure() => _instance ??= new HttpWatch();

    public static int InFlight => Volatile.Read(ref _inFlight);

    public static long Stamp => Interlocked.Read(ref _stamp);

    protected override void OnEventSourceCreated(EventSource source)
    {
        if (source.Name == "System.Net.Http") this.EnableEvents(source, EventLevel.Informational, EventKeywords.All);
    }

    protected override void OnEventWritten(EventWrittenEventArgs e)
    {
        if (e.EventName == "RequestStart") Interlocked.Increment(ref _inFlight);
        else if (e.EventName == "RequestStop") Interlocked.Decrement(ref _inFlight);
        else return;
        Interlocked.Increment(ref _stamp);
    }
}
