/*
 * Declares a shared element that sources register with and unregister from, exposing a lock
 * object, settable parameters and a count, plus synchronous and asynchronous messaging with events
 * for received messages and registration changes.
 */
using System;

namespace Peldatro
{
    public interface IJointUseElement
    {
        object SyncRoot
        {
            get;
        }

        object Parameters
        {
            get;
            set;
        }

        int CountElements
        {
            get;
        }

        event EventHandler<MessageEventArgs> ReceiveMessages;
        event EventHandler<SourceEventArgs> RegStateElementChanged;

        bool RegElement(object source);
        bool UnregElement(object source);

        /// <summary>
        /// A call with a single non-array argument binds to the single-parameter overload, and two
        /// or more arguments bind to the params form.
        /// </summary>
        void SendMessage(object source, params object[] parameters);
        void SendMessage(object source, object parameter);
        void SendMessageAsync(object source, params object[] parameters);
        void SendMessageAsync(object source, object parameter);
    }
}
