using System;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширенное исключение об ошибке при определениии размера свободного пространства в указанном числе байт на дисковом разделе.
    /// </summary>
    [global::System.Serializable]
    public class GetDiskFreeSpaceException : BaseApplicationException
    {
        /// <summary>
        /// directory fills {0}. A null value is formatted as an empty string.
        /// </summary>
        public GetDiskFreeSpaceException(string directory)
            : base(string.Format(ErrorMessages.GetDiskFreeSpaceException, directory)) { }
        /// <summary>
        /// Same message as above, with the failed disk query kept as the inner exception.
        /// </summary>
        public GetDiskFreeSpaceException(string directory, Exception inner)
            : base(string.Format(ErrorMessages.GetDiskFreeSpaceException, directory), inner) { }
        protected GetDiskFreeSpaceException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
    }
}
