/*
 * Pairs an SDK response header with the stream holding the response body. The object owns that
 * stream: disposing or finalizing it disposes the stream as well, and GetResponseStream then
 * throws ObjectDisposedException.
 */
using System;
using System.IO;
using Peldatro.BSeries.CamSettings;
using log4net;


namespace b900Cam.SDCard
{
    /// <summary>
    /// Представляет результат выполнения SDK-запроса
    /// </summary>
    internal class SDKResponse : IDisposable
    {
        private Stream _responseStream;
        /// <summary>
        /// Заголовок SDK-ответа
        /// </summary>
        public _COMM_HEAD ResponseHead { get; private set; }

        private bool _isDisposed;
        public SDKResponse(_COMM_HEAD responseHead, Stream responseStream)
        {
            ResponseHead = responseHead;
            _responseStream = responseStream;
        }

        /// <summary>
        /// Возвращает поток с данными ответа
        /// </summary>
        public Stream GetResponseStream()
        {
            if (_isDisposed)
                throw new ObjectDisposedException(GetType().Name);
            
            return _responseStream;
        }

        ~SDKResponse() { Dispose(false); }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        protected void Dispose(bool disposing)
        {
            _isDisposed = true;
            // A stream obtained earlier from GetResponseStream is this same object, so it becomes
            // unusable here too.
            _responseStream.Dispose();
        }
    }
}
