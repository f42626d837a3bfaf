/*
 * Defines the exceptions used for BD series camera connections, and an HTTP source that asks the
 * camera for its MJPEG port. Exception messages take the camera IP from the connection parameters,
 * or an empty string when those are null. HttpSource runs the base constructor first, then queries
 * the parameter list and stores the port in the shared StreamInfo.
 */
namespace Peldatro.BDSeries
{
  using System;
  using System.Runtime.Serialization;
  using Microsoft.ApplicationBlocks.ExceptionManagement;
  using VideoSource;
  using WebSourceView;
  using CameraStream;

  [Serializable]
  public class TalkHandlerInitException : BaseApplicationException
  {
    public TalkHandlerInitException(ConString connParams) : base(string.Format(Exceptions.ErrorMessages.TalkHandlerInitException, connParams == null ? "" : connParams.ip)) { }
    public TalkHandlerInitException(ConString connParams, Exception inner) : base(string.Format(Exceptions.ErrorMessages.TalkHandlerInitException, connParams == null ? "" : connParams.ip), inner) { }
    protected TalkHandlerInitException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  [Serializable]
  public class ParseResolutionException : DifferentPublishExceptions.DifferentPublishException
  {
    /// <summary>
    /// Every constructor, including the deserialization one, sets the publish variant to standart,
    /// so a deserialized exception is published like a newly thrown one.
    /// </summary>
    public ParseResolutionException() : base(Exceptions.ErrorMessages.ParseResolutionException)
    {
      publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.standart;
    }

    public ParseResolutionException(Exception inner) : base(Exceptions.ErrorMessages.ParseResolutionException, inner)
    {
      publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.standart;
    }

    protected ParseResolutionException(SerializationInfo info, StreamingContext context) : base(info, context)
    {
      publishVariant = Peldatro.DifferentPublishExceptions.PublishVariants.standart;
    }
  }

  [Serializable]
  public class UnknownEncodeAudioFormatException : BaseApplicationException
  {
    public UnknownEncodeAudioFormatException(string format, ConString connParams) : base(string.Format(Exceptions.ErrorMessages.UnknownEncodeAudioFormatException, format, connParams == null ? "" : connParams.ip)) { }
    public UnknownEncodeAudioFormatException(string format, ConString connParams, Exception inner) : base(string.Format(Exceptions.ErrorMessages.UnknownEncodeAudioFormatException, format, connParams == null ? "" : connParams.ip), inner) { }
    protected UnknownEncodeAudioFormatException(SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

  internal class HttpSource : WebSourceView.HttpSource
  {
    public HttpSource(string source, ConString connectingParams, StreamInfo streamInfo)
      : base(source, connectingParams, streamInfo)
    {
      System.Net.HttpWebRequest getReq = null;
      try {
        // The port is appended only when it is positive. With port 8080 the URL gets ":8080" after
        // the IP; with port 0 it stays bare and the default HTTP port applies.
        getReq = WebSourceView.HttpSource.GetWebRequest("http://" + connectingParams.ip + (connectingParams.port > 0 ? ":" + connectingParams.port.ToString() : "") + "/cgi-bin/admin/param.cgi?action=list&group=Network.HTTP.MjpegPort", connectingParams, true, true);
        CameraResponse res = new CameraResponse(getReq, null, 0, true);
        if (res.BodyLines.ContainsKey("root.network.http.mjpegport")) {
          // Convert.ToInt32 throws on a non-numeric value. That error is caught and wrapped below,
          // like the missing-key case.
          streamInfo.Port = Convert.ToInt32(res.BodyLines["root.network.http.mjpegport"]);
          boundaryPrefix = "--";
        }
        else throw new Peldatro.Camera.CameraParamsReceptionException(connectingParams, "MjpegPort", "");
      }
      catch (Exception e) {
        throw new HttpSourceCreateException(connectingParams, e);
      }
      finally {
        // The request is aborted whether or not the lookup succeeded. getReq stays null if
        // GetWebRequest threw, hence the check.
        if (getReq != null)
          getReq.Abort();
      }
    }
  }
}
