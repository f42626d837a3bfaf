/*
 * Exception for a failure to stop alarm recording. Its message names both the camera IP and the
 * record directory path taken from RecordDirectory.recDir.
 */
using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;
using ControlInterface;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке остановки #записи по тревоге# с сервера записи.
    /// </summary>
    [global::System.Serializable]
    public class OffAlarmRecordingException : BaseApplicationException
    {
        /// <summary>
        /// Both connParams and rd must be non-null: ip fills placeholder {0} and recDir fills {1}.
        /// A null recDir leaves the folder slot empty.
        /// </summary>
        public OffAlarmRecordingException(ConString connParams, RecordDirectory rd)
            : base(string.Format(ErrorMessages.OffAlarmRecordingException, connParams.ip, rd.recDir)) { }
        public OffAlarmRecordingException(ConString connParams, RecordDirectory rd, Exception inner)
            : base(string.Format(ErrorMessages.OffAlarmRecordingException, connParams.ip, rd.recDir), inner) { }
        protected OffAlarmRecordingException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
