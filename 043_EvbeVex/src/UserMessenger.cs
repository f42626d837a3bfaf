/*
 * Polls the running service on a timer for queued user messages and shows each as a topmost popup
 * stacked in the bottom-right corner of the primary screen. Start stores the service controller
 * once and starts the timer. Each tick stops the timer, picks at most one message (a one-off
 * service-unavailable or service-available notice, or the next queued message), shows it, and
 * restarts the timer unless a socket or remoting failure called Stop. The shared formList, guarded
 * by locks, holds the visible forms oldest first, and its first form carries the boundary flag.
 * Every add or close lays the forms out again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using SharedEnv;
using VideoSource;

namespace EvbeVex
{
	class UserMessenger
	{
		/// <summary>
		/// Visible popups, oldest first; the tick handler keeps it at eight at most.
		/// </summary>
		static List<UserMessageForm> formList = new List<UserMessageForm>();
		static System.Timers.Timer timer = new System.Timers.Timer();
		static bool isServiceUnavailableMessageShow = false;
		public static bool enabled = true;
		static bool exceptionCaught = false;
		static ServiceController serviceController = null;

		public static void Start( ServiceController serviceController )
		{
			exceptionCaught = false;
			if ( UserMessenger.serviceController == null )
			{	
				UserMessenger.serviceController = serviceController;
				// Elapsed is marshaled onto the thread that created this form, so ticks can create
				// and show forms directly.
				timer.SynchronizingObject = new UserMessageForm();
				timer.Interval = 10000;
				// Unsubscribing first keeps the handler from being attached twice.
				timer.Elapsed -= new ElapsedEventHandler( timer_Elapsed );
				timer.Elapsed += new ElapsedEventHandler( timer_Elapsed );
			}
			timer.Start();
		}

		static void timer_Elapsed( object sender, ElapsedEventArgs e )
		{
			try
			{
				// Stopped while a tick runs so ticks never overlap; the finally block restarts it.
				timer.Stop();
				if ( serviceController != null && serviceController.Status == ServiceControllerStatus.Running )
				{
					UserMessage um = null;

					if ( SharedEnvironment.ServiceConfig == null )
					{
						if ( !isServiceUnavailableMessageShow )
						{
							um = new UserMessage( new ConString(), Messages.ServiceUnavailible, UserMessageType.mtError );
							isServiceUnavailableMessageShow = true;
						}
					}
					else if ( isServiceUnavailableMessageShow )
					{
						um = new UserMessage( new ConString(), Messages.ServiceAvailible, UserMessageType.mtInfo );
						isServiceUnavailableMessageShow = false;
					}
					else
					{
						try
						{
							um = SharedEnvironment.ServiceConfig.GetNextUserMessage();
						}
						catch ( SocketException )
						{
							Stop();
							exceptionCaught = true;
						}
						catch ( RemotingException )
						{
							Stop();
							exceptionCaught = true;
						}
						catch ( Exception ex )
						{
							ExceptionManager.Publish( ex );
						}
					}

					// When disabled, the fetched message is dropped, but the finally block still
					// restarts polling.
					if ( !enabled )
					{
						return;
					}

					if ( um != null )
					{
						string messageText = um.dateTime.ToString() + "\r\n\r\n";
						if ( um.camConParams != null && um.camConParams.ip.Length > 0 )
							messageText += um.camConParams.ip + ": ";
						messageText += um.text;

						UserMessageForm form = new UserMessageForm();
						form.MessageText = ( um.camConParams != null ? um.camConParams.ip + ": " : "" ) + messageText;
						form.MessageColor = um.messageType == UserMessageType.mtInfo ? Color.Yellow :
							( um.messageType == UserMessageType.mtError ? Color.Red : Color.Pink );
						form.FormClosed += new FormClosedEventHandler( form_FormClosed );
						lock ( formList )
						{
							// With eight forms showing, the oldest is asked to close before the
							// new one is added.
							if ( formList.Count == 8 )
							{
								formList[ 0 ].CloseForm();
							}
							formList.Add( form );
							if ( formList.Count == 1 )
								formList[ 0 ].IsBoundaryMessage = true;
						}
						UpdateFormLocation();
						form.TopMost = true;
						form.Show();
					}
				}
				// Once a tick gets this far, later polls run every 500 ms instead of the initial
				// 10 s.
				timer.Interval = 500;
			}
			finally
			{
				if ( !exceptionCaught )
				{
					timer.Start();
				}
			}
		}

		private static void UpdateFormLocation()
		{
			lock ( formList )
			{
				int i = 0;
				int top = Screen.PrimaryScreen.Bounds.Bottom;
				int left = Screen.PrimaryScreen.Bounds.Right;
				foreach ( UserMessageForm form in formList )
				{
					++i;
					// The fifth form starts a second column one form width to the left, again from
					// the screen bottom; each form otherwise sits one pixel above the previous
					// one.
					if ( i == 5 )
					{
						left -= form.Width - 1;
						top = Screen.PrimaryScreen.Bounds.Bottom;
					}
					form.SetLocation( top - form.Height, left - form.Width );
					top = form.Top - 1;
				}
			}
		}

		static void form_FormClosed( object sender, FormClosedEventArgs e )
		{
			lock ( formList )
			{
				( ( UserMessageForm )sender ).IsBoundaryMessage = false;
				formList.Remove( ( UserMessageForm )sender );
				if ( formList.Count > 0 )
				{
					// The new oldest form takes over the boundary flag.
					formList[ 0 ].IsBoundaryMessage = true;
				}
			}
			( ( UserMessageForm )sender ).Dispose();
			sender = null;
			UpdateFormLocation();
		}

		public static void Stop()
		{
			timer.Stop();
			lock ( formList )
			{
				foreach ( UserMessageForm form in formList )
				{
					// Detached first so closing does not run form_FormClosed, which removes forms
					// from the list being enumerated here.
					form.FormClosed -= new FormClosedEventHandler( form_FormClosed );
					form.CloseForm();
				}
				formList.Clear();
			}
		}
	}
}
