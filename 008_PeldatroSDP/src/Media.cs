/*
 * Wraps one parsed SDPMedia block and exposes its port, transport, payload type, clock rate and
 * bandwidth as typed values. The constructor rejects a null block, and every getter reads sdpMedia
 * directly. mediaFormat and SpecificParameters are left for subclasses such as AudioMedia to fill.
 */
using System;
using VideoSource;
using Microsoft.ApplicationBlocks.ExceptionManagement;

namespace Peldatro.SDP
{
	public class Media
	{
		protected SDPMedia			sdpMedia;
		protected StreamFormat		mediaFormat = StreamFormat.Unknown;
        private int clockRate = -1;

		public SDPMedia SDP
		{
			get{return sdpMedia;}
		}


        
		/// <summary>
		/// The port is stored as text; an empty or non-numeric port makes Convert.ToInt32 throw.
		/// </summary>
		public int Port
		{
			get{return Convert.ToInt32(sdpMedia.Port);}
		}

		public string Transport
		{
			get{return sdpMedia.Transport;}
		}

		public string PayloadType
		{
			get{return sdpMedia.Format;}
		}

        public int ClockRate
        {
            get
            {
                // Reads the clock-rate that SDPAttribute derives from rtpmap, e.g. 44100 from "97
                // MPEG4-GENERIC/44100/2". A missing rtpmap or a bad value leaves -1, so the lookup
                // repeats on every read and 0 is returned.
                if (clockRate == -1)
                {
                    SDPAttribute attrubute = sdpMedia.FindAttribute("rtpmap");
                    if ((attrubute != null) && (attrubute.Value.Length > 0))
                    {
                        AttributeKeyValue keyValue = attrubute.FindOptionalAttribut("clock-rate");
                        if (keyValue != null)
                        {
                            try
                            {
                                clockRate = Convert.ToInt32(keyValue.Value);
                            }
                            catch (Exception ex)
                            {
                                ExceptionManager.Publish(new DataConvertException(keyValue.Value, "string","int", ex));
                            }
                        }
                    }
                }
                if (clockRate != -1)
                    return clockRate;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Uses the first b= subfield only: "b=AS:128" yields 128, and no bandwidth field yields 0.
        /// A non-numeric value raises DataConvertException inside the outer try, so callers receive
        /// it wrapped in SdpParamParsingException.
        /// </summary>
        public int Bandwidth
        {
            get
            {
                if (sdpMedia != null)
                {
                    try
                    {
                        foreach (BaseField @field in sdpMedia.SubFields)
                        {
                            if (@field is SDPBandwidth)
                            {
                                try
                                {
                                    return Convert.ToInt32(((SDPBandwidth)@field).Value);
                                }
                                catch (System.Threading.ThreadAbortException)
                                {
                                    return 0;
                                }
                                catch (Exception ex)
                                {
                                    throw new DataConvertException(((SDPBandwidth)@field).Value, "string", "int", ex);
                                }
                            }
                        }
                    }
                    catch (System.Threading.ThreadAbortException)
                    {
                        return 0;
                    }
                    catch (Exception ex)
                    {
                        throw new SdpParamParsingException("bandwidth", "media", ex);
                    }
                }
                return 0;
            }
        }

        /// <summary>
        /// Set by subclasses, e.g. to AmrSpecificParameters by AudioMedia; null otherwise.
        /// </summary>
        public object SpecificParameters
        {
            get;
            protected set;
        }
    
        public Media(SDPMedia sdpMedia)
        {
            if (sdpMedia == null)
            {
                throw new NullBaseReferenceException();
            }

            this.sdpMedia = sdpMedia;
        }

	}
}
