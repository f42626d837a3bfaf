/*
 * Declares two exceptions, one for a failure to restore and one for a failure to save the camera
 * auto-restart schedule. Each takes a fixed message from its matching ErrorMessages resource and
 * can wrap the underlying cause; no per-call formatting is done.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение о сбое восстановления расписания автоматической перезагрузки камер.
    /// </summary>
    [global::System.Serializable]
    public class AutoRestartScheduleRestoreException : BaseApplicationException
    {
        /// <summary>
        /// The message has no placeholders and is used exactly as read, looked up with
        /// ErrorMessages.Culture, which when unset means the thread's UI culture.
        /// </summary>
        public AutoRestartScheduleRestoreException() : base(ErrorMessages.AutoRestartScheduleRestoreException) { }
        public AutoRestartScheduleRestoreException(Exception inner) : base(ErrorMessages.AutoRestartScheduleRestoreException, inner) { }
        protected AutoRestartScheduleRestoreException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
    /// <summary>
    /// Save-side counterpart of the restore exception; its message comes from the
    /// AutoRestartScheduleSaveException resource.
    /// </summary>
    [global::System.Serializable]
    public class AutoRestartScheduleSaveException : BaseApplicationException
    {
        public AutoRestartScheduleSaveException() : base(ErrorMessages.AutoRestartScheduleSaveException) { }
        public AutoRestartScheduleSaveException(Exception inner) : base(ErrorMessages.AutoRestartScheduleSaveException, inner) { }
        protected AutoRestartScheduleSaveException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
