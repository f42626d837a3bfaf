using System;
using System.Drawing.Design;
using System.ComponentModel.Design;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace VideoSource
{
	/// <summary>
	/// Parameters of audio
	/// </summary>
	public class AudioOptions : IAMAudioOptions, ICloneable
	{
		/// <summary>
		/// Which audio is active. There could be several audio sources on the device, but usually only one is active.
		/// </summary>
		protected AudioSource source;

		/// <summary>
		/// Audio on should be switched on if we are going to receive sound.
		/// </summary>
		protected bool audioOn;

        /// <summary>
        /// Sample rate -- count of samples on second
        /// </summary>
        protected int samplingFreq;

        /// <summary>
        /// Some cameras support smpling freq setting.
        /// </summary>
        protected bool canSamplingFreqSet;
        
        /// <summary>
		/// What audio format will be used (G711, G726, AAC etc).
		/// </summary>
		protected StreamFormat audioFormat;

		/// <summary>
		/// Which audio is active. There could be several audio sources on the device, but usually only one is active.
		/// </summary>
		public virtual AudioSource Source 
		{
			get {return source;}
			set {source = value;}
		}
		
		/// <summary>
		/// Audio on should be switched on if we are going to receive sound.
		/// </summary>
		public virtual bool AudioOn 
		{
			get {return audioOn;}
			set {audioOn = value;}
		}

        /// <summary>
        /// Get or set camera sample rate.
        /// Actual only if SamplingFreqSet is true
        /// </summary>
        public virtual int SamplingFreq
        {
            get { return samplingFreq; }
            set { samplingFreq = value; }
        }

        /// <summary>
        /// Some cameras support sampling freq setting "on fly", do not need audio restart.
        /// True is such camera support such setting
        /// </summary>
        public virtual bool CanSamplingFreqSet
        {
            get { return canSamplingFreqSet; }
            set { canSamplingFreqSet = value; }
        }

        /// <summary>
		/// What audio format will be used (G711, G726, AAC etc).
		/// </summary>
		public virtual StreamFormat AudioFormat 
		{
			get {return audioFormat;}
			set {audioFormat = value;}
		}

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="clone">Reference to clone object.</param>
        protected AudioOptions(AudioOptions clone)
        {
            // The copy constructor copies every field. A field added to this class must also be
            // copied here, or Clone will silently drop it.
            source = clone.source;
            audioOn = clone.audioOn;
            samplingFreq = clone.samplingFreq;
            canSamplingFreqSet = clone.canSamplingFreqSet;
            audioFormat = clone.audioFormat;
        }

		/// <summary>
		/// Default Constructor
		/// </summary>
		public AudioOptions() 
		{
			// The defaults are no source, audio off and no stream format, so no sound is requested
			// until a caller opts in.
			source = AudioSource.none; 
			audioOn = false; 
            // The default rate is 8000 samples per second. It only matters on cameras where
            // CanSamplingFreqSet is true.
            samplingFreq = 8000;
            canSamplingFreqSet = false;
            audioFormat = StreamFormat.NONE;
		}

        /// <summary>
        /// Make a copy of the object
        /// </summary>
        /// <returns>Copy of the object</returns>
        public virtual object Clone()
        {
            // This always builds a base AudioOptions. A derived class has to override Clone to get
            // a copy of its own type.
            return new AudioOptions(this);
        }
    }
}
