using System;

namespace Peldatro
{
    /// <summary>
    /// Messages sent through an IJointUseElement, with the source that sent them.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(object source, object parameters)
        {
            Source = source;
            Parameters = parameters;
        }

        public object Source { get; private set; }
        public object Parameters { get; private set; }
    }

    /// <summary>
    /// A source registered with, or unregistered from, an IJointUseElement.
    /// </summary>
    public class SourceEventArgs : EventArgs
    {
        public SourceEventArgs(object source, RegistrationState state)
        {
            Source = source;
            State = state;
        }

        public object Source { get; private set; }
        public RegistrationState State { get; private set; }
    }
}
