/*
 * Parses an initial object descriptor. It reads a composite descriptor ID and a flags byte, then
 * either a URL or five profile-level bytes followed by nested descriptors. Nested ES descriptors
 * (tag 3) and ES_ID_Inc entries (tag 14) are collected in two lists; the first list is created on
 * demand and the second at construction. Parsing is one-way, because ToByteArray returns null.
 */
using System;
using System.Collections.Generic;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    public class InitialObjectDescriptor : MPEG4Descriptor
    {
        private short ObjectDescriptionID;
        private bool URL_Flag;
        private bool includenInlineProfileLevelFlag;
        private byte reserved;
        private short URLlength;
        private byte[] URLstring;
        private byte ODProfileLevelIndication;
        private byte sceneProfileLevelIndication;
        private byte audioProfileLevelIndication;
        private byte visualProfileLevelIndication;
        private byte graphicsProfileLevelIndication;

        private List<MPEG4ESDescriptor> esDescr;
        private List<ES_ID_Inc> es_id_Incs = new List<ES_ID_Inc>();

        public InitialObjectDescriptor(byte[] buffer, ref int offset)
		    :base(buffer, ref offset)
        {			

			// The ID is the first byte times 100 plus the top two bits of the next byte. For
			// example, bytes 0x01 and 0x40 give 100 + 1 = 101. The second byte is not consumed
			// here, because the three flag reads below share it and the offset advances only after
			// them.
			ObjectDescriptionID = (short)(ToolsClass.ReadBytes(buffer, ref offset, 1) * 100);
			ObjectDescriptionID += (short)((buffer[offset] & 0xC0) >> 6);
			URL_Flag = ((buffer[offset] & 0x20) >> 5) == 1;
			includenInlineProfileLevelFlag = ((buffer[offset] & 0x10) >> 4) == 1;
			reserved = (byte)(buffer[offset] & 0x0F);			
			offset++;

			// With a URL present, nothing else is parsed: no profile bytes and no nested
			// descriptors.
			if (URL_Flag)
			{
				URLlength = (short)ToolsClass.ReadBytes(buffer, ref offset, 1);
				// A zero length, or a URL longer than the remaining bytes, is skipped without
				// advancing the offset, and URLstring stays null.
				if (URLlength > 0 && URLlength <= buffer.Length - offset)
				{
					URLstring = new byte[URLlength];
					Buffer.BlockCopy(buffer, offset, URLstring, 0, URLlength);
					offset += URLlength;
				}
			}
			else
			{
				ODProfileLevelIndication = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
				sceneProfileLevelIndication = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
				audioProfileLevelIndication = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
				visualProfileLevelIndication = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
				graphicsProfileLevelIndication = (byte)ToolsClass.ReadBytes(buffer, ref offset, 1);
				// Sub-descriptors are read until the end of the whole buffer, not the end of this
				// descriptor's length. Any tag other than 3 or 14 moves the offset to the end,
				// which stops the loop and leaves the remaining bytes unparsed.
				while (offset < buffer.Length)
				{
					int tag = buffer[offset];
					switch (tag)
					{
						case 3:
							MPEG4ESDescriptor es = new MPEG4ESDescriptor(buffer, ref offset);
							if (es != null)
							{
								if (esDescr == null)
								{
									esDescr = new List<MPEG4ESDescriptor>();
								}
								esDescr.Add(es);
							}
							break;
                        case 14:
                            ES_ID_Inc es_id_Inc = new ES_ID_Inc(buffer, ref offset);
                            if (es_id_Inc != null)
                            {
                                if (es_id_Incs == null)
                                {
                                    es_id_Incs = new List<ES_ID_Inc>();
                                }
                                es_id_Incs.Add(es_id_Inc);
                            }
                            break;
						default:
							offset = buffer.Length;
                            break;
					}
				}
			}
        }

        public override byte[] ToByteArray()
        {
            return null;
        }
    }
}
