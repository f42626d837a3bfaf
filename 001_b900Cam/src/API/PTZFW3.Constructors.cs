/*
 * Sets the timing defaults, creates an empty command queue with a semaphore that starts at zero,
 * and stores the camera. It then starts the worker thread that drains the queue.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace b900Cam.API
{
    /// <summary>
    /// PTZ камеры FW3.X.X.
    /// </summary>
    public partial class PTZFW3 : Peldatro.Camera.IAMPTZ, IDisposable
    {        
        #region Функции
        /// <summary>
        /// Применить параметры по умолчанию.
        /// </summary>
        protected void InitializeParams()
        {
            commandTimeLife = 3000;
            minCommandTime = 100;
            ptzCommands = new Queue<PTZCommandDescription>();
            sendCommandSemaphore = new Semaphore(0, 5000);
        }
        #endregion

        #region Конструкторы
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="device">Камера, к которой подключен PTZ.</param>
        public PTZFW3(BSeriesBaseCamera device)
        {
            InitializeParams();

            minCommandTime = 100; 
            this.device = device;

            // This must come last, because the thread name reads device.conString and the worker
            // waits on the semaphore as soon as it starts.
            CreatePTZCommandThread();
        }
        #endregion
    }
}
