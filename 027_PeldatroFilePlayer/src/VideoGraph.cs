/*
 * Base class that owns one DirectShow filter graph and gives derived graphs its control, event,
 * video-window and audio interfaces, all cast from the same COM object. Once a display control is
 * set, it owns the graph's video window, which is resized along with it. CreateWindowEventControl
 * makes the graph post its events to a hidden window; OnGraphNotify drains those events and raises
 * ClipCompletedHandlers when playback completes. ClearAll, called by Dispose, detaches both
 * windows and releases the graph once.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using Peldatro.DirectShow;
using Peldatro.CameraStream;

using DirectShowLib;

namespace Peldatro.FilePlayer
{
	public delegate void ClipCompletedHandler(object sender);

	///<summary>
	///DirectShow filter graph: shows its video in a control, runs, pauses and stops it, sets the
	///audio volume and raises ClipCompletedHandlers when the clip has played to its end
	///</summary>
	public abstract class VideoGraph : IDisposable
	{
		private const int WM_GRAPHNOTIFY = 0x8001;

		protected IGraphBuilder graphBuilder;
		protected IMediaControl mediaControl;
		protected IMediaEventEx mediaEvent;
		protected IVideoWindow videoWindow;
		private IBasicAudio basicAudio;

		protected StreamInfo streamInfo;
		protected uint pictureOffsetX;
		protected uint pictureOffsetY;

		private Control displayControl;
		private GraphMessageFilter eventControl;

		public event ClipCompletedHandler ClipCompletedHandlers;

		protected VideoGraph()
		{
			graphBuilder = (IGraphBuilder)new FilterGraph();
			mediaControl = (IMediaControl)graphBuilder;
			mediaEvent = (IMediaEventEx)graphBuilder;
			// IVideoWindow and IBasicAudio are taken with 'as', so either may be null, and the
			// members that use them check for that first.
			videoWindow = graphBuilder as IVideoWindow;
			basicAudio = graphBuilder as IBasicAudio;
		}

		public abstract Bitmap CapturedPictureWithoutTitle { get; }

		public abstract Bitmap NewestCapturedPictureWithoutTitle { get; }

		/// <summary>
		/// Volume is in hundredths of a decibel, from -10000 (silence) to 0 (full level), as
		/// IBasicAudio defines it.
		/// </summary>
		public int MinVolumeValue
		{
			get { return -10000; }
		}

		public int MaxVolumeValue
		{
			get { return 0; }
		}

		public bool IsAudioEnabled
		{
			get
			{
				int volume;
				// Reading the volume serves as a probe, because the call fails when nothing in the
				// graph handles audio.
				return (basicAudio != null) && (basicAudio.get_Volume(out volume) >= 0);
			}
		}

		public int Volume
		{
			get
			{
				int volume;
				// A graph without audio reports -10000, the silent end of the range.
				return IsAudioEnabled && (basicAudio.get_Volume(out volume) >= 0) ? volume : MinVolumeValue;
			}
			set
			{
				// Without audio, the new value is ignored. A failing put_Volume, such as one for a
				// value outside -10000..0, throws.
				if (IsAudioEnabled)
					DsError.ThrowExceptionForHR(basicAudio.put_Volume(value));
			}
		}

		///<summary>
		///окно отображения видео, IntPtr.Zero без него
		///</summary>
		public IntPtr Handle
		{
			get { return displayControl == null ? IntPtr.Zero : displayControl.Handle; }
		}

		protected FilterState CurGraphState
		{
			get
			{
				FilterState state;
				// GetState waits up to 100 ms. An intermediate state is not a failure code, so it
				// is still returned, while a real failure reads as Stopped.
				if ((mediaControl == null) || (mediaControl.GetState(100, out state) < 0))
					return FilterState.Stopped;
				return state;
			}
		}

		///<summary>
		///вывод видео в заданный контрол, null отключает вывод
		///</summary>
		public void SetDisplayControl(Control control)
		{
			// The previous control is released first, so its SizeChanged handler and the video
			// ownership never stay on two controls.
			if (displayControl != null)
			{
				displayControl.SizeChanged -= Parent_SizeChanged;
				if (videoWindow != null)
				{
					videoWindow.put_Visible(OABool.False);
					videoWindow.put_Owner(IntPtr.Zero);
				}
			}

			displayControl = control;

			if ((displayControl != null) && (videoWindow != null))
			{
				videoWindow.put_Owner(displayControl.Handle);
				videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
				// Mouse messages over the video go on to the control.
				videoWindow.put_MessageDrain(displayControl.Handle);
				displayControl.SizeChanged += Parent_SizeChanged;
				// This call is made once by hand so that the video fills the new control before
				// its first resize.
				Parent_SizeChanged(displayControl, EventArgs.Empty);
			}
		}

		protected virtual void Parent_SizeChanged(object sender, EventArgs e)
		{
			Rectangle rect = ((Control)sender).ClientRectangle;
			videoWindow.SetWindowPosition(rect.Left, rect.Top, rect.Width, rect.Height);
		}

		///<summary>
		///окно, которому граф посылает свои события
		///</summary>
		protected void CreateWindowEventControl()
		{
			// The hidden window is created only once; later calls just register it with the graph
			// again.
			if (eventControl == null)
			{
				eventControl = new GraphMessageFilter();
				eventControl.GraphNotifyHandlers += OnGraphNotify;
			}
			DsError.ThrowExceptionForHR(mediaEvent.SetNotifyWindow(eventControl.controlHandle, WM_GRAPHNOTIFY, IntPtr.Zero));
		}

		protected void OnGraphNotify()
		{
			bool isCompleted = false;
			EventCode code;
			IntPtr param1, param2;

			// A zero timeout empties the queue without waiting, and FreeEventParams is needed for
			// every event taken. Several Complete events in one batch still raise
			// ClipCompletedHandlers only once.
			while ((mediaEvent != null) && (mediaEvent.GetEvent(out code, out param1, out param2, 0) == 0))
			{
				mediaEvent.FreeEventParams(code, param1, param2);
				isCompleted |= (code == EventCode.Complete);
			}

			if (isCompleted && (ClipCompletedHandlers != null))
				ClipCompletedHandlers(this);
		}

		protected List<IBaseFilter> GetFilterList()
		{
			List<IBaseFilter> filters = new List<IBaseFilter>();
			IEnumFilters enumFilters;

			// If EnumFilters fails, the list stays empty; otherwise each Next call adds one filter
			// until the enumerator runs out.
			if (((IFilterGraph)graphBuilder).EnumFilters(out enumFilters) == 0)
			{
				IBaseFilter[] filter = new IBaseFilter[1];
				while (enumFilters.Next(1, filter, IntPtr.Zero) == 0)
					filters.Add(filter[0]);
				if (Marshal.IsComObject(enumFilters))
					Marshal.ReleaseComObject(enumFilters);
			}

			return filters;
		}

		public virtual void Start()
		{
			DsError.ThrowExceptionForHR(mediaControl.Run());
		}

		public void Pause()
		{
			DsError.ThrowExceptionForHR(mediaControl.Pause());
		}

		public void Stop()
		{
			DsError.ThrowExceptionForHR(mediaControl.Stop());
		}

		protected virtual void ClearAll()
		{
			// The event window is removed first, so no graph notification arrives while the graph
			// is being released.
			if (eventControl != null)
			{
				eventControl.GraphNotifyHandlers -= OnGraphNotify;
				eventControl.Dispose();
				eventControl = null;
			}

			if (displayControl != null)
			{
				displayControl.SizeChanged -= Parent_SizeChanged;
				displayControl = null;
			}

			// All the interfaces are one object, released once when it is a COM object.
			if (graphBuilder != null && Marshal.IsComObject(graphBuilder))
				Marshal.ReleaseComObject(graphBuilder);

			graphBuilder = null;
			mediaControl = null;
			mediaEvent = null;
			videoWindow = null;
			basicAudio = null;
			streamInfo = null;
		}

		public void Dispose()
		{
			// After ClearAll every field is null, so a second Dispose does nothing.
			ClearAll();
			GC.SuppressFinalize(this);
		}
	}
}
