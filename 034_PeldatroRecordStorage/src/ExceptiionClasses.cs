using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RecordStorage
{
    /// <summary>
    /// Исключение, выбрасываемое в случае, если отсутствуют файлы описания GUI 
    /// </summary>
    [Serializable()]
    public class FilesSchemaIsBrokenException : DifferentPublishException
    {
        /// <summary>
        /// Исключение сообщает о том, что отсутствуют файлы, описывающие интерфейс пользователя
        /// </summary>
        /// <param name="DirName">относительный путь (от корня) приложения к XML файлу, описывающему интерфейс пользователя</param>
        /// <param name="Description">описание причины появления исключения</param>
        public FilesSchemaIsBrokenException(string DirName, String Description = "")
            : base(String.Format(ErrorMessages.FilesSchemaIsBrokenException, DirName) + ' ' + Description)
        {
            // Only this overload sets PR_NONE; the overload that takes an inner exception keeps
            // whatever value the base class gives. The message is the formatted resource text, a
            // space, then Description, so an empty Description leaves a trailing space.
            publishVariant = PublishVariants.PR_NONE;
        }

        /// <summary>
        /// Данное исключение оборачивает системное исключение <see cref='System.Exception'/>
        /// оно-то и хранится в свойстве <see cref='DifferentPublishException.InnerException'/>
        /// </summary>
        /// <param name="DirName">относительный путь (от корня) приложения к XML файлу, описывающему интерфейс пользователя</param>
        /// <param name="inner">
        /// Системное (или оборачиваемое) исключение <see cref='System.Exception'/> которое хранится в свойстве <see cref='DifferentPublishException.InnerException'/>
        /// </param>
        /// <param name="Description">Необязательный параметр, содержащий описание причины появления исключения</param>
        public FilesSchemaIsBrokenException(String DirName, System.Exception inner, String Description = "")
            : base(String.Format(ErrorMessages.FilesSchemaIsBrokenException, DirName) + ' ' + Description, inner)
        { }

        /// <summary>
        /// Needed so the [Serializable] type can be rebuilt from a serialization stream; all state
        /// is restored by the base class.
        /// </summary>
        protected FilesSchemaIsBrokenException(SerializationInfo info, StreamingContext context) : base(info,context) {}
    }

    /// <summary>
    /// Исключение, выбрасываемое в случае, если загрузить XML файл с именами не удается
    /// </summary>
    [Serializable()]
    public class LoadingOfChannelNamesFailedException : DifferentPublishException
    {
        public LoadingOfChannelNamesFailedException()
            : base(ErrorMessages.LoadingOfChannelNamesFailedException)
        { }

        /// <summary>
        /// Same resource message as the parameterless overload; the cause is kept only as the inner
        /// exception.
        /// </summary>
        public LoadingOfChannelNamesFailedException(System.Exception inner)
            : base(ErrorMessages.LoadingOfChannelNamesFailedException, inner)
        { }

        protected LoadingOfChannelNamesFailedException(SerializationInfo info, StreamingContext context) : base(info,context) {}
    }



    /// <summary>
    /// Исключение, выбрасываемое в случае, если отсутствуют каталоги с датой в указанном месте
    /// </summary>
    [Serializable()]
    public class NoDateDirsException : DifferentPublishException
    {
        /// <summary>
        /// The folder path is inserted into the localized message, so it should be the place that
        /// was searched.
        /// </summary>
        public NoDateDirsException(String folder)
            : base(String.Format(ErrorMessages.NoDateDirsException, folder))
        { 
        }

        protected NoDateDirsException(SerializationInfo info, StreamingContext context) : base(info,context) { }
    }


    /// <summary>
    /// Исключение, выбрасываемое в случае, если в имени каталога отсутствует IP адрес
    /// </summary>
    [Serializable()]
    public class NoIPInDirNameException : DifferentPublishException
    {
        private string p;
        /// <summary>
        /// The directory name is inserted into the localized message.
        /// </summary>
        public NoIPInDirNameException(string dirName)
            : base(String.Format(ErrorMessages.NoIP, dirName))
        { }

        protected NoIPInDirNameException(SerializationInfo info, StreamingContext context) : base(info,context) { }

      
    }

     /// <summary>
    /// Исключение, выбрасываемое в случае, если получить название канала не удается
    /// </summary>
    [Serializable()]
    public class GetChannelNameException : DifferentPublishException
    {
        /// <summary>
        /// The directory name goes into the message, and ex is kept as the inner exception.
        /// </summary>
        public GetChannelNameException(String dirName, Exception ex)
            : base(String.Format(ErrorMessages.GetChannelNameException, dirName), ex)
        {
            // Set in this constructor only, so a deserialized instance gets its value from the
            // base class state instead.
            publishVariant = PublishVariants.PR_GENERAL;
        }

        protected GetChannelNameException(SerializationInfo info, StreamingContext context) : base(info,context) {}
    }
}
