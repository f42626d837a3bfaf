/*
 * With no explicit values, members are numbered in declaration order from 0.
 * DifferentPublishException serializes its PublishVariant as an int and reads it back with
 * GetInt32, so reordering, inserting or removing members changes what already stored numbers mean.
 */
namespace Peldatro.DifferentPublishExceptions
{
    /// <summary>
    /// How a DifferentPublishException is to be published; the publishers read it back from the
    /// exception's XML as the PublishVariant attribute.
    /// </summary>
    public enum PublishVariants
    {
        /// <summary>
        /// Default is 0 and is the value every DifferentPublishException starts with.
        /// </summary>
        Default,
        None,
        Any,
        Full,
        Medium,
        standart,
        Publish,
        WithoutPublish,
        DoNotPublish,
        DoNotPost,
        PublishOnlyIfNotMatchPrevious,
        PublishVerbouseWithTimestamp,
        PublishServerAdmins,
        InEventLogAndOutConsole,
        magasam,
        Local,
        Remote,
        Internal,
        Peldatro,
        Information,
        Informer,
        Error,
        AuthentificationError,
        HighFrequency,
        Log,
        ToLog,
        toJournal,
        WriteToLog,
        writeToLog,
        alwaysWriteToLog,
        WriteLogAndDescription,
        writeToLogAndShowMessageBox,
        toMessageBox,
        ShowDialog,
        Modal,
        forceShow,
        forserviceonly,
        OnlyUser,
        MessageConfirmNotNotify,
        WithException,
        BeherWithWindows7EN,
        NotForSale,
        PR_NONE,
        /// <summary>
        /// Members added after this one keep the numbers of all existing members.
        /// </summary>
        PR_GENERAL
    }
}
