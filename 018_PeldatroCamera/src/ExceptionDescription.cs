using System;
using System.Security;
using System.Runtime.CompilerServices;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.Camera
{
    /// <summary>
    /// Класс, описывающий действие при возникновении исключительной ситуации - 
    /// сообщение и принадлежность к методу возникновения и его публикации
    /// Для будущей асинхронности приложения и расширяемости - устраивается отдельный класс,
    /// на случай, когда кроме исключения потребуется передавать и параметры для метода.
    /// Если таковые не потребуются - можно просто перенести свойства в исключение - но 
    /// возможности наращивать функционал это не обеспечит.
    /// </summary>
    public class ExceptionDescription
    {
        private string methodName = "";

        /// <summary>
        /// Конструктор класса
        /// </summary>
        /// <param name="methodName">Имя метода публикации сообщения</param>
        /// <param name="exception">Исключительная ситуация</param>
        public ExceptionDescription(string methodName, Exception exception)
        {
            // Only the method name is kept here; publishing the message is left to whoever reads
            // this description, so a null or empty name passes through unchecked.
            this.methodName = methodName;
            // The exception is stored as given; a null exception is accepted and later readers
            // must allow for it.
            this.exception = exception;
        }

        /// <summary>
        /// Имя метода публикации сообщения
        /// </summary>
        public string MethodName
        {
            get { return methodName; }
            set { methodName = value; }
        }

        System.Exception exception;
        /// <summary>
        /// Both properties stay settable so a handler can rewrite the target method or swap the
        /// exception after construction.
        /// </summary>
        public System.Exception Exception
        {
            get { return exception; }
            set { exception = value; }
        }
    }
}
