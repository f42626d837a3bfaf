using System;
using VideoSource;

namespace Peldatro.BSSeries
{
    #region class BSAudioOptions

    /// <summary>
    /// Класс описывает архитектуру хранения информации об звуковых дорожках для BS-камер.
    /// 
    /// Используется в: <see cref="BSSrc"/> и <see cref="BSCamera"/>
    /// </summary>
    public class BSAudioOptions : VideoSource.AudioOptions, ICloneable
    {
        #region AudioFormatStr

        /// <summary>
        /// Формат звука (как строка).
        /// </summary>
        public string AudioFormatStr
        {
            get
            {
            	// AAC is returned as its enum name, while the G.7xx formats get dotted display
            	// names; the setter must accept exactly these same strings for a round trip to
            	// work.
            	if (AudioFormat == StreamFormat.AAC) return StreamFormat.AAC.ToString();
            	if (AudioFormat == StreamFormat.G726) return "G.726";
            	if (AudioFormat == StreamFormat.PCMA) return "G.711A";
            	if (AudioFormat == StreamFormat.PCMU) return "G.711U";
            	
            	return AudioFormat.ToString();
            }
            set
            {
            	// An unrecognised string leaves AudioFormat unchanged, unlike SourseStr, which
            	// falls back to NULL.
            	if (value == StreamFormat.AAC.ToString()) AudioFormat = StreamFormat.AAC;
            	else if (value == "G.726") AudioFormat = StreamFormat.G726;
            	else if (value == "G.711A") AudioFormat = StreamFormat.PCMA;
            	else if (value == "G.711U") AudioFormat = StreamFormat.PCMU;
            }
        }
        #endregion

        #region AudioBitrate

        /// <summary>
        /// Битрейт звуковой дорожки.
        /// </summary>
        public uint AudioBitrate { get; set; }

        #endregion

        #region AudioMode

        /// <summary>
        /// Mode звуковой дорожки.
        /// </summary>
        public string AudioMode { get; set; }

        #endregion

        #region SourseStr

        /// <summary>
        /// Источник звука (как строка).
        /// </summary>
        public string SourseStr
        {
            get
            {
                // The Russian labels here must match AvailableSourses and the setter literally, or
                // a value chosen in the UI will not map back.
                if (Source == VideoSource.AudioSource.MIC) return "Микрофон";
                if (Source == VideoSource.AudioSource.LINEIN) return "Линейный вход";
                
                return Source.ToString();
            }
            set
            {
                // Any other string, including null, resets Source to AudioSource.NULL.
                if (value == "Микрофон") Source = VideoSource.AudioSource.MIC;
                else if (value == "Линейный вход") Source = VideoSource.AudioSource.LINEIN;
                else Source = VideoSource.AudioSource.NULL;
            }
        }
        #endregion

        #region AvailableSourses

        /// <summary>
        /// Доступные источники звука (как строки).
        /// </summary>
        public String[] AvailableSourses
        {
            get
            {
                // A new array is built on each call, so callers may modify it without affecting
                // other callers.
                return new String[] { "Микрофон", "Линейный вход" };
            }
        }
        #endregion

        #region AvailableFormats

        /// <summary>
        /// Доступные форматы звука (как строки).
        /// </summary>
        public String[] AvailableFormats
        {
            get
            {
                // The order and spelling must stay in step with the AudioFormatStr getter and
                // setter.
                return
                    new String[]
                    {
                        "G.711A", "G.711U", "G.726", StreamFormat.AAC.ToString()
                    };
            }
        }
        #endregion

        #region Clone

        /// <summary>
        /// Создает копию текущего объекта <see cref="BSAudioOptions"/>.
        /// </summary>
        /// <returns>Объект, представляющий собой копию текущего объекта <see cref="BSAudioOptions"/>.</returns>
        public object Clone()
        {
            // This is a shallow copy: reference-typed members, such as AudioMode and any inherited
            // from AudioOptions, are shared with the original.
            return MemberwiseClone();
        }

        #endregion        
    }

    #endregion    
}
