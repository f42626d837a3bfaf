/*
 * Defines the player exception types and a pool that tracks IAMPlayer instances so that their
 * shutdown can be awaited. AddPlayer subscribes to each player's PlayerEndDisposing event and
 * resets a manual-reset event. Each player's end-of-disposal callback removes that player from the
 * list, and emptying the list sets the event again. Dispose marks the pool as disposing and starts
 * a background thread. That thread waits on the event for up to ten seconds and then raises
 * Disposed, whether or not every player has finished.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Threading;
using VideoSource;
using System.Drawing;

namespace Peldatro.Player
{
    #region Exceptions

    /// <summary>
    /// Both public constructors build the message from conParams.ip and mark the exception to be
    /// published only to the log.
    /// </summary>
    [System.Serializable]
    public class VideoPlayerDisposeException : DifferentPublishException
    {
        public VideoPlayerDisposeException(ConString conParams) : base(string.Format(ErrorMessages.VideoPlayerDisposeException, conParams.ip))
        {
            this.publishVariant = PublishVariants.ToLog;
        }
        public VideoPlayerDisposeException(ConString conParams, Exception inner)
            : base(string.Format(ErrorMessages.VideoPlayerDisposeException, conParams.ip), inner)
        {
            this.publishVariant = PublishVariants.ToLog;
        }
        protected VideoPlayerDisposeException(SerializationInfo info, StreamingContext context): base(info, context){}
    }

    /// <summary>
    /// Unlike the logged-only exceptions, this one derives from BaseApplicationException directly
    /// and sets no publish variant.
    /// </summary>
    [Serializable]
    public class VideoPlayerInitException : BaseApplicationException
    {
        public VideoPlayerInitException(ConString conParams) : base(string.Format(ErrorMessages.VideoPlayerInitException, conParams.ip))
        {
        }
        public VideoPlayerInitException(ConString conParams, Exception inner)
            : base(string.Format(ErrorMessages.VideoPlayerInitException, conParams.ip), inner)
        {
        }
        protected VideoPlayerInitException(SerializationInfo info, StreamingContext context): base(info, context){}
    }

    [Serializable]
    public class VideoPlayerManagementException : BaseApplicationException 
    {
        public VideoPlayerManagementException() : base(ErrorMessages.VideoPlayerManagementException){ }
        public VideoPlayerManagementException(Exception inner): base(ErrorMessages.VideoPlayerManagementException, inner){}
        protected VideoPlayerManagementException(SerializationInfo info, StreamingContext context): base(info, context){}
    }

    [Serializable]
    public class VideoPlayerParamsSettingException : DifferentPublishException
    {
        /// <summary>
        /// paramNames is the only format argument, so callers pass the failing parameter names
        /// already joined into one string.
        /// </summary>
        public VideoPlayerParamsSettingException(string paramNames)
            : base(string.Format(ErrorMessages.VideoPlayerParamsSettingException, paramNames))
        {
            this.publishVariant = PublishVariants.ToLog;
        }
        public VideoPlayerParamsSettingException(string paramNames, Exception inner)
            : base(string.Format(ErrorMessages.VideoPlayerParamsSettingException, paramNames), inner)
        {
            this.publishVariant = PublishVariants.ToLog;
        }
        protected VideoPlayerParamsSettingException(SerializationInfo info, StreamingContext context): base(info, context){}
    }

    [Serializable]
    public class VideoPlayerStartException : BaseApplicationException
    {
        /// <summary>
        /// The constructors without a ConString format the message with an empty string where the
        /// ip would go.
        /// </summary>
        public VideoPlayerStartException()
            : base(string.Format(ErrorMessages.VideoPlayerStartException, "")) { }
        public VideoPlayerStartException(ConString conParams) : base(string.Format(ErrorMessages.VideoPlayerStartException, conParams.ip))
        {
        }
        public VideoPlayerStartException(Exception inner)
            : base(string.Format(ErrorMessages.VideoPlayerStartException, ""), inner) { }        
        public VideoPlayerStartException(ConString conParams, Exception inner) : base(string.Format(ErrorMessages.VideoPlayerStartException, conParams.ip), inner)
        {            
        }
        protected VideoPlayerStartException(SerializationInfo info, StreamingContext context): base(info, context){}
    }

    [Serializable]
    public class SetDisplayedAreaException : DifferentPublishException
    {
        /// <summary>
        /// Places the area, the panel size, both resolutions' Representation and the scale into the
        /// logged message.
        /// </summary>
        public SetDisplayedAreaException(RectangleF dArea, Size videoPanelSize, VideoResolution Resolution, VideoResolution OverleyResolution, string Scale, Exception inner)
            : base(string.Format(ErrorMessages.SetDisplayedAreaException, dArea, videoPanelSize, Resolution.Representation, OverleyResolution.Representation, Scale), inner)
        {
            this.publishVariant = PublishVariants.ToLog;
        }
        protected SetDisplayedAreaException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    #endregion

    public class PlayerPool
    {
        /// <summary>
        /// Set by Dispose and never cleared, so after disposal starts AddPlayer silently ignores
        /// new players.
        /// </summary>
        private bool isDisposing = false;
        public bool IsDisposing
        {
            get { return isDisposing; }
        }

        private List<IAMPlayer> playerList = new List<IAMPlayer>();
        /// <summary>
        /// проверка на пустоту пула - для вызывавшей функции
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // A null list is treated the same as an empty one.
                if (playerList != null && playerList.Count > 0)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Starts signalled, so disposing a pool that never held a player raises Disposed without
        /// waiting. AddPlayer resets it, and removing the last player sets it.
        /// </summary>
        private ManualResetEvent disposeManualEvent = new ManualResetEvent(true);

        public delegate void DisposeEventHandler();

        private DisposeEventHandler disposed;

        /// <summary>
        /// Each add removes the handler before adding it, so the same delegate is attached at most
        /// once. Synchronized makes the accessors lock on the pool instance.
        /// </summary>
        public event DisposeEventHandler Disposed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                disposed -= value;
                disposed += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                disposed -= value;
            }
        }


        public void AddPlayer(IAMPlayer player)
        {
            if (isDisposing)
                return;
            // A player already in the list is neither added nor subscribed a second time.
            if (!playerList.Contains(player))
            {
                lock (playerList)
                {
                    // The subscription is what later removes the player from the list and lets the
                    // pool signal that all players are gone.
                    player.PlayerEndDisposing += new PlayerEndDisposingHandler(Player_PlayerEndDisposing);
                    playerList.Add(player);
                    // Resetting on every add makes InternalDisposeMethod wait for this player too.
                    disposeManualEvent.Reset();
                }
            }
        }

        private void Player_PlayerEndDisposing(IAMPlayer sender)
        {
            // A new delegate with the same target and method compares equal, so this removes the
            // subscription made in AddPlayer.
            sender.PlayerEndDisposing -= new PlayerEndDisposingHandler(Player_PlayerEndDisposing);
            if (playerList.Contains(sender))
            {
                lock (playerList)
                {
                    playerList.Remove(sender);
                    // Only the removal that empties the list releases the waiting dispose thread.
                    if (playerList.Count == 0)
                    {
                        disposeManualEvent.Set();
                    }
                }
            }
        }

        /// <summary>
        /// Returns at once, and Disposed is raised later on the background thread, so subscribers
        /// run off the caller's thread.
        /// </summary>
        public void Dispose()
        {
            isDisposing = true;
            Thread disposeThread = new Thread(new ThreadStart(InternalDisposeMethod));
            disposeThread.IsBackground = true;
            disposeThread.Name = "DisposePlayerPoolThread";
            disposeThread.Start();
        }

        private void InternalDisposeMethod()
        {
            // Waits at most 10000 ms and ignores the result. If players are still disposing after
            // the timeout, Disposed fires anyway.
            disposeManualEvent.WaitOne(10000, true);
            OnDisposeEvent();
        }

        private void OnDisposeEvent()
        {
            // With no subscribers the pool finishes disposal without notifying anyone.
            if (disposed != null)
            {
                disposed();
            }
        }
    }
    public delegate void CriticalErrorHandler(IAMPlayer sender, Exception exception);

    /// <summary>
    /// Player contract covering playback control, frame input, window binding, zoom and overlay
    /// resolution, and error events. PlayerPool uses only PlayerEndDisposing.
    /// </summary>
    public interface IAMPlayer
    {
        bool IsAudioOn { get; set; }
        bool Visible { get; set; }
        IntPtr ParentWindowHandle { get; }
        PlayerStatus Status { get; }
        uint PictureOffsetX { get; }
        uint PictureOffsetY { get; }
        bool IsImageCropEnabled { get; set; }

        event CriticalErrorHandler CriticalError;
        void PlayFrame(object frameData);
        HHERR_CODE SetPlayWnd(IntPtr handle);
        void Pause();
        void Resume();
        void Stop();
        void Start();
        void Dispose();
        Bitmap GetPicture();

        Rectangle ZoomRect { get; set; }
        long DisplayedFramesCount { get; }

        /// <summary>
        /// PlayerPool depends on every added player raising this event once disposal ends.
        /// Otherwise the pool's Disposed waits for the full timeout.
        /// </summary>
        event PlayerEndDisposingHandler PlayerEndDisposing;

        VideoResolution Resolution { get; }

	    VideoResolution OverlayResolution { get; }

        /// <summary>
        /// Unlike the read-only OverlayResolution property, this call lets a caller impose an
        /// overlay resolution on the player.
        /// </summary>
        void ForceSetOverlayResolution(VideoResolution value);

        event EventHandler<VideoResolutionChangeEventArgs> OverlayResolutionChanged;
        event EventHandler PlayerFailed;

        void UpdateOSD(IAMTextOverlay opt);
    }

    public delegate void PlayerEndDisposingHandler(IAMPlayer sender);
}
