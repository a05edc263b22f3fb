// Stand-in for Xamarin.Forms (not the real library): MessagingCenter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xamarin.Forms
{
    /// <summary>
    /// Routes messages between objects in the same process: Subscribe stores a callback in the
    /// static Instance's table under the message text, sender type and argument type; Send runs
    /// each stored entry whose source is null or the very sender object, checking just before each
    /// call that the entry is still subscribed; Unsubscribe drops entries by subscriber reference.
    /// </summary>
    public interface IMessagingCenter
    {
        void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class;
        void Send<TSender>(TSender sender, string message) where TSender : class;
        void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class;
        void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class;
        void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class;
        void Unsubscribe<TSender>(object subscriber, string message) where TSender : class;
    }

    // Subscribers are held strongly; callbacks run synchronously on the sender's thread over a snapshot.
    public class MessagingCenter : IMessagingCenter
    {
        public static IMessagingCenter Instance { get; } = new MessagingCenter();

        sealed class Sub { public object Subscriber; public object Source; public Action<object, object> Callback; }

        readonly Dictionary<(string, Type, Type), List<Sub>> _subs = new Dictionary<(string, Type, Type), List<Sub>>();

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
            => Instance.Send(sender, message, args);
        public static void Send<TSender>(TSender sender, string message) where TSender : class
            => Instance.Send(sender, message);
        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
            => Instance.Subscribe(subscriber, message, callback, source);
        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender, TArgs>(subscriber, message);
        public static void Unsubscribe<TSender>(object subscriber, string message) where TSender : class
            => Instance.Unsubscribe<TSender>(subscriber, message);

        /// <summary>Removes every subscription (for tests).</summary>
        public static void ClearSubscribers() { var mc = (MessagingCenter)Instance; lock (mc._subs) mc._subs.Clear(); }

        void IMessagingCenter.Send<TSender, TArgs>(TSender sender, string message, TArgs args)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), typeof(TArgs), sender, args);
        }
        void IMessagingCenter.Send<TSender>(TSender sender, string message)
        {
            if (sender == null) throw new ArgumentNullException(nameof(sender));
            InnerSend(message, typeof(TSender), null, sender, null);
        }
        void IMessagingCenter.Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }
        void IMessagingCenter.Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (callback == null) throw new ArgumentNullException(nameof(callback));
            InnerSubscribe(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }
        void IMessagingCenter.Unsubscribe<TSender, TArgs>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), typeof(TArgs), subscriber);
        void IMessagingCenter.Unsubscribe<TSender>(object subscriber, string message) => InnerUnsubscribe(message, typeof(TSender), null, subscriber);

        void InnerSend(string message, Type senderType, Type argType, object sender, object args)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            Sub[] snapshot;
            lock (_subs)
            {
                if (!_subs.TryGetValue((message, senderType, argType), out var list)) return;
                snapshot = list.ToArray();
            }
            foreach (var s in snapshot)
            {
                if (s.Source != null && !ReferenceEquals(s.Source, sender)) continue;
                bool stillThere;
                lock (_subs) stillThere = _subs.TryGetValue((message, senderType, argType), out var l) && l.Contains(s);
                if (stillThere) s.Callback(sender, args);
            }
        }

        void InnerSubscribe(object subscriber, string message, Type senderType, Type argType, object source, Action<object, object> callback)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_subs)
            {
                var key = (message, senderType, argType);
                if (!_subs.TryGetValue(key, out var list)) _subs[key] = list = new List<Sub>();
                list.Add(new Sub { Subscriber = subscriber, Source = source, Callback = callback });
            }
        }

        void InnerUnsubscribe(string message, Type senderType, Type argType, object subscriber)
        {
            if (subscriber == null) throw new ArgumentNullException(nameof(subscriber));
            if (message == null) throw new ArgumentNullException(nameof(message));
            lock (_subs)
            {
                var key = (message, senderType, argType);
                if (!_subs.TryGetValue(key, out var list)) return;
                list.RemoveAll(s => ReferenceEquals(s.Subscriber, subscriber));
                if (list.Count == 0) _subs.Remove(key);
            }
        }
    }
}
