/*
 * Exception raised when registering a video file for deletion fails in the database hosted on
 * MSSQL Server. Its message names both the database catalog and the file.
 */
using System;
using System.Data.Common;
using DBManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке регистрации удаления видеофайла при использовании MSSQL Server в качестве среды размещения БД.
    /// </summary>
    [global::System.Serializable]
    public class MSSQLVideoFileDeleteRegistrationException : BaseApplicationException
    {
        /// <summary>
        /// Arguments go in declared order because this template puts the catalog at {0} and the
        /// file at {1}. For example, dbName "Archive" and fileName "cam1.avi" give DBCatalog
        /// 'Archive' and file 'cam1.avi'.
        /// </summary>
        public MSSQLVideoFileDeleteRegistrationException(string dbName, string fileName)
            : base(string.Format(ErrorMessages.MSSQLVideoFileDeleteRegistrationException, dbName, fileName)) { }
        public MSSQLVideoFileDeleteRegistrationException(string dbName, string fileName, Exception inner)
            : base(string.Format(ErrorMessages.MSSQLVideoFileDeleteRegistrationException, dbName, fileName), inner) { }
        protected MSSQLVideoFileDeleteRegistrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
