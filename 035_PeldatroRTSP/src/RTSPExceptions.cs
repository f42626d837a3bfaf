/*
 * Defines the RTSP and RTP error types. Each is a DifferentPublishException whose message comes
 * from an ErrorMessages template, filled by string.Format where arguments are passed, and whose
 * inner exception, when given, becomes InnerException. Every public constructor sets
 * publishVariant to PublishVerbouseWithTimestamp. Each class also has the protected constructor
 * that a Serializable exception needs to be rebuilt on deserialization. A template must not
 * reference more placeholder indices than the arguments passed, or the constructor itself throws
 * FormatException.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using VideoSource;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RTSP
{
  [Serializable()]
  public class ReceiveBufferSizeException : DifferentPublishException
  {
    public ReceiveBufferSizeException(IPAddress server)
      : base(ErrorMessages.ReceiveBufferSizeException)
    {
      // Every public constructor in this file sets this same variant, so all these errors are
      // published verbose with a timestamp.
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    /// <summary>
    /// The runtime serialization formatter calls this protected constructor to rebuild the
    /// exception. The same pattern repeats in every class below.
    /// </summary>
    protected ReceiveBufferSizeException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class TcpRtpPacketHeaderException : DifferentPublishException
  {
    /// <summary>
    /// channel and length fill placeholders 0 and 1 of the template, in that order.
    /// </summary>
    public TcpRtpPacketHeaderException(IPEndPoint server, int channel, int length)
      : base(string.Format(ErrorMessages.TcpRtpPacketHeaderException, channel, length))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected TcpRtpPacketHeaderException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class NewRTPPacketProcessException : DifferentPublishException
  {
    /// <summary>
    /// The endpoint fills placeholder 0 through its ToString, which gives address and port. The
    /// cause is kept as InnerException.
    /// </summary>
    public NewRTPPacketProcessException(IPEndPoint server, Exception inner)
      : base(string.Format(ErrorMessages.NewRTPPacketProcessException, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected NewRTPPacketProcessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class NewRTCPPacketProcessException : DifferentPublishException
  {
    /// <summary>
    /// The endpoint fills placeholder 0 in the same way as the RTP variant above, keeping the cause
    /// as InnerException.
    /// </summary>
    public NewRTCPPacketProcessException(IPEndPoint server, Exception inner)
      : base(string.Format(ErrorMessages.NewRTCPPacketProcessException, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected NewRTCPPacketProcessException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class ReceivingBufferCopyException : DifferentPublishException
  {
    /// <summary>
    /// The message is the fixed template text, and the copy failure is carried as InnerException.
    /// </summary>
    public ReceivingBufferCopyException(IPEndPoint server, int sourceIndex, int destinationIndex, int count, int bufferLength, Exception inner)
      : base(ErrorMessages.ReceivingBufferCopyException, inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected ReceivingBufferCopyException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class OnRtspMessageReceiveException : DifferentPublishException
  {
    /// <summary>
    /// The message is the fixed template text, with the handler's exception as InnerException.
    /// </summary>
    public OnRtspMessageReceiveException(IPAddress server, string messageText, Exception inner)
      : base(ErrorMessages.OnRtspMessageReceiveException, inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected OnRtspMessageReceiveException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class EndReceiveRTCPPacketException : DifferentPublishException
  {
    /// <summary>
    /// The endpoint fills placeholder 0, and the receive failure is kept as InnerException.
    /// </summary>
    public EndReceiveRTCPPacketException(IPEndPoint server, Exception inner)
      : base(string.Format(ErrorMessages.EndReceiveRTCPPacketException, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected EndReceiveRTCPPacketException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTPPacketSendException : DifferentPublishException
  {
    /// <summary>
    /// The endpoint fills placeholder 0, and the send failure is kept as InnerException.
    /// </summary>
    public RTPPacketSendException(IPEndPoint server, Exception inner)
      : base(string.Format(ErrorMessages.RTPPacketSendException, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTPPacketSendException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTCPPacketSendException : DifferentPublishException
  {
    /// <summary>
    /// The endpoint fills placeholder 0, and the send failure is kept as InnerException.
    /// </summary>
    public RTCPPacketSendException(IPEndPoint server, Exception inner)
      : base(string.Format(ErrorMessages.RTCPPacketSendException, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTCPPacketSendException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class H264RTPPacketParsingException : DifferentPublishException
  {
    /// <summary>
    /// nalUnitType, sequenceNumber, timestamp and connParams.ip fill placeholders 0 to 3 in that
    /// order.
    /// </summary>
    public H264RTPPacketParsingException(ConString connParams, uint sequenceNumber, uint timestamp, int nalUnitType, Exception inner)
      : base(string.Format(ErrorMessages.H264RTPPacketParsingException, nalUnitType, sequenceNumber, timestamp, connParams.ip), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected H264RTPPacketParsingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class StartStopBitsNotCorrespondingException : DifferentPublishException
  {
    /// <summary>
    /// RTPFrame_H265 records this when fragment start and end bit counts differ. The two counts and
    /// the frame timestamp fill placeholders 0 to 2.
    /// </summary>
    public StartStopBitsNotCorrespondingException(ConString connParams, int startBitsCount, int stopBitsCount, uint timestamp)
      : base(string.Format(ErrorMessages.StartStopBitsNotCorrespondingException, startBitsCount, stopBitsCount, timestamp))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected StartStopBitsNotCorrespondingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class FrameDepacketizationException : DifferentPublishException
  {
    /// <summary>
    /// timestamp fills placeholder 0. Placeholder 1 gets the ip and the format name joined by a
    /// space.
    /// </summary>
    public FrameDepacketizationException(ConString connParams, StreamFormat format, uint timestamp, Exception inner)
      : base(string.Format(ErrorMessages.FrameDepacketizationException, timestamp, connParams.ip + " " + format), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected FrameDepacketizationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class StartBitNotFoundException : DifferentPublishException
  {
    /// <summary>
    /// timestamp fills placeholder 0 and the caller's text form of the packet bytes fills
    /// placeholder 1.
    /// </summary>
    public StartBitNotFoundException(ConString connParams, uint timestamp, string packetBytes)
      : base(string.Format(ErrorMessages.StartBitNotFoundException, timestamp, packetBytes))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected StartBitNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class FormatSpecificParametersMissingException : DifferentPublishException
  {
    /// <summary>
    /// The stream format's name fills placeholder 0.
    /// </summary>
    public FormatSpecificParametersMissingException(ConString connParams, StreamFormat format)
      : base(string.Format(ErrorMessages.FormatSpecificParametersMissingException, format))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected FormatSpecificParametersMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class UnrecognizedPacketException : DifferentPublishException
  {
    /// <summary>
    /// The RTPPacket constructor throws this directly for input shorter than 12 bytes or a version
    /// other than 2.
    /// </summary>
    public UnrecognizedPacketException()
      : base(ErrorMessages.UnrecognizedPacketException)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected UnrecognizedPacketException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTPPacketParseException : DifferentPublishException
  {
    /// <summary>
    /// offset is the start index handed to the RTPPacket constructor, which wraps every parse
    /// failure after the version check in this exception.
    /// </summary>
    public RTPPacketParseException(int offset, Exception inner)
      : base(string.Format(ErrorMessages.RTPPacketParseException, offset), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTPPacketParseException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTPPacketHeaderExtensionIncorrectLengthException : DifferentPublishException
  {
    /// <summary>
    /// The RTPPacket constructor throws this when the extension runs past the packet end, so
    /// callers only see it as the inner exception of RTPPacketParseException.
    /// </summary>
    public RTPPacketHeaderExtensionIncorrectLengthException()
      : base(ErrorMessages.RTPPacketHeaderExtensionIncorrectLengthException)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTPPacketHeaderExtensionIncorrectLengthException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class MarkerMissingException : DifferentPublishException
  {
    /// <summary>
    /// sequenceNumber and timestamp fill placeholders 0 and 1.
    /// </summary>
    public MarkerMissingException(uint sequenceNumber, uint timestamp)
      : base(string.Format(ErrorMessages.MarkerMissingException, sequenceNumber, timestamp))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected MarkerMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTPFrameContentMissingException : DifferentPublishException
  {
    /// <summary>
    /// The ip, timestamp and codec fill placeholders 0 to 2 in that order.
    /// </summary>
    public RTPFrameContentMissingException(ConString connParams, uint timestamp, string codec)
      : base(string.Format(ErrorMessages.RTPFrameContentMissingException, connParams.ip, timestamp, codec))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTPFrameContentMissingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTSPSessionOpeningException : DifferentPublishException
  {
    /// <summary>
    /// The message is the fixed template text, with the failure that stopped session setup as
    /// InnerException.
    /// </summary>
    public RTSPSessionOpeningException(Exception inner)
      : base(ErrorMessages.RTSPSessionOpeningException, inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTSPSessionOpeningException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RtspServerResponseCodeNotOKException : DifferentPublishException
  {
    /// <summary>
    /// The response is appended after a space rather than formatted, so any braces in it are not
    /// read as placeholders.
    /// </summary>
    public RtspServerResponseCodeNotOKException(string response)
      : base(ErrorMessages.RtspServerResponseCodeNotOKException + " " + response)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RtspServerResponseCodeNotOKException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTSPSessionIdReceivingException : DifferentPublishException
  {
    /// <summary>
    /// The message is the fixed template text, with no arguments and no inner exception.
    /// </summary>
    public RTSPSessionIdReceivingException()
      : base(ErrorMessages.RTSPSessionIdReceivingException)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTSPSessionIdReceivingException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class ServerAnswerNotContainRequiredDataException : DifferentPublishException
  {
    /// <summary>
    /// data names the missing item and fills placeholder 0.
    /// </summary>
    public ServerAnswerNotContainRequiredDataException(string data)
      : base(string.Format(ErrorMessages.ServerAnswerNotContainRequiredDataException, data))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected ServerAnswerNotContainRequiredDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class RTSPCommandSendException : DifferentPublishException
  {
    /// <summary>
    /// command and server fill placeholders 0 and 1, and the send failure is kept as
    /// InnerException.
    /// </summary>
    public RTSPCommandSendException(string command, string server, Exception inner)
      : base(string.Format(ErrorMessages.RTSPCommandSendException, command, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected RTSPCommandSendException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable()]
  public class OnRtpFrameReceiveEventException : DifferentPublishException
  {
    /// <summary>
    /// The message is the fixed template text, with the exception raised during frame-received
    /// handling as InnerException.
    /// </summary>
    public OnRtpFrameReceiveEventException(Exception inner)
      : base(ErrorMessages.OnRtpFrameReceiveEventException, inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected OnRtpFrameReceiveEventException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}
