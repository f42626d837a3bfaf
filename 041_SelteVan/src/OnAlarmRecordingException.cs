/*
 * Exception for a failure to start alarm recording. Its message names both the camera IP and the
 * record directory path taken from RecordDirectory.recDir.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using ControlInterface;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке запуска #записи по тревоге# с сервера записи.
    /// </summary>
    [global::System.Serializable]
    public class OnAlarmRecordingException : BaseApplicationException
    {
        /// <summary>
        /// Both connParams and rd must be non-null: ip fills placeholder {0} and recDir fills {1}.
        /// A null recDir leaves the folder slot empty.
        /// </summary>
        public OnAlarmRecordingException(ConString connParams, RecordDirectory rd)
            : base(string.Format(ErrorMessages.OnAlarmRecordingException, connParams.ip, rd.recDir)) { }
        public OnAlarmRecordingException(ConString connParams, RecordDirectory rd, Exception inner)
            : base(string.Format(ErrorMessages.OnAlarmRecordingException, connParams.ip, rd.recDir), inner) { }
        protected OnAlarmRecordingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
