/*
 * Wraps the error from trying to open a mailto: link and sets publishVariant so that the error is
 * shown to the user as a dialog.
 */
using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro
{
    /// <summary>
    /// No program is registered for mailto: links.
    /// </summary>
    [Serializable]
    public class MailClientIsNotExistException : DifferentPublishException
    {
        public MailClientIsNotExistException(Exception innerException)
            : base("No mail program is set up to open a mailto: link", innerException)
        {
            publishVariant = PublishVariants.ShowDialog;
        }

        /// <summary>
        /// Rebuilds the exception when it is deserialized.
        /// </summary>
        protected MailClientIsNotExistException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
