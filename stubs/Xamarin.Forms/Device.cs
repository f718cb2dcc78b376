// Part of the Xamarin.Forms stand-in: Device (through the platform's IPlatformServices), OnPlatform, DependencyService, MessagingCenter.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Internals
{
    /// <summary>What the platform (the phone stand-in) provides to Device.</summary>
    public interface IPlatformServices
    {
        /// <summary>
        /// Only the members Device needs here; the Xamarin.Forms interface also carries others,
        /// such as GetStreamAsync and QuitApplication.
        /// </summary>
        bool IsInvokeRequired { get; }
        string RuntimePlatform { get; }
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);
        void OpenUriAction(Uri uri);
        double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes);
    }
}

namespace Xamarin.Forms
{
    public static class Device
    {
        /// <summary>
        /// Only these three platform names; Xamarin.Forms also defines macOS, GTK, Tizen and WPF.
        /// </summary>
        public const string iOS = "iOS";
        public const string Android = "Android";
        public const string UWP = "UWP";

        /// <summary>Set by the platform before the app is created.</summary>
        public static IPlatformServices PlatformServices { get; set; }

        static IPlatformServices Platform => PlatformServices
            ?? throw new InvalidOperationException("Device.PlatformServices is not set: the platform (the phone stand-in) must set it before the app uses Device.");

        public static string RuntimePlatform => Platform.RuntimePlatform;

        public static bool IsInvokeRequired => Platform.IsInvokeRequired;

        public static void BeginInvokeOnMainThread(Action action) => Platform.BeginInvokeOnMainThread(action);

        /// <summary>Runs the task's work on the main thread; the returned task ends when that work ends.</summary>
        public static Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            // Only this Func<Task> overload is offered; Xamarin.Forms also takes an Action, a
            // Func<T> or a Func<Task<T>>.
            var done = new TaskCompletionSource<object>();
            BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await funcTask();
                    done.SetResult(null);
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task;
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback) => Platform.StartTimer(interval, callback);

