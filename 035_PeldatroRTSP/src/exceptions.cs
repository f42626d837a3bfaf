/*
 * Declares serializable exception types for failures in starting RTP or RTCP reception, parsing
 * AAC RTP packets, and parsing or serializing compound RTCP packets. Each builds its message by
 * formatting an ErrorMessages template with the given values, optionally keeps an inner exception,
 * and sets publishVariant to PublishVerbouseWithTimestamp. The protected serialization
 * constructors only pass through to DifferentPublishException.
 */
using System;
using System.Net;
using System.Runtime.Serialization;
using VideoSource;

using Peldatro.DifferentPublishExceptions;

namespace Peldatro.RTSP
{
  #region Packet receiving
  /// <summary>
  /// Error begin receiving RTP packets exception
  /// </summary>
  [Serializable()]
  public class BeginReceiveRTPPacketException : DifferentPublishException
  {
    /// <summary>
    /// Calls server.ToString() directly, so a null server throws NullReferenceException while the
    /// message is built.
    /// </summary>
    public BeginReceiveRTPPacketException(IPAddress server)
      : base(string.Format(ErrorMessages.BeginReceiveRTPPacketException, server.ToString()))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    /// <summary>
    /// Passes server to string.Format unconverted; Format calls ToString itself and renders null as
    /// empty text.
    /// </summary>
    public BeginReceiveRTPPacketException(IPAddress server, Exception inner)
      : base(string.Format(ErrorMessages.BeginReceiveRTPPacketException, server), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    /// <summary>
    /// Used by the runtime when deserializing; publishVariant is not set here.
    /// </summary>
    protected BeginReceiveRTPPacketException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }

  /// <summary>
  /// Error begin receiving RTCP packets exception
  /// </summary>
  [Serializable()]
  public class BeginReceiveRTCPPacketException : DifferentPublishException
  {
    public BeginReceiveRTCPPacketException(IPAddress server)
      : base(string.Format(ErrorMessages.BeginReceiveRTCPPacketException, server.ToString()))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    /// <summary>
    /// Unlike the RTP variant, this one converts server with ToString in both constructors, so null
    /// throws in either.
    /// </summary>
    public BeginReceiveRTCPPacketException(IPAddress server, Exception inner)
      : base(string.Format(ErrorMessages.BeginReceiveRTCPPacketException, server.ToString()), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected BeginReceiveRTCPPacketException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }

  #endregion // Packet receiving

  #region RTP packets
  /// <summary>
  /// AAC RTP packet parsing error exception
  /// </summary>
  [Serializable()]
  public class AACRTPPacketParsingException : DifferentPublishException
  {
    /// <summary>
    /// The template receives the sequence number, the RTP timestamp and connParameters.ip in that
    /// order; a null connParameters throws while the message is built.
    /// </summary>
    public AACRTPPacketParsingException(ConString connParameters, uint sequenceNumber, uint timestamp)
      : base(string.Format(ErrorMessages.AACRTPPacketParsingException, sequenceNumber, timestamp, connParameters.ip))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    public AACRTPPacketParsingException(ConString connParameters, uint sequenceNumber, uint timestamp, Exception inner)
      : base(string.Format(ErrorMessages.AACRTPPacketParsingException, sequenceNumber, timestamp, connParameters.ip), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected AACRTPPacketParsingException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
  #endregion // RTP packets

  #region RTCP packets
  /// <summary>
  /// Compound RTCP packet parse error exception
  /// </summary>
  [Serializable()]
  public class CompoundRTCPPacketParseException : DifferentPublishException
  {
    /// <summary>
    /// offset is the only value formatted into the template.
    /// </summary>
    public CompoundRTCPPacketParseException(int offset)
      : base(string.Format(ErrorMessages.CompoundRTCPPacketParseException, offset))
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    public CompoundRTCPPacketParseException(int offset, Exception inner)
      : base(string.Format(ErrorMessages.CompoundRTCPPacketParseException, offset), inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected CompoundRTCPPacketParseException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }

  /// <summary>
  /// Error casting CompoundRTCP packet to ByteArray exception
  /// </summary>
  [Serializable()]
  public class CompoundRTCPPacketToByteArrayCastException : DifferentPublishException
  {
    /// <summary>
    /// Uses the template text unformatted, since this type takes no values.
    /// </summary>
    public CompoundRTCPPacketToByteArrayCastException() : 
      base(ErrorMessages.CompoundRTCPPacketToByteArrayCastException)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    public CompoundRTCPPacketToByteArrayCastException(Exception inner) :
      base(ErrorMessages.CompoundRTCPPacketToByteArrayCastException, inner)
    {
      this.publishVariant = PublishVariants.PublishVerbouseWithTimestamp;
    }

    protected CompoundRTCPPacketToByteArrayCastException(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
  }
  #endregion // RTCP packets

}
