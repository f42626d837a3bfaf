/*
 * Starts the Windows Forms application and defines the exception types it reports. Main takes both
 * thread cultures from ApplicationEnviroment.AppCulture and refuses to run while another process
 * of the same name exists. It then hooks a UI-thread exception handler and a message filter, runs
 * MainController, and unhooks both in a finally block; anything it catches goes to
 * ExceptionManager.Publish. The exception types build their messages from ErrorMessages templates,
 * some filled through String.Format, and three of those deriving from DifferentPublishException
 * set publishVariant to PublishVariants.Log.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Windows.Forms;
using Peldatro.ApplicationEnviroment;
using Peldatro.DifferentPublishExceptions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OEMResources;

namespace EvbeVex
{
    /// <summary>
    /// Holds only the entry point and its thread-exception handler; being static, it is never
    /// instantiated.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Главная точка входа для приложения.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The try spans the whole startup, so an exception from culture setup, the instance
            // check or anything escaping Application.Run is published rather than left unreported;
            // the finally block also runs on the early return below.
            try
            {
                // The UI culture is set before any Messages property is read: those properties
                // pass a culture that stays null unless Messages.Culture is assigned, and
                // ResourceManager.GetString then falls back to CurrentUICulture, so the
                // already-running warning appears in the application language.
                Thread.CurrentThread.CurrentUICulture = ApplicationEnviroment.AppCulture;
                // CurrentCulture governs number and date formatting on this thread, such as
                // String.Format output, so it is set to the same culture as the resource text.
                Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.AppCulture;
                // Assigned before Items.PELVITIXName is read for the warning below.
                Items.OemVersion = VersionItems.Peldatro;
                // EnableVisualStyles affects only controls created after it, so it comes before
                // any UI is shown.
                Application.EnableVisualStyles();
                // This must run before the application creates its first window, otherwise it
                // throws InvalidOperationException.
                Application.SetCompatibleTextRenderingDefault(false);

                // ProcessName has no path or .exe extension; it is the only key of the
                // single-instance check.
                string me = Process.GetCurrentProcess().ProcessName;
                Process[] procs = Process.GetProcessesByName(me);
                // GetProcessesByName also returns this process, so a second launch sees two
                // entries and stops here while a first launch sees one; any other process with the
                // same name counts as well.
                if (procs.Length > 1)
                {
                    // The running instance is not activated; the user only gets this warning
                    // naming the application.
                    MessageBox.Show(String.Format(Messages.AppAlreadyStarted, Items.PELVITIXName), Messages.Warning,
                                    MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Returning here skips hooking the handler and filter, but the finally block
                    // still runs.
                    return;
                }

                // Attached only after the instance check; exceptions thrown on the UI thread
                // during the message loop reach this handler instead of the default Windows Forms
                // error dialog, while exceptions on other threads do not.
                Application.ThreadException += unhandledExceptionHandler;
                // MessageFilter.instance, as an IMessageFilter, sees messages posted to this
                // thread's queue before they are dispatched to controls; the same instance is
                // removed in finally.
                Application.AddMessageFilter(MessageFilter.instance);
                // Blocks in the message loop until MainController ends it; finally runs only after
                // that or after an exception.
                Application.Run(new MainController());
            }
            catch (Exception e)
            {
                // Publishing swallows the exception, so Main returns normally after reporting it.
                ExceptionManager.Publish(e);
            }
            finally
            {
                // Cleanup undoes the two subscriptions in reverse order, detaching them from the
                // static Application state.
                Application.RemoveMessageFilter(MessageFilter.instance);
                Application.ThreadException -= unhandledExceptionHandler;
            }
        }

        /// <summary>
        /// Publishing and returning from a ThreadException handler lets the message loop go on
        /// instead of ending the application.
        /// </summary>
        private static void unhandledExceptionHandler(object sender, ThreadExceptionEventArgs e)
        {
            ExceptionManager.Publish(e.Exception);
        }
    }

    #region Nested type: AddingCameraToListException

    /// <summary>
    ///   Исключение при добавлении камеры в список.
    /// </summary>
    [Serializable]
    public class AddingCameraToListException : BaseApplicationException
    {
        /// <summary>
        /// The parameterless form carries only the fixed template text, with no cause attached.
        /// </summary>
        public AddingCameraToListException() : base(ErrorMessages.AddingCameraToListException) {}

        /// <summary>
        /// The inner overload keeps the original exception as InnerException, so a published record
        /// shows both the generic text and the underlying cause.
        /// </summary>
        public AddingCameraToListException(Exception inner) : base(
            ErrorMessages.AddingCameraToListException, inner) {}

        /// <summary>
        /// The protected serialization constructor lets this [Serializable] type be rebuilt on
        /// deserialization, for example across an AppDomain or remoting boundary; every type below
        /// has the same constructor.
        /// </summary>
        protected AddingCameraToListException(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion

    #region Nested type: CameraSearchException

    /// <summary>
    ///   Исключение поиска камер
    /// </summary>
    [Serializable]
    public class CameraSearchException : BaseApplicationException
    {
        public CameraSearchException() : base(ErrorMessages.CameraSearchException) {}

        /// <summary>
        /// Use this overload to wrap a failure from the search itself so its cause is kept.
        /// </summary>
        public CameraSearchException(Exception inner) : base(ErrorMessages.CameraSearchException, inner) {}

        protected CameraSearchException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion

    #region Nested type: ConfigParamNotFoundException

    /// <summary>
    ///   Исключение связанное с ошибками в конфигурации
    /// (параметр в секции не найден)
    /// </summary>
    [Serializable]
    public class ConfigParamNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// paramName and sectionName become String.Format arguments 0 and 1 in that order; a null
        /// argument is formatted as empty text rather than throwing.
        /// </summary>
        public ConfigParamNotFoundException(string paramName, string sectionName) : base(
            String.Format(ErrorMessages.ConfigParamNotFoundException, paramName, sectionName))
        {}

        /// <summary>
        /// Same formatting as above, with the triggering exception kept as the cause.
        /// </summary>
        public ConfigParamNotFoundException(string paramName, string sectionName, Exception inner) : base(
            String.Format(ErrorMessages.ConfigParamNotFoundException, paramName, sectionName), inner)
        {}

        protected ConfigParamNotFoundException(System.Runtime.Serialization.SerializationInfo info,
                                               System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                              context) {}
    }

    #endregion

    #region Nested type: ConfigurationSavingException

    /// <summary>
    /// Carries only the fixed ErrorMessages text; details of the failed save travel only through
    /// the inner exception.
    /// </summary>
    [Serializable]
    public class ConfigurationSavingException : BaseApplicationException
    {
        public ConfigurationSavingException() : base(ErrorMessages.ConfigurationSavingException) {}

        public ConfigurationSavingException(Exception inner) : base(
            ErrorMessages.ConfigurationSavingException, inner) {}

        protected ConfigurationSavingException(System.Runtime.Serialization.SerializationInfo info,
                                               System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                              context) {}
    }

    #endregion

    #region Nested type: ConfigSectionNotFoundException

    /// <summary>
    ///   Исключение связанное с ошибками в конфигурации
    /// (секция не найдена)
    /// </summary>
    [Serializable]
    public class ConfigSectionNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// sectionName is String.Format argument 0, so the message names the missing section.
        /// </summary>
        public ConfigSectionNotFoundException(string sectionName) : base(
            String.Format(ErrorMessages.ConfigSectionNotFoundException, sectionName))
        {}

        public ConfigSectionNotFoundException(string sectionName, Exception inner) : base(
            String.Format(ErrorMessages.ConfigSectionNotFoundException, sectionName), inner)
        {}

        protected ConfigSectionNotFoundException(System.Runtime.Serialization.SerializationInfo info,
                                                 System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {}
    }

    #endregion

    #region Nested type: ErrorLogShowException

    /// <summary>
    /// Follows the shape shared by most types here: fixed message, fixed message with cause, and
    /// deserialization.
    /// </summary>
    [Serializable]
    public class ErrorLogShowException : BaseApplicationException
    {
        public ErrorLogShowException() : base(ErrorMessages.ErrorLogShowException) {}

        public ErrorLogShowException(Exception inner) : base(ErrorMessages.ErrorLogShowException, inner) {}

        protected ErrorLogShowException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion

    #region Nested type: FillCameraInfoException

    /// <summary>
    ///   Исключение заполнения внутренней структуры информации о камере
    /// </summary>
    [Serializable]
    public class FillCameraInfoException : BaseApplicationException
    {
        /// <summary>
        /// ip, channel and port become String.Format arguments 0, 1 and 2; channel is unsigned, so
        /// no negative channel number can appear in the text.
        /// </summary>
        public FillCameraInfoException(string ip, uint channel, int port) : base(
            String.Format(ErrorMessages.FillCameraInfoException, ip, channel, port))
        {}

        public FillCameraInfoException(string ip, uint channel, int port, Exception inner) : base(
            String.Format(ErrorMessages.FillCameraInfoException, ip, channel, port), inner)
        {}

        protected FillCameraInfoException(System.Runtime.Serialization.SerializationInfo info,
                                          System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion

    #region Nested type: GetServiceConfigurationException

    /// <summary>
    ///   Исключение связанное с невозможностью получить конфигурацию сервиса
    /// </summary>
    [Serializable]
    public class GetServiceConfigurationException : BaseApplicationException
    {
        /// <summary>
        /// No detail argument is taken; the cause, when present, is the only context.
        /// </summary>
        public GetServiceConfigurationException() : base(ErrorMessages.GetServiceConfigurationException) {}

        public GetServiceConfigurationException(Exception inner) : base(
            ErrorMessages.GetServiceConfigurationException, inner) {}

        protected GetServiceConfigurationException(System.Runtime.Serialization.SerializationInfo info,
                                                   System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                                  context
                                                       ) {}
    }

    #endregion

    #region Nested type: IncorrectInputDataException

    /// <summary>
    ///   Исключение связанное с неверно заданными значениями в настройках
    /// </summary>
    [Serializable]
    public class IncorrectInputDataException : BaseApplicationException
    {
        /// <summary>
        /// dataName is formatted into the message as argument 0, so the name of the bad value
        /// travels in the message text only.
        /// </summary>
        public IncorrectInputDataException(string dataName) : base(
            String.Format(ErrorMessages.IncorrectInputDataException, dataName))
        {}

        public IncorrectInputDataException(string dataName, Exception inner) : base(
            String.Format(ErrorMessages.IncorrectInputDataException, dataName), inner)
        {}

        protected IncorrectInputDataException(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                            context) {}
    }

    #endregion

    #region Nested type: MainFormLoadException

    /// <summary>
    ///   Исключение, связанное с ошибками при формировании интерфейса
    /// </summary>
    [Serializable]
    public class MainFormLoadException : BaseApplicationException
    {
        /// <summary>
        /// Fixed-text exception for failures while the interface is being built, separate from the
        /// show-time type below.
        /// </summary>
        public MainFormLoadException() : base(ErrorMessages.MainFormLoadException) {}

        public MainFormLoadException(Exception inner) : base(ErrorMessages.MainFormLoadException, inner) {}

        protected MainFormLoadException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion

    #region Nested type: MainFormShowException

    /// <summary>
    ///   Исключение, связанное с ошибками при отображении интерфейса
    /// </summary>
    [Serializable]
    public class MainFormShowException : BaseApplicationException
    {
        public MainFormShowException() : base(ErrorMessages.MainFormShowException) {}

        public MainFormShowException(Exception inner) : base(ErrorMessages.MainFormShowException, inner) {}

        protected MainFormShowException(System.Runtime.Serialization.SerializationInfo info,
                                        System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion

    #region Nested type: VideoPlayerExecutableFileNotFoundException

    [Serializable]
    public class VideoPlayerExecutableFileNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// fileName is used only as String.Format argument 0; no property holds it.
        /// </summary>
        public VideoPlayerExecutableFileNotFoundException(string fileName) : base(
            String.Format(ErrorMessages.VideoPlayerExecutableFileNotFoundException, fileName))
        {}

        public VideoPlayerExecutableFileNotFoundException(string fileName, Exception inner) : base(
            String.Format(ErrorMessages.VideoPlayerExecutableFileNotFoundException, fileName), inner)
        {}

        protected VideoPlayerExecutableFileNotFoundException(System.Runtime.Serialization.SerializationInfo info,
                                                             System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {}
    }

    #endregion

    #region Nested type: VideoPlayerExecuteException

    [Serializable]
    public class VideoPlayerExecuteException : BaseApplicationException
    {
        public VideoPlayerExecuteException() : base(ErrorMessages.VideoPlayerExecuteException) {}

        public VideoPlayerExecuteException(Exception inner) : base(
            ErrorMessages.VideoPlayerExecuteException, inner) {}

        protected VideoPlayerExecuteException(System.Runtime.Serialization.SerializationInfo info,
                                              System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                            context) {}
    }

    #endregion

    #region Nested type: DontSupportTypeVeiwException

    [Serializable]
    public class DontSupportTypeVeiwException : DifferentPublishException
    {
        /// <summary>
        /// Derives from DifferentPublishException but, unlike the three types further down, leaves
        /// publishVariant as the base constructors set it.
        /// </summary>
        public DontSupportTypeVeiwException() : base(ErrorMessages.DontSupportTypeVeiwException) {}

        public DontSupportTypeVeiwException(Exception inner) : base(
            ErrorMessages.DontSupportTypeVeiwException, inner) {}

        protected DontSupportTypeVeiwException(System.Runtime.Serialization.SerializationInfo info,
                                               System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                             context) {}
    }

    #endregion

    #region Nested type: LoadingOfChannelNamesFailedException

    [Serializable]
    public class LoadingOfChannelNamesFailedException : DifferentPublishException
    {
        /// <summary>
        /// Also leaves publishVariant unchanged.
        /// </summary>
        public LoadingOfChannelNamesFailedException() : base(ErrorMessages.LoadingOfChannelNamesFailedException) {}

        public LoadingOfChannelNamesFailedException(Exception inner) : base(
            ErrorMessages.LoadingOfChannelNamesFailedException, inner) {}

        protected LoadingOfChannelNamesFailedException(System.Runtime.Serialization.SerializationInfo info,
                                                       System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {}
    }

    #endregion

    #region Nested type: AddingCameraToListExceptionOnlyLog

    [Serializable]
    public class AddingCameraToListExceptionOnlyLog : DifferentPublishException
    {
        /// <summary>
        /// Only an inner-exception constructor exists, so a cause is always attached; the message
        /// text is the one AddingCameraToListException uses.
        /// </summary>
        public AddingCameraToListExceptionOnlyLog(Exception inner) : base(
            ErrorMessages.AddingCameraToListException, inner)
        {
            // Assigned after the base constructor runs, so it overrides any value the base chose.
            publishVariant = PublishVariants.Log;
        }

        /// <summary>
        /// This constructor does not assign publishVariant itself.
        /// </summary>
        protected AddingCameraToListExceptionOnlyLog(System.Runtime.Serialization.SerializationInfo info,
                                                     System.Runtime.Serialization.StreamingContext context)
            : base(info, context) {}
    }

    #endregion

    #region Nested type: FindTreeNodeForConfException

    [Serializable]
    public class FindTreeNodeForConfException : DifferentPublishException
    {
        /// <summary>
        /// Besides deserialization this is the only constructor, so no cause can be attached.
        /// </summary>
        public FindTreeNodeForConfException() : base(ErrorMessages.FindTreeNodeForConfException)
        {
            publishVariant = PublishVariants.Log;
        }

        protected FindTreeNodeForConfException(System.Runtime.Serialization.SerializationInfo info,
                                               System.Runtime.Serialization.StreamingContext context) : base(info,
                                                                                                             context) {}
    }

    #endregion

    #region Nested type: LoadProfileListException

    [Serializable]
    public class LoadProfileListException : DifferentPublishException
    {
        /// <summary>
        /// A null conString yields empty text in place of the host instead of a
        /// NullReferenceException; otherwise conString.Host is argument 0.
        /// </summary>
        public LoadProfileListException(VideoSource.ConString conString) : base(
            String.Format(ErrorMessages.LoadProfileListException,
                          (conString == null) ? "" : conString.Host))
        {
            publishVariant = PublishVariants.Log;
        }

        /// <summary>
        /// Here the inner exception comes first in the parameter list, unlike the other types; the
        /// same null check on conString applies.
        /// </summary>
        public LoadProfileListException(Exception inner, VideoSource.ConString conString) : base(
            String.Format(ErrorMessages.LoadProfileListException,
                          (conString == null) ? "" : conString.Host), inner)
        {
            // Both public constructors set the Log variant, so only the deserialization path skips
            // this assignment.
            publishVariant = PublishVariants.Log;
        }

        protected LoadProfileListException(System.Runtime.Serialization.SerializationInfo info,
                                           System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {}
    }

    #endregion
}
