/*
 * Routes audio work by stream format to per-codec helpers: AAC goes to AACCore, MP3 to MP3Core,
 * and both G.711 variants, PCMA and PCMU, to G711Core. The two UnitSamples overloads dispatch the
 * same way. One takes unmanaged frame memory and the other a managed array with an offset.
 * FillEmptyFrame writes a silent frame into a caller's buffer. Any format without a case yields 0,
 * so a caller cannot tell an unsupported format from a frame of zero samples.
 */
using System;
using Peldatro.AudioVideoFormats.AAC;
using Peldatro.AudioVideoFormats.G711;
using Peldatro.AudioVideoFormats.MP3;
using VideoSource;

namespace Peldatro.AudioVideoFormats
{
	public abstract class Audio
	{
		#region [  Variables  ]

		/// <summary>
		/// Member values equal the MPEG-4 audio object type numbers, so a parsed code can be cast
		/// directly. The explicit TTSI = 12 and ER_AAC_LTP = 19 skip the unassigned codes 10, 11
		/// and 18, which keeps every later member on its standard number. Inserting or reordering
		/// members would shift them all.
		/// </summary>
		public enum MPEG_4_AudioObjectType
		{
			/// <summary>Null object</summary>
			NULL,
			/// <summary>AAC Main Profile</summary>
			AAC_MAIN,
			/// <summary>AAC Low Complexity</summary>
			AAC_LC,
			/// <summary>AAC Scalable Sample Rate</summary>
			AAC_SSR,
			/// <summary>AAC Long Term Predictor</summary>
			AAC_LTP,
			/// <summary>Spectral Band Replication</summary>
			SBR,
			/// <summary>AAC Scalable</summary>
			AAC_SCALABLE,
			/// <summary>Twin VQ</summary>
			TWINVQ,
			/// <summary>Code Excited Linear Prediction</summary>
			CELP,
			/// <summary>Harmonic Vector eXcitation Coding</summary>
			HVXC,
		    /// <summary>Text-To-Speech Interface</summary>
			TTSI = 12,
			/// <summary>Main Synthesis</summary>
			MAINSYNTH,
			/// <summary>Wavetable Synthesis</summary>
			WAVESYNTH,
			/// <summary>General MIDI</summary>
			MIDI,
			/// <summary>Algorithmic Synthesis and Audio Effects</summary>
			SAFX,
			/// <summary>Error Resilient AAC Low Complexity</summary>
			ER_AAC_LC,
			/// <summary>Error Resilient AAC Long Term Predictor</summary>
			ER_AAC_LTP = 19,
			/// <summary>Error Resilient AAC Scalable</summary>
			ER_AAC_SCALABLE,
			/// <summary>Error Resilient Twin VQ</summary>
			ER_TWINVQ,
			/// <summary>Error Resilient Bit-Sliced Arithmetic Coding</summary>
			ER_BSAC,
			/// <summary>Error Resilient AAC Low Delay</summary>
			ER_AAC_LD,
			/// <summary>Error Resilient Code Excited Linear Prediction</summary>
			ER_CELP,
			/// <summary>Error Resilient Harmonic Vector eXcitation Coding</summary>
			ER_HVXC,
			/// <summary>Error Resilient Harmonic and Individual Lines plus Noise</summary>
			ER_HILN,
			/// <summary>Error Resilient Parametric</summary>
			ER_PARAM,
			/// <summary>SinuSoidal Coding</summary>
			SSC,
			/// <summary>Parametric Stereo</summary>
			PS,
			/// <summary>MPEG Surround</summary>
			SURROUND,
			/// <summary>
			/// Lands on 31, the code that in an MPEG-4 AudioSpecificConfig announces that an
			/// extended object type follows, so L1 is 32 and USAC ends at 45.
			/// </summary>
			ESCAPE,
			/// <summary>Layer-1</summary>
			L1,
			/// <summary>Layer-2</summary>
			L2,
			/// <summary>Layer-3</summary>
			L3,
			/// <summary>Direct Stream Transfer</summary>
			DST,
			/// <summary>Audio Lossless</summary>
			ALS,
			/// <summary>Scalable LosslesS</summary>
			SLS,
			/// <summary>SLS Non-Core</summary>
			SLS_NON_CORE,
			/// <summary>Error Resilient Low Delay with Enhanced Low Delay</summary>
			ER_AAC_ELD,
			/// <summary>Symbolic Music Representation Simple</summary>
			SMR_SIMPLE,
			/// <summary>Symbolic Music Representation Main</summary>
			SMR_MAIN,
			/// <summary>Unified Speech and Audio Coding (no SBR)</summary>
			USAC_NOSBR,
			/// <summary>Spatial Audio Object Coding</summary>
			SAOC,
			/// <summary>Low Delay MPEG Surround</summary>
			LD_SURROUND,
			/// <summary>Unified Speech and Audio Coding</summary>
			USAC,
		};

		#endregion

		#region [  Methods  ]

		/// <summary>
		/// The frame bytes stay in caller-owned memory, and frameLength and extraData are passed
		/// unchanged to the chosen core. For example, PCMU with frameLength 160 returns G711Core's
		/// result, 160.
		/// </summary>
		public static Int32 UnitSamples(StreamFormat format, IntPtr framePtr, Int32 frameLength = 0, byte[] extraData = null)
		{
			switch (format)
			{
				case StreamFormat.AAC:
					return AACCore.GetUnitSamples(framePtr, frameLength, extraData);

				case StreamFormat.audio_mp3:
					return MP3Core.GetUnitSamples(framePtr, frameLength, extraData);

				case StreamFormat.PCMA:
				// Both companding laws share one core because G711Core counts samples the same way
				// for either law.
				case StreamFormat.PCMU:
					return G711Core.GetUnitSamples(framePtr, frameLength, extraData);

				default:
					return 0;
			}
		}

		/// <summary>
		/// offset marks where the frame starts inside frameContent and is only forwarded, so each
		/// core handles its own bounds.
		/// </summary>
		public static Int32 UnitSamples(StreamFormat format, byte[] frameContent, Int32 frameLength = 0, Int32 offset = 0, byte[] extraData = null)
		{
			switch (format)
			{
				case StreamFormat.AAC:
					return AACCore.GetUnitSamples(frameContent, frameLength, offset, extraData);

				case StreamFormat.audio_mp3:
					return MP3Core.GetUnitSamples(frameContent, frameLength, offset, extraData);

				case StreamFormat.PCMA:
				case StreamFormat.PCMU:
					return G711Core.GetUnitSamples(frameContent, frameLength, offset, extraData);

				default:
					return 0;
			}
		}

		/// <summary>
		/// Создаёт пустой звуковой фрэйм
		/// </summary>
		/// <param name="format">Формат звука</param>
		/// <param name="buffer">Буфер, в который поместить "пустое" звуковой фрейм</param>
		/// <param name="length">Общая длина буфера для размещения фрэйма</param>
		/// <param name="offset">Смещение начало звукового фрейма в буфере</param>
		/// <returns>Смещение для начала</returns>
		public static Int32 FillEmptyFrame(StreamFormat format, byte[] buffer, Int32 length, Int32 offset = -1)
		{
			// Only G711Core receives the format, because it must choose the A-law or µ-law silence
			// byte. MP3 and every other format return 0 without touching the buffer.
			switch (format)
			{
				case StreamFormat.PCMA:
				case StreamFormat.PCMU:
					return G711Core.FillEmptyFrame(format, buffer, length, offset);

				case StreamFormat.AAC:
					return AACCore.FillEmptyFrame(buffer, length, offset);

				default:
					return 0;
			}
		}

		#endregion
	}
}
