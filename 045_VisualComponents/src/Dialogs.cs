using System;
using System.ComponentModel;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro;

namespace VisualComponents
{
    public static class Dialogs
    {
        /// <summary>
        /// A worker that sets the Windows audio service to start automatically and starts it. A
        /// failure is published as LaunchServiceException when the worker completes.
        /// </summary>
        public static BackgroundWorker AsyncPrepareAudioService()
        {
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += delegate
            {
                string serviceName = WindowsService.WindowsAudio;
                try
                {
                    WindowsService.SetAutomaticMode(serviceName);
                    WindowsService.Start(serviceName);
                }
                catch (Exception e)
                {
                    throw new LaunchServiceException(serviceName, e);
                }
            };
            worker.RunWorkerCompleted += delegate(object sender, RunWorkerCompletedEventArgs e)
            {
                if (e.Error != null)
                    ExceptionManager.Publish(e.Error);
                ((BackgroundWorker)sender).Dispose();
            };
            return worker;
        }
    }
}
