using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.ExcelWrapper
{
    /// <summary>
    /// Ошибка вызова Excel (нет Excel или он не выполнил команду).
    /// </summary>
    [Serializable]
    public class ExcelCallException : BaseApplicationException
    {
        public ExcelCallException(Exception inner)
            : base(LogViewer.ErrorMessages.ExcelCallException, inner)
        {
        }

        protected ExcelCallException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