        public static void OpenUri(Uri uri) => Platform.OpenUriAction(uri);

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement.GetType());

        public static double GetNamedSize(NamedSize size, Type targetElementType) => GetNamedSize(size, targetElementType, false);

        public static double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => Platform.GetNamedSize(size, targetElementType, useOldSizes);

        [Obsolete("OnPlatform is obsolete as of version 2.3.4. Please use switch(RuntimePlatform) instead.")]
        public static T OnPlatform<T>(T iOS, T Android, T WinPhone)
        {
            switch (RuntimePlatform)
            {
                case Device.iOS: return iOS;
                case Device.Android: return Android;
                default: return WinPhone;
            }
        }
    }

    /// <summary>One platform's value inside an OnPlatform.</summary>
    [ContentProperty("Value")]
    public class On
    {
        public IList<string> Platform { get; set; } = new List<string>();
        public object Value { get; set; }
    }

    /// <summary>A value per platform, converted implicitly to the running platform's value (the phone reports Android).</summary>
    [ContentProperty("Platforms")]
    public class OnPlatform<T>
    {
        bool _hasDefault, _hasiOS, _hasAndroid, _hasWinPhone;
        T _default, _iOS, _android, _winPhone;

        public IList<On> Platforms { get; } = new List<On>();

        public T Default { get => this._default; set { this._hasDefault = true; this._default = value; } }

        [Obsolete]
        public T iOS { get => this._iOS; set { this._hasiOS = true; this._iOS = value; } }

        [Obsolete]
        public T Android { get => this._android; set { this._hasAndroid = true; this._android = value; } }

        [Obsolete]
        public T WinPhone { get => this._winPhone; set { this._hasWinPhone = true; this._winPhone = value; } }

        public static implicit operator T(OnPlatform<T> onPlatform)
        {
            var platform = Device.RuntimePlatform;
            foreach (var on in onPlatform.Platforms)
            {
                if (on.Platform == null || !on.Platform.Contains(platform)) continue;
                object value = on.Value;
                if (value is T t) return t;
                if (ValueConversion.TryConvert(ref value, typeof(T), true)) return (T)value;
                throw new InvalidCastException($"OnPlatform<{typeof(T).Name}>: the value for {platform} is a {value?.GetType().Name}");
            }
            if (platform == Device.iOS && onPlatform._hasiOS) return onPlatform._iOS;
            if (platform == Device.Android && onPlatform._hasAndroid) return onPlatform._android;
            if ((platform == Device.UWP || platform == "WinPhone") && onPlatform._hasWinPhone) return onPlatform._winPhone;
            return onPlatform._hasDefault ? onPlatform._default : default(T);
        }
    }

    public enum DependencyFetchTarget { GlobalInstance, NewInstance }

    /// <summary>Platform implementations of the app's interfaces, registered by the platform.</summary>
    public static class DependencyService
    {
        sealed class Registration
        {
            public Type Implementation;
            public object Instance;
        }

        static readonly Dictionary<Type, Registration> Registrations = new Dictionary<Type, Registration>();

        /// <summary>
        /// Only types registered through Register or RegisterSingleton are found, and anything else
        /// gives null; Xamarin.Forms also scans the app's assemblies for [assembly: Dependency]
        /// attributes.
        /// </summary>
        public static T Get<T>(DependencyFetchTarget fetchTarget = DependencyFetchTarget.GlobalInstance) where T : class
        {
            Registration registration;
            lock (Registrations)
                if (!Registrations.TryGetValue(typeof(T), out registration)) return null;
            if (fetchTarget == DependencyFetchTarget.NewInstance && registration.Implementation != null)
                return (T)Activator.CreateInstance(registration.Implementation);
            lock (registration)
                return (T)(registration.Instance ?? (registration.Instance = Activator.CreateInstance(registration.Implementation)));
        }

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (Registrations) Registrations[typeof(T)] = new Registration { Implementation = typeof(TImpl) };
        }

        public static void RegisterSingleton<T>(T instance) where T : class
        {
            if (instance == null) throw new ArgumentNullException(nameof(instance));
            lock (Registrations) Registrations[typeof(T)] = new Registration { Instance = instance };
        }
    }

    /// <summary>Messages by name and sender type (and argument type), delivered at once to the subscribers, held by identity of the subscriber object.</summary>
    public static class MessagingCenter
    {
        sealed class Subscription
        {
            /// <summary>
            /// Held as a strong reference; Xamarin.Forms keeps the subscriber through a weak
            /// reference. Here a subscriber that never unsubscribes stays alive and keeps receiving
            /// messages.
            /// </summary>
            public object Subscriber;
            public Action<object, object> Callback;
        }

        static readonly Dictionary<(string, Type, Type), List<Subscription>> Subscriptions = new Dictionary<(string, Type, Type), List<Subscription>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend((message, typeof(TSender), typeof(TArgs)), sender, args);
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend((message, typeof(TSender), null), sender, null);
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe((message, typeof(TSender), typeof(TArgs)), subscriber,
                (s, a) => { if (source == null || s == source) callback((TSender)s, (TArgs)a); });
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe((message, typeof(TSender), null), subscriber,
                (s, a) => { if (source == null || s == source) callback((TSender)s); });
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => InnerUnsubscribe((message, typeof(TSender), typeof(TArgs)), subscriber);

        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => InnerUnsubscribe((message, typeof(TSender), null), subscriber);

        static void InnerSend((string, Type, Type) key, object sender, object args)
        {
            if (key.Item1 == null) throw new ArgumentNullException("message");
            Subscription[] copy;
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue(key, out var list)) return;
                copy = list.ToArray();
            }
            foreach (var subscription in copy)
            {
                bool stillSubscribed;
                lock (Subscriptions) stillSubscribed = Subscriptions.TryGetValue(key, out var list) && list.Contains(subscription);
                if (stillSubscribed) subscription.Callback(sender, args);
            }
        }

        static void InnerSubscribe((string, Type, Type) key, object subscriber, Action<object, object> callback)
        {
            if (key.Item1 == null) throw new ArgumentNullException("message");
            lock (Subscriptions)
            {
                if (!Subscriptions.TryGetValue(key, out var list)) Subscriptions[key] = list = new List<Subscription>();
                list.Add(new Subscription { Subscriber = subscriber, Callback = callback });
            }
        }

        static void InnerUnsubscribe((string, Type, Type) key, object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (key.Item1 == null) throw new ArgumentNullException("message");
            lock (Subscriptions)
                if (Subscriptions.TryGetValue(key, out var list))
                    list.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
        }

        /// <summary>Removes every subscription (for a host that starts a new app in the same process, such as a test).</summary>
        public static void ClearSubscribers()
        {
            lock (Subscriptions) Subscriptions.Clear();
        }
    }
}
