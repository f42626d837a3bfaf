// *****************************************************************************
//
//  File:               ExceptionsDescription.cs
//  Description:        Custom exceptions classes
//
// *****************************************************************************

using System;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogViewer
{
    /// <summary>
    /// Defines the LogViewerShowException exception.
    /// </summary>
    [Serializable]
    public class LogViewerShowException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LogViewerShowException()
            : base(ErrorMessages.LogViewerShowException)
        {            
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public LogViewerShowException(Exception inner)
            : base(ErrorMessages.LogViewerShowException, inner)
        {            
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected LogViewerShowException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Defines the ExportLogException exception.
    /// </summary>
    [Serializable]
    public class ExportLogException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ExportLogException()
            : base(ErrorMessages.ExportLogException)
        {
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public ExportLogException(Exception inner)
            : base(ErrorMessages.ExportLogException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected ExportLogException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Defines the ExcelNotFoundException exception.
    /// </summary>
    [Serializable]
    public class ExcelNotFoundException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public ExcelNotFoundException()
            : base(ErrorMessages.ExportLogException + " " + ErrorMessages.ExcelNotFoundException)
        {
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public ExcelNotFoundException(Exception inner)
            : base(ErrorMessages.ExportLogException + " " + ErrorMessages.ExcelNotFoundException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected ExcelNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Defines the LogViewerInitException exception.
    /// </summary>
    [Serializable]
    public class LogViewerInitException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LogViewerInitException()
            : base(ErrorMessages.LogViewerInitException)
        {
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public LogViewerInitException(Exception inner)
            : base(ErrorMessages.LogViewerInitException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected LogViewerInitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Defines the LogViewerInitMessageTypeException exception.
    /// </summary>
    [Serializable]
    public class LogViewerInitMessageTypeException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LogViewerInitMessageTypeException()
            : base(ErrorMessages.LogViewerInitMessageTypeException)
        {
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public LogViewerInitMessageTypeException(Exception inner)
            : base(ErrorMessages.LogViewerInitMessageTypeException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected LogViewerInitMessageTypeException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// Defines the LogViewerInitLogKeeperSettingsException exception.
    /// </summary>
    [Serializable]
    public class LogViewerInitLogKeeperSettingsException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LogViewerInitLogKeeperSettingsException()
            : base(ErrorMessages.LogViewerInitLogKeeperSettingsException)
        {
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public LogViewerInitLogKeeperSettingsException(Exception inner)
            : base(ErrorMessages.LogViewerInitLogKeeperSettingsException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected LogViewerInitLogKeeperSettingsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }


    /// <summary>
    /// Defines the LogViewerInitCamListException exception.
    /// </summary>
    [Serializable]
    public class LogViewerInitCamListException : BaseApplicationException
    {
        /// <summary>
        /// Default constructor.
        /// </summary>
        public LogViewerInitCamListException()
            : base(ErrorMessages.LogViewerInitCamListException)
        {
        }

        /// <summary>
        /// Constructor that allows for an inner exception to be passed in.
        /// </summary>
        /// <param name="inner">Inner exception object containing the exception information.</param>
        public LogViewerInitCamListException(Exception inner)
            : base(ErrorMessages.LogViewerInitCamListException, inner)
        {
        }

        /// <summary>
        /// Deserialization constructor
        /// </summary>
        /// <param name="info">Deserialization info</param>
        /// <param name="context">Deserialization context</param>
        protected LogViewerInitCamListException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
