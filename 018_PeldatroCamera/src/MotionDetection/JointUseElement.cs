/*
 * Lets several sources that use one device see each other. JointUseElement keeps a locked list of
 * registered sources and raises an event on each registration change and for every message sent,
 * so each subscriber hears all messages, its own included. JointUseElementEmpty offers the same
 * members but keeps no list and raises no events. Events are always raised outside the lock.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Peldatro.MotionDetection
{
    /// <summary>
    /// Element shared by the sources that use one device: it counts the registered sources and
    /// passes the messages one sends to all of them (the sender included).
    /// </summary>
    public class JointUseElement : IJointUseElement
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// Registered sources, guarded by syncRoot. Contains and Remove compare them with Equals.
        /// </summary>
        private readonly List<object> elements = new List<object>();

        /// <summary>
        /// Exposes the same object that guards the list, so a caller holding it blocks registration
        /// changes.
        /// </summary>
        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public object Parameters { get; set; }

        public int CountElements
        {
            get { lock (syncRoot) return elements.Count; }
        }

        public event EventHandler<MessageEventArgs> ReceiveMessages;
        public event EventHandler<SourceEventArgs> RegStateElementChanged;

        public bool RegElement(object source)
        {
            lock (syncRoot)
            {
                // A repeated registration returns false and raises no event.
                if (elements.Contains(source))
                    return false;
                elements.Add(source);
            }
            // Raised after the lock is released, so handlers run without holding it.
            OnRegStateElementChanged(source, RegistrationState.Registration);
            return true;
        }

        public bool UnregElement(object source)
        {
            lock (syncRoot)
            {
                // A source that is not registered returns false and raises no event.
                if (!elements.Remove(source))
                    return false;
            }
            OnRegStateElementChanged(source, RegistrationState.Unregistration);
            return true;
        }

        public void SendMessage(object source, params object[] parameters)
        {
            // The local copy means an unsubscribe between the null check and the call cannot leave
            // a null delegate to invoke.
            var handler = ReceiveMessages;
            if (handler != null)
                handler(this, new MessageEventArgs(source, parameters));
        }

        public void SendMessage(object source, object parameter)
        {
            // Wraps the value in a one-element array, so a null value arrives as an array holding
            // one null.
            SendMessage(source, new[] { parameter });
        }

        public void SendMessageAsync(object source, params object[] parameters)
        {
            // Handlers run on a thread-pool thread and the caller does not wait. Several async
            // sends may be delivered in any order.
            ThreadPool.QueueUserWorkItem(state => SendMessage(source, parameters));
        }

        public void SendMessageAsync(object source, object parameter)
        {
            SendMessageAsync(source, new[] { parameter });
        }

        private void OnRegStateElementChanged(object source, RegistrationState state)
        {
            var handler = RegStateElementChanged;
            if (handler != null)
                handler(this, new SourceEventArgs(source, state));
        }
    }

    /// <summary>
    /// Element of a source that shares nothing: it registers nobody and passes no message.
    /// </summary>
    public class JointUseElementEmpty : IJointUseElement
    {
        private readonly object syncRoot = new object();

        public object SyncRoot
        {
            get { return syncRoot; }
        }

        public object Parameters { get; set; }

        public int CountElements
        {
            get { return 0; }
        }

        /// <summary>
        /// Empty accessors discard subscriptions, so no handler is ever called.
        /// </summary>
        public event EventHandler<MessageEventArgs> ReceiveMessages { add { } remove { } }
        public event EventHandler<SourceEventArgs> RegStateElementChanged { add { } remove { } }

        public bool RegElement(object source) { return false; }
        public bool UnregElement(object source) { return false; }
        public void SendMessage(object source, params object[] parameters) { }
        public void SendMessage(object source, object parameter) { }
        public void SendMessageAsync(object source, params object[] parameters) { }
        public void SendMessageAsync(object source, object parameter) { }
    }
}
