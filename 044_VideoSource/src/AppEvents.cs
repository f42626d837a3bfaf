/*
 * Holds the application's process-wide notification hub: static events for video panel status,
 * window minimize and maximize, settings, language, camera list, view document changes and a
 * general application event, each backed by a private static delegate field. Subscribers attach
 * through custom add and remove accessors, and any code calls the matching static On... method to
 * invoke the handlers synchronously on its own thread. Three events register handlers with
 * lock-free compare-and-swap loops; the other five lock the type and drop an existing copy of a
 * handler before adding it. Only the general application event catches handler exceptions; the
 * other raisers let them reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using System.Xml.Serialization;
using Peldatro.DifferentPublishExceptions;
using System.Runtime.CompilerServices;
using Peldatro.ApplicationLog;

namespace VideoSource
{
    /// <summary>
    /// Summary description for AppEvents.
    /// </summary>
    public class AppEvents
    {
        /// <summary>
        /// Backing delegates for the events below; each is null while nothing is subscribed, which
        /// is why every On... method tests for null before invoking.
        /// </summary>
        private static StatusChanged videoPanelStatusChanged;
        private static AppMinimize appMinimize;
        private static AppMaximize appMaximize;
        private static AppSettingsChanged appSettingsChanged;
        private static AppEvent appEventOccur;
        private static AppSettingsChanged languageChanged;
        private static AppSettingsChanged _CamListChanged;
        private static ViewDocChanged _ViewDocChangedEvent;
        #region Events
		
        public static event StatusChanged VideoPanelChangeStatusEvent
        {			
            add
            {				
                // Lock-free subscribe: read the current delegate, build a combined one, and
                // publish it only if the field still holds what was read. If another thread
                // changed it meanwhile, CompareExchange returns that newer value, the loop retries
                // with it, and no concurrent subscription is lost. Duplicates are allowed, so
                // adding a handler twice makes it run twice.
                StatusChanged ID;  
                StatusChanged ID2 = videoPanelStatusChanged;
                do 
                { 
                    ID = ID2; 
                    StatusChanged ID3 = (StatusChanged)System.Delegate.Combine(ID, value); 
                    ID2 = System.Threading.Interlocked.CompareExchange(ref videoPanelStatusChanged, ID3, ID); 
                } 
                while (ID2 != ID); 
            }				
            remove
            {				
                // Same retry loop for unsubscribing; Delegate.Remove takes out the last matching
                // entry, and removing the only handler leaves the field null.
                StatusChanged ID;
                StatusChanged ID2 = videoPanelStatusChanged;
                do 
                { 
                    ID = ID2; 
                    StatusChanged ID3 = (StatusChanged)System.Delegate.Remove(ID, value); 
                    ID2 = System.Threading.Interlocked.CompareExchange(ref videoPanelStatusChanged, ID3, ID); 
                } 
                while (ID2 != ID); 
            }
        }

        public static event AppMinimize AppMinimizeEvent
        {			
            add
            {				
                AppMinimize ID;  
                AppMinimize ID2 = appMinimize;
                do 
                { 
                    ID = ID2; 
                    AppMinimize ID3 = (AppMinimize)System.Delegate.Combine(ID, value); 
                    ID2 = System.Threading.Interlocked.CompareExchange(ref appMinimize, ID3, ID); 
                } 
                while (ID2 != ID); 
            }				
            remove
            {				
                AppMinimize ID;
                AppMinimize ID2 = appMinimize;
                do 
                { 
                    ID = ID2; 
                    AppMinimize ID3 = (AppMinimize)System.Delegate.Remove(ID, value); 
                    ID2 = System.Threading.Interlocked.CompareExchange(ref appMinimize, ID3, ID); 
                } 
                while (ID2 != ID); 
            }
        }

        public static event AppMaximize AppMaximizeEvent
        {			
            add
            {				
                AppMaximize ID;  
                AppMaximize ID2 = appMaximize;
                do 
                { 
                    ID = ID2; 
                    AppMaximize ID3 = (AppMaximize)System.Delegate.Combine(ID, value); 
                    ID2 = System.Threading.Interlocked.CompareExchange(ref appMaximize, ID3, ID); 
                } 
                while (ID2 != ID); 
            }				
            remove
            {				
                AppMaximize ID;
                AppMaximize ID2 = appMaximize;
                do 
                { 
                    ID = ID2; 
                    AppMaximize ID3 = (AppMaximize)System.Delegate.Remove(ID, value); 
                    ID2 = System.Threading.Interlocked.CompareExchange(ref appMaximize, ID3, ID); 
                } 
                while (ID2 != ID); 
            }
        }

        public static event AppSettingsChanged AppSettingsChanged
        {
            // Synchronized on a static accessor locks on the AppEvents type, so all of these
            // accessors serialize against each other. Removing before adding keeps a handler
            // registered once: subscribing the same handler twice leaves one entry, moved to the
            // end of the invocation list.
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                appSettingsChanged -= value;
                appSettingsChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { appSettingsChanged -= value; }
        }
        public static event AppEvent AppEventOccur
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                // Same remove-then-combine rule as AppSettingsChanged, written with explicit
                // Delegate calls.
                appEventOccur = (AppEvent)Delegate.Remove(appEventOccur, value);
                appEventOccur = (AppEvent)Delegate.Combine(appEventOccur, value);
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove
            {
                appEventOccur = (AppEvent)Delegate.Remove(appEventOccur, value);
            }
        }

        public static event AppSettingsChanged LanguageChanged
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                languageChanged -= value;
                languageChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { languageChanged -= value; }
        }

        public static event AppSettingsChanged CamListChanged
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _CamListChanged -= value;
                _CamListChanged += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { _CamListChanged -= value; }
        }

        public static event ViewDocChanged ViewDocChangedEvent
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add
            {
                _ViewDocChangedEvent -= value;
                _ViewDocChangedEvent += value;
            }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { _ViewDocChangedEvent -= value; }
        }

        #endregion
        #region Event Handler
        public static void OnAppMinimizeEvent() 
        {
            if(appMinimize != null) 
                appMinimize();
        }
        public static void OnAppMaximizeEvent() 
        {
            if (appMaximize != null)
                appMaximize();
        }
        public static void OnViewDocChangedEvent(object viewdoc, int screenID)
        {
            if (_ViewDocChangedEvent != null)
                _ViewDocChangedEvent(viewdoc, screenID);
        }

        /// <summary>
        /// Raises the general application event. A ThreadAbortException is caught without
        /// publishing, while the runtime still rethrows it at the end of the catch. Any other
        /// exception from a handler is wrapped together with the event object and passed to
        /// ExceptionManager.Publish instead of reaching the caller, and handlers after the failing
        /// one in the invocation list do not run for that event.
        /// </summary>
        public static void OnAppEvent(IAMAppEvent Event)
        {
            if(appEventOccur!=null)
                try
                {
                    appEventOccur(Event);
                }
                    #region processing of exceptions
                catch (System.Threading.ThreadAbortException)
                {
                }
                catch (Exception ex)
                {
                    ExceptionManager.Publish(
                        new EventRaisedProcessingException(Event, ex));
                }
            #endregion
        }

        /// <summary>
        /// Unlike OnAppEvent, this and the other raisers do not catch, so a handler's exception
        /// propagates to whoever raised the event.
        /// </summary>
        public static void OnVideoPanellStatusChanged(object sender, object status)
        {
            if (videoPanelStatusChanged != null)
                videoPanelStatusChanged(sender, status);
        }

        public static void OnAppSettingsChanged(object settings)
        {
            if(appSettingsChanged != null)
                appSettingsChanged(settings);
        }

        public static void OnLanguageChanged(object language)
        {
            if (languageChanged != null)
                languageChanged(language);
        }

        public static void OnCamListChanged(object CamList)
        {
            if (_CamListChanged != null)
                _CamListChanged(CamList);
        }

        #endregion
    }
}
