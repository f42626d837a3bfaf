/*
 * Exception raised when registering a recording's video file fails in the MSSQL-hosted database.
 * Its message names the file and the database catalog.
 */
using System;
using System.Data.Common;
using DBManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке регистрации начала записи при использовании MSSQL Server в качестве среды размещения БД.
    /// </summary>
    [global::System.Serializable]
    public class MSSQLVideoFileListRegistrationException : BaseApplicationException
    {
        /// <summary>
        /// Arguments are passed as fileName then dbName, the reverse of the parameter list, because
        /// this template expects the file at {0} and the catalog at {1}. Keep that order when
        /// editing.
        /// </summary>
        public MSSQLVideoFileListRegistrationException(string dbName, string fileName)
            : base(string.Format(ErrorMessages.MSSQLVideoFileListRegistrationException, fileName, dbName)) { }
        public MSSQLVideoFileListRegistrationException(string dbName, string fileName, Exception inner)
            : base(string.Format(ErrorMessages.MSSQLVideoFileListRegistrationException, fileName, dbName), inner) { }
        protected MSSQLVideoFileListRegistrationException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
