using System;
using System.Collections.Generic;
using System.Threading;
using Peldatro.CamManager;
using Peldatro.Camera;
using Peldatro.ApplicationEnviroment;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace SelteVan
{
    /// <summary>
    /// Расширение поиска камер из CamManager с обработкой сигнала окончания поиска.
    /// </summary>
    public static class CameraSearcher
    {
        #region Constants

        /// <summary>
        /// Таймаут сканирования.
        /// </summary>
        static uint searchTimeOut = 10000;

        #endregion

        #region Inner variables

        /// <summary>
        /// Объект для отлова сигнала окончания поиска.
        /// </summary>
        static AutoResetEvent waitFinder = new AutoResetEvent(false);

        /// <summary>
        /// Список обнаруженных камер.
        /// </summary>
        static List<IAMCamera> camList = new List<IAMCamera>();

        #endregion

        /// <summary>
        /// Обработчик сигнала окончания поиска.
        /// </summary>
        static void callbackEndOfSearch()
        {
            // Wakes the thread blocked in CamSearcher. The event is auto-reset, so one signal
            // releases exactly one wait, and a signal left over from an earlier search is cleared
            // by the Reset before the next one.
            waitFinder.Set();
        }

        /// <summary>
        /// Запуск поиска камер
        /// </summary>
        /// <returns>Список обнаруженных камер</returns>
        public static List<IAMCamera> CamSearcher()
        {
            // установка локализайии потока
            Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture = ApplicationEnviroment.AppCulture;
            
            // собственно поиск
            waitFinder.Reset();
            // The culture is set before the search so that any localized text raised on this
            // thread, including SearchFailedException, uses the application culture.
            CamManager.SearchAllCam(callbackEndOfSearch, searchTimeOut, null, null, true);
            // ожидание окончания поиска
            try
            {
                // The wait is twice the scan timeout, so 10000 ms gives 20000 ms, leaving the
                // callback time to arrive after the scan itself ends. A timeout is published
                // below, and the list is still read.
                if (!waitFinder.WaitOne(Convert.ToInt32(searchTimeOut * 2)))
                    throw new SearchFailedException();
            }
            catch (Exception exc)
            {
                // Failures are published, not rethrown, so the caller always gets a list, possibly
                // empty or left over from an earlier search.
                ExceptionManager.Publish(exc);
            }
            // The same static list instance is returned on every call and refilled here, so a list
            // held from a previous call changes under its holder.
            camList.Clear();
            camList.AddRange(CamManager.LastFindedCamList);
            return camList;
        }
    }
}
