// *****************************************************************************
//
//  File:               MainLogViewer.cs
//  Description:        Provide a static function to startup LogViewer.
// *****************************************************************************

using System;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace LogViewer
{
    /// <summary>
    /// A static class for startup LogViewer
    /// </summary>
    public class MainLogViewer 
    {
        /// <summary>
        /// FormClosed event is raised when the LogViewer Form is closed. 
        /// </summary>
        public static event EventHandler FormClosed;

        /// <summary>
        /// KillIntervalChanged event is raised when the Kill Interval of LogViewer changes
        /// </summary>
        private static KillIntervalChangedHandler killIntervalChanged;
        /// <summary>
        /// Custom accessors keep each handler subscribed at most once and serialize changes to the
        /// shared static delegate field.
        /// </summary>
        public static event KillIntervalChangedHandler KillIntervalChanged
        {
            // Synchronized on a static accessor locks on the type, so add and remove cannot
            // interleave their read-modify-write of killIntervalChanged.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                // Removing first makes adding idempotent: if value is already in the invocation
                // list, subscribing again still leaves one copy, so a handler never fires twice
                // per change.
                killIntervalChanged -= value;
                killIntervalChanged += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                killIntervalChanged -= value;
            }
        }
        
        /// <summary>
        /// Show LogViewer in the specific location
        /// </summary>
        /// <param name="dbName"></param>
        /// <param name="location"></param>
        public static void ShowViewer(string dbName, Point location)
        {           
           // Both close handlers are attached before showing, so the static FormClosed and
           // KillIntervalChanged events report on every viewer opened here.
           LogViewer lv = new LogViewer(dbName);
            lv.FormClosed += new FormClosedEventHandler(lv_FormClosed);
            lv.FormClosing += new FormClosingEventHandler(lv_FormClosing);
            // Manual start position makes the Location assigned below take effect instead of the
            // default Windows placement.
            lv.StartPosition = FormStartPosition.Manual;

            // A caller-supplied point wins; Point.Empty, that is (0,0), means the position is
            // chosen automatically.
            if (location != Point.Empty) 
            {
                lv.Location = location;
            } 
            else 
            {
                Screen[] screens = Screen.AllScreens;

                //calculate the primary screens for dual monitor
                int locationX = 0;
                for (int i = 0; i < screens.Length - 1; i++)
                    locationX += screens[i].Bounds.Width;

                foreach (Screen screen in Screen.AllScreens) 
                {
                    if (!screen.Primary) 
                    {
                        // Centres on the first non-primary screen, offset by that screen's origin.
                        // Example: a 1280x1024 screen at X=1920 with an 800x600 form gives
                        // (240+1920, 212+0) = (2160, 212).
                        lv.Location = new Point((screen.Bounds.Size.Width - lv.Width) / 2 + screen.Bounds.Location.X, (screen.Bounds.Size.Height - lv.Height) / 2 + screen.Bounds.Location.Y);
                        break;
                    }
                }

                // With a single monitor the loop finds no secondary screen, so the form is centred
                // on that screen measured from origin (0,0).
                if (Screen.AllScreens.Length == 1) // for Single Monitor
                    lv.Location = new Point((Screen.AllScreens[0].Bounds.Size.Width - lv.Width) / 2, (Screen.AllScreens[0].Bounds.Size.Height - lv.Height) / 2);
            }

            try
            {
                // ShowDialog blocks until the form closes, so the closing and closed handlers have
                // already run when this method returns.
                lv.ShowDialog();
            }
            catch (Exception e)
            {
                // Failures while showing are published through the exception manager and not
                // rethrown, so the caller returns normally.
                ExceptionManager.Publish(new LogViewerShowException(e));
            }
        }

        /// <summary>
        /// Show LogViewer in the middle of screen (not as a dialog)
        /// </summary>
        public static LogViewer ShowViewerNotDialog(string dbName)
        {
            // Same setup and centring as ShowViewer without a caller location; the form is
            // returned because Show does not wait for it to close.
            LogViewer lv = new LogViewer(dbName);
            lv.FormClosed += new FormClosedEventHandler(lv_FormClosed);
            lv.FormClosing += new FormClosingEventHandler(lv_FormClosing);
            lv.StartPosition = FormStartPosition.Manual;

            Screen[] screens = Screen.AllScreens;

            //calculate the primary screens for dual monitor
            int locationX = 0;
            for (int i = 0; i < screens.Length - 1; i++)
                locationX += screens[i].Bounds.Width;

            foreach (Screen screen in Screen.AllScreens)
            {
                if (!screen.Primary)
                {
                    lv.Location = new Point((screen.Bounds.Size.Width - lv.Width) / 2 + screen.Bounds.Location.X, (screen.Bounds.Size.Height - lv.Height) / 2 + screen.Bounds.Location.Y);
                    break;
                }
            }

            if (Screen.AllScreens.Length == 1) // for Single Monitor
                lv.Location = new Point((Screen.AllScreens[0].Bounds.Size.Width - lv.Width) / 2, (Screen.AllScreens[0].Bounds.Size.Height - lv.Height) / 2);

            try
            {
                lv.Show();
            }
            catch (Exception e)
            {
                ExceptionManager.Publish(new LogViewerShowException(e));
            }
            // The viewer is returned even when Show threw and the failure was only published.
            return lv;
        }

        // Methods    
        private static void lv_FormClosed(object sender, FormClosedEventArgs e)
        {
            if (FormClosed != null)
            {
                // The original sender, the closed LogViewer, is passed on so subscribers can tell
                // which viewer closed.
                FormClosed(sender, e);
            }
        }

        static void lv_FormClosing(object sender, FormClosingEventArgs e)
        {
            LogViewer viewer = sender as LogViewer;
            // The as cast turns any other sender into a no-op; only a viewer reporting a changed
            // kill day count raises KillIntervalChanged.
            if (viewer != null && viewer.KillDayCountChanged)
            {
                OnKillIntervalChanged(viewer.KillDayCount);
            }
        }

        static void lv_Disposed(object sender, EventArgs e)
        {
            if (FormClosed != null)
            {
                FormClosed(sender, e);
            }
        }

        private static void OnKillIntervalChanged(int inteval)
        {
            // A null delegate means no subscribers; otherwise every subscribed handler receives
            // the new day count.
            if (killIntervalChanged != null)
                killIntervalChanged(inteval);
        }
    }
}
