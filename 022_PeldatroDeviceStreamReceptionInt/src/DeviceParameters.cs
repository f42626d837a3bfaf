/*
 * Carries a device request (request type, connection string, camera type, session ID, HTTP status,
 * an optional exception and a bag of named values) and turns it into bytes and back with
 * BinaryFormatter. ToByteArray writes the whole object graph, and Parse reads it back through
 * ReceivedMessageBinder, which rejects any type outside a fixed set before the object is built.
 * Failures on either side come out as the two wrapping exception types, never as raw serializer
 * errors. The extension methods turn schedule and motion-detection lists into compact text, and
 * map DeviceSettingsParameter values to and from lowercase wire names and to display names.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Peldatro.DeviceStreamReceptionInterface;
using System.Net;

using Peldatro.DifferentPublishExceptions;
using VideoSource;

namespace Peldatro.DeviceStreamReceptionInterface
{
    /// <summary>
    /// Every field, including the parameter values and the carried exception, goes into the byte
    /// form. Any value stored in the bag must therefore be serializable, and its type must pass
    /// ReceivedMessageBinder, or Parse on the receiving side fails.
    /// </summary>
    [Serializable]
    public class DeviceParameters : IEnumerable<KeyValuePair<string, object>>
    {
        private RequestType _requestType;
        private ConString _conString;
        /// <summary>
        /// Keys are always stored lowercased, by the constructor and by the indexer setter alike,
        /// so lookups through the indexer ignore case.
        /// </summary>
        private Dictionary<string, object> _parameters;
        /// <summary>
        /// An error travels inside the message. Its type must derive from Exception to pass the
        /// binder on reading.
        /// </summary>
        private Exception _exception;
        private ulong _sessionID;

        /// <summary>
        /// Returns null only when the dictionary is absent; the constructors always create one.
        /// </summary>
        public Dictionary<string, object>.KeyCollection Keys
        {
            get
            {
                if (this._parameters == null)
                {
                    return null;
                }
                return this._parameters.Keys;
            }
        }

        public RequestType RequestType
        {
            get
            {
                return _requestType;
            }
            set
            {
                _requestType = value;
            }
        }

        public ConString ConString
        {
            get
            {
                return _conString;
            }
            set
            {
                _conString = value;
            }
        }

        public CamType CameraType
        {
            get
            {
                return _сameraType;
            }
            set
            {
                _сameraType = value;
            }
        }

        public ulong SessionID
        {
            get
            {
                return _sessionID;
            }
            set
            {
                _sessionID = value;
            }
        }

        /// <summary>
        /// Names are lowercased with ToLower before every lookup, so this["Bitrate"] = 512 stores
        /// under "bitrate" and this["BITRATE"] reads 512 back. A missing name reads as null, the
        /// same as a stored null. A null name throws from ToLower.
        /// </summary>
        public object this[string parameterName]
        {
            get
            {
                if (_parameters.ContainsKey(parameterName.ToLower()))
                {
                    return _parameters[parameterName.ToLower()];
                }
                else
                {
                    return null;
                }
            }
            // Adds the value under the lowercased name, or overwrites the one already there, so
            // setting a name twice keeps only the last value.
            set
            {
                if (!this._parameters.ContainsKey(parameterName.ToLower()))
                {
                    this._parameters.Add(parameterName.ToLower(), value);
                }
                else
                {
                    this._parameters[parameterName.ToLower()] = value;
                }
            }
        }

        public Exception Exception
        {
            get { return _exception; }
            set { _exception = value; }
        }

        /// <summary>
        /// Declared below the properties, but the field initializers still run before any
        /// constructor body. A camera type passed to the four-argument constructor replaces this
        /// default.
        /// </summary>
        private CamType _сameraType = CamType.Auto;
        /// <summary>
        /// Starts as OK; nothing in this class changes it except the setter.
        /// </summary>
        private HttpStatusCode _httpStatusCode = HttpStatusCode.OK;

        public HttpStatusCode HttpStatusCode
        {
            get { return _httpStatusCode; }
            set { _httpStatusCode = value; }
        }

        /// <summary>
        /// Creates a GET request with no connection string, camera type Auto and an empty, non-null
        /// parameter bag.
        /// </summary>
        public DeviceParameters()
            : this(RequestType.GET, null, null)
        {
        }

        public DeviceParameters(RequestType requestType, ConString conString, Dictionary<string, object> parameters)
            : this(requestType, conString, CamType.Auto, parameters)
        {
        }

        /// <summary>
        /// Copies the caller's dictionary entry by entry with lowercased keys, so later changes to
        /// that dictionary don't reach this object. Two keys that differ only in case, such as
        /// "Mac" and "mac", collide after lowercasing, and Dictionary.Add throws ArgumentException.
        /// </summary>
        public DeviceParameters(RequestType requestType, ConString conString, CamType camType, Dictionary<string, object> parameters)
        {
            _requestType = requestType;
            _conString = conString;
            _сameraType = camType;
            this._parameters = new Dictionary<string, object>();
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> param in parameters)
                {
                    this._parameters.Add(param.Key.ToLower(), param.Value);
                }
            }
        }

        /// <summary>
        /// The bytes are only meant for Parse on the other side. Any failure, such as a stored
        /// value that isn't serializable, is rethrown as ObjectToByteArrayFormatException with the
        /// cause inside.
        /// </summary>
        public byte[] ToByteArray()
        {
            try
            {
                using (MemoryStream mem = new MemoryStream())
                {
                    BinaryFormatter binaryFormatter = new BinaryFormatter();
                    binaryFormatter.Serialize(mem, this);
                    return mem.ToArray();
                }
            }
            catch (Exception error)
            {
                throw new ObjectToByteArrayFormatException(error);
            }
        }

        /// <summary>
        /// A null array, a stream the formatter can't read, a type the binder refuses, or a root
        /// object that isn't DeviceParameters all end as DeserializationException wrapping the
        /// original error.
        /// </summary>
        public static DeviceParameters Parse(byte[] serializedDeviceParameters)
        {
            try
            {
                using (MemoryStream mem = new MemoryStream(serializedDeviceParameters))
                {
                    // The binder is asked for every type named in the stream, so a refused type
                    // stops the read before an instance of it is created.
                    BinaryFormatter binaryFormatter = new BinaryFormatter { Binder = new ReceivedMessageBinder() };
                    return (DeviceParameters)binaryFormatter.Deserialize(mem);
                }
            }
            catch (Exception error)
            {
                throw new DeserializationException(error);
            }
        }


        #region IEnumerable<KeyValuePair<string,object>> Members

        /// <summary>
        /// Yields the stored pairs with their lowercased keys, in the dictionary's own order.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return this._parameters.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion
    }

    /// <summary>
    /// Lets a message received over the device stream interface name only the types that DeviceParameters and
    /// the exceptions it carries are made of: this assembly's, ConString's, VideoResolution, plain values, enums,
    /// exceptions with their Data, and arrays, lists and string-keyed dictionaries of these. Any other type stops
    /// the reading before it is made.
    /// </summary>
    internal sealed class ReceivedMessageBinder : SerializationBinder
    {
        /// <summary>
        /// Resolves the assembly-qualified name and admits the type only if IsAdmitted accepts it.
        /// A name that can't be resolved gets the same SerializationException as a refused one, and
        /// the message holds the rejected name.
        /// </summary>
        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Type.GetType(typeName + ", " + assemblyName);
            if (type == null || !IsAdmitted(type))
                throw new SerializationException(typeName + ", " + assemblyName);
            return type;
        }

        /// <summary>
        /// Decides by the type's shape, recursing through array elements and generic arguments. For
        /// example, Dictionary&lt;string, object&gt;[] passes, because the array element is a
        /// Dictionary whose arguments, string and object, both pass.
        /// </summary>
        private static bool IsAdmitted(Type type)
        {
            if (type.IsArray)
                return IsAdmitted(type.GetElementType());
            // Generic types return from this branch, so a generic type declared in this assembly
            // is not admitted by the assembly rule below.
            if (type.IsGenericType)
            {
                Type definition = type.GetGenericTypeDefinition();
                // && binds tighter than ||, so the string equality comparer is admitted as its own
                // case. Dictionary<string, ...> writes its comparer into the stream, and without
                // this case such dictionaries could not be read.
                return (definition == typeof(List<>) || definition == typeof(Dictionary<,>) || definition == typeof(KeyValuePair<,>))
                    && type.GetGenericArguments().All(IsAdmitted)
                    || type == EqualityComparer<string>.Default.GetType();
            }
            // Besides plain values, this admits every type in DeviceParameters' assembly,
            // ConString and its subclasses, and every Exception subtype. ListDictionaryInternal is
            // the core-library type that holds Exception.Data, so exceptions carrying Data still
            // read.
            return type.IsEnum || type.IsPrimitive || type == typeof(object) || type == typeof(string) || type == typeof(decimal)
                || type == typeof(DateTime) || type == typeof(TimeSpan)
                || type.Assembly == typeof(DeviceParameters).Assembly
                || typeof(ConString).IsAssignableFrom(type) || type == typeof(VideoResolution)
                || typeof(Exception).IsAssignableFrom(type)
                || type.Assembly == typeof(object).Assembly && type.FullName.StartsWith("System.Collections.ListDictionaryInternal");
        }
    }

    /// <summary>
    /// One recording interval for one weekday. Only the time of day in the two DateTime fields is
    /// used when formatting.
    /// </summary>
    [Serializable]
    public class ScheduleSerializable
    {
        public string ChannelID;
        /// <summary>
        /// In ToStringFormat, 0 stands for Monday through 6 for Sunday. Any other value is skipped.
        /// </summary>
        public sbyte DayWeek;
        public DateTime IntervalBegin;
        public DateTime IntervalEnd;
        /// <summary>
        /// 1 puts the interval in the alarm section; every other value goes to the period section.
        /// </summary>
        public sbyte RecordType;
        public sbyte AudioEnable;
    }

    /// <summary>
    /// One motion-detection area of a device, with its rectangle bounds, sensitivity and threshold,
    /// formatted by the matching ToStringFormat overload.
    /// </summary>
    [Serializable]
    public class MotionDetectionConfigSerializable
    {
        public Int32 DeviceID;
        public SByte AreaNumber;
        public Boolean Enabled;
        public Int32 Threshold;
        public Int32 Sensitivity;
        public Int32 LeftBound;
        public Int32 TopBound;
        public Int32 RightBound;
        public Int32 BottomBound;
    }

    /// <summary>
    /// Wire names, display names and text formats for the types above. ParamName and
    /// ToDeviceSettingsParameter must be kept in step when a parameter is added.
    /// </summary>
    public static class DeviceParametersExtensions
    {
        /// <summary>
        /// Builds "Alarm:" followed by the alarm days, then "Period:" followed by the period days.
        /// Each day is written as "mon&lt;HH:mm-HH:mm,...&gt;", and an empty section is left out.
        /// For example, Monday alarms 08:00-12:00 and 14:00-18:00 plus a Tuesday period 00:00-23:59
        /// give "Alarm:mon&lt;08:00-12:00,14:00-18:00&gt;Period:tue&lt;00:00-23:59&gt;". An empty
        /// list gives "".
        /// </summary>
        public static string ToStringFormat(this List<ScheduleSerializable> source)
        {
            string convertedSchedule = "";
            string alarmStr = "";
            string periodStr = "";
            string monAlrmRecStr = "mon<";
            string tueAlrmRecStr = "tue<";
            string wedAlrmRecStr = "wed<";
            string thuAlrmRecStr = "thu<";
            string friAlrmRecStr = "fri<";
            string satAlrmRecStr = "sat<";
            string sunAlrmRecStr = "sun<";

            string monPeriodRecStr = "mon<";
            string tuePeriodRecStr = "tue<";
            string wedPeriodRecStr = "wed<";
            string thuPeriodRecStr = "thu<";
            string friPeriodRecStr = "fri<";
            string satPeriodRecStr = "sat<";
            string sunPeriodRecStr = "sun<";
            // Intervals keep their input order within a day. A null list throws when the loop
            // starts.
            foreach (ScheduleSerializable schedule in source)
            {
                // The order of the cases doesn't matter, because each day has its own pair of
                // strings. Days are written out later in fixed Monday-to-Sunday order.
                switch (schedule.DayWeek)
                {
                    case 0: // Monday
                        // A string still equal to its bare prefix has no interval yet. The comma
                        // is added only before the second and later intervals.
                        if (schedule.RecordType == 1)
                        {
                            if (monAlrmRecStr != "mon<")
                                monAlrmRecStr += ",";
                            monAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (monPeriodRecStr != "mon<")
                                monPeriodRecStr += ",";
                            monPeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                    case 1: // Tuesday
                        if (schedule.RecordType == 1)
                        {
                            if (tueAlrmRecStr != "tue<")
                                tueAlrmRecStr += ",";
                            tueAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (tuePeriodRecStr != "tue<")
                                tuePeriodRecStr += ",";
                            tuePeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                    case 2: // Wednesday
                        if (schedule.RecordType == 1)
                        {
                            if (wedAlrmRecStr != "wed<")
                                wedAlrmRecStr += ",";
                            wedAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (wedPeriodRecStr != "wed<")
                                wedPeriodRecStr += ",";
                            wedPeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                    case 4: // Friday
                        if (schedule.RecordType == 1)
                        {
                            if (friAlrmRecStr != "fri<")
                                friAlrmRecStr += ",";
                            friAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (friPeriodRecStr != "fri<")
                                friPeriodRecStr += ",";
                            friPeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                    case 3: // Thursday
                        if (schedule.RecordType == 1)
                        {
                            if (thuAlrmRecStr != "thu<")
                                thuAlrmRecStr += ",";
                            thuAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (thuPeriodRecStr != "thu<")
                                thuPeriodRecStr += ",";
                            thuPeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                    case 5: // Saturday
                        if (schedule.RecordType == 1)
                        {
                            if (satAlrmRecStr != "sat<")
                                satAlrmRecStr += ",";
                            satAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (satPeriodRecStr != "sat<")
                                satPeriodRecStr += ",";
                            satPeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                    case 6: // Sunday
                        if (schedule.RecordType == 1)
                        {
                            if (sunAlrmRecStr != "sun<")
                                sunAlrmRecStr += ",";
                            sunAlrmRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        else
                        {
                            if (sunPeriodRecStr != "sun<")
                                sunPeriodRecStr += ",";
                            sunPeriodRecStr += schedule.IntervalBegin.ToString("HH:mm") + "-" + schedule.IntervalEnd.ToString("HH:mm");
                        }
                        break;
                }
            }

            // A day is written only when something was appended after its prefix, and the closing
            // ">" ends it.
            if (monAlrmRecStr != "mon<") alarmStr += monAlrmRecStr + ">";

            if (tueAlrmRecStr != "tue<") alarmStr += tueAlrmRecStr + ">";

            if (wedAlrmRecStr != "wed<") alarmStr += wedAlrmRecStr + ">";

            if (thuAlrmRecStr != "thu<") alarmStr += thuAlrmRecStr + ">";

            if (friAlrmRecStr != "fri<") alarmStr += friAlrmRecStr + ">";

            if (satAlrmRecStr != "sat<") alarmStr += satAlrmRecStr + ">";

            if (sunAlrmRecStr != "sun<") alarmStr += sunAlrmRecStr + ">";

            //Периодическая запись------------------------

            if (monPeriodRecStr != "mon<") periodStr += monPeriodRecStr + ">";

            if (tuePeriodRecStr != "tue<") periodStr += tuePeriodRecStr + ">";

            if (wedPeriodRecStr != "wed<") periodStr += wedPeriodRecStr + ">";

            if (thuPeriodRecStr != "thu<") periodStr += thuPeriodRecStr + ">";

            if (friPeriodRecStr != "fri<") periodStr += friPeriodRecStr + ">";

            if (satPeriodRecStr != "sat<") periodStr += satPeriodRecStr + ">";

            if (sunPeriodRecStr != "sun<") periodStr += sunPeriodRecStr + ">";


            // Alarm always comes before Period. With no alarm entries the result starts straight
            // with "Period:".
            if (alarmStr != "") convertedSchedule += "Alarm:" + alarmStr;
            if (periodStr != "") convertedSchedule += "Period:" + periodStr;
            return convertedSchedule;
        }

        /// <summary>
        /// Concatenates one bracketed record per config, with nothing between records. Bounds are
        /// written left, top, right, bottom, and sensitivity comes before threshold. For example,
        /// device 3, area 1, enabled, bounds 0,0,100,50, sensitivity 5 and threshold 20 give
        /// "[dID=3;aNumber=1;Enabled=True;Bound=(0;0;100;50);Sens=5;Thresh=20]". An empty list
        /// gives string.Empty.
        /// </summary>
        public static string ToStringFormat(this List<MotionDetectionConfigSerializable> source)
        {
            string convertStr = string.Empty;
            foreach (MotionDetectionConfigSerializable config in source)
            {
                // A bool is written as True or False by its default ToString.
                convertStr += string.Format("[dID={0};aNumber={1};Enabled={2};Bound=({3};{4};{5};{6});Sens={7};Thresh={8}]"
                    , config.DeviceID, config.AreaNumber, config.Enabled
                    , config.LeftBound, config.TopBound, config.RightBound, config.BottomBound
                    , config.Sensitivity, config.Threshold);
            }
            return convertStr;
        }

        /// <summary>
        /// Returns the lowercase name a setting goes by in the parameter bag. Each name here is
        /// matched by ToDeviceSettingsParameter, so the 21 listed settings survive a round trip.
        /// </summary>
        public static string ParamName(this DeviceSettingsParameter deviceParameter)
        {
            switch (deviceParameter)
            {
                case DeviceSettingsParameter.MacAddress:
                    return "mac";
                case DeviceSettingsParameter.DeviceMacAddress:
                    return "device_mac";
                case DeviceSettingsParameter.Framerate:
                    return "frame_rate";
                case DeviceSettingsParameter.Resolution:
                    return "resolution";
                case DeviceSettingsParameter.VideoFormat:
                    return "video_format";
                case DeviceSettingsParameter.AudioFormat:
                    return "audio_format";
                case DeviceSettingsParameter.AudioDisabled:
                    return "device_audio_disabled";
                case DeviceSettingsParameter.KeyInterval:
                    return "key_interval";
                case DeviceSettingsParameter.Bitrate:
                    return "bitrate";
                case DeviceSettingsParameter.MaxCompression:
                    return "max_compression";
                case DeviceSettingsParameter.MinCompression:
                    return "min_compression";
                case DeviceSettingsParameter.RateControl:
                    return "rate_control";
                case DeviceSettingsParameter.MaxFramerate:
                    return "max_fps";
                case DeviceSettingsParameter.FirmwareVersion:
                    return "firmware_version";
                case DeviceSettingsParameter.WebVersion:
                    return "web_version";
                case DeviceSettingsParameter.FirmwareFileName:
                    return "firmware_file_name";
                case DeviceSettingsParameter.AudioInputGain:
                    return "audio_input_gain";
                case DeviceSettingsParameter.Lighting:
                    return "lighting";
                case DeviceSettingsParameter.LedIrLighting:
                    return "led_ir_lighting";
                case DeviceSettingsParameter.LedIndicatior:
                    return "indication";
                case DeviceSettingsParameter.BitrateLimit:
                    return "bitrate_limit";
                // Unknown and any unlisted value give an empty string, not an exception.
                default: return "";
            }
        }

        /// <summary>
        /// The exact inverse of ParamName. The match is case-sensitive; names read back from the
        /// DeviceParameters indexer or enumerator are already lowercase.
        /// </summary>
        public static DeviceSettingsParameter ToDeviceSettingsParameter(this string paramName)
        {
            switch (paramName)
            {
                case "mac":
                    return DeviceSettingsParameter.MacAddress;
                case "device_mac":
                    return DeviceSettingsParameter.DeviceMacAddress;
                case "frame_rate":
                    return DeviceSettingsParameter.Framerate;
                case "resolution":
                    return DeviceSettingsParameter.Resolution;
                case "video_format":
                    return DeviceSettingsParameter.VideoFormat;
                case "audio_format":
                    return DeviceSettingsParameter.AudioFormat;
                case "device_audio_disabled":
                    return DeviceSettingsParameter.AudioDisabled;
                case "key_interval":
                    return DeviceSettingsParameter.KeyInterval;
                case "bitrate":
                    return DeviceSettingsParameter.Bitrate;
                case "max_compression":
                    return DeviceSettingsParameter.MaxCompression;
                case "min_compression":
                    return DeviceSettingsParameter.MinCompression;
                case "rate_control":
                    return DeviceSettingsParameter.RateControl;
                case "max_fps":
                    return DeviceSettingsParameter.MaxFramerate;
                case "firmware_version":
                    return DeviceSettingsParameter.FirmwareVersion;
                case "web_version":
                    return DeviceSettingsParameter.WebVersion;
                case "firmware_file_name":
                    return DeviceSettingsParameter.FirmwareFileName;
                case "audio_input_gain":
                    return DeviceSettingsParameter.AudioInputGain;
                case "lighting":
                    return DeviceSettingsParameter.Lighting;
                case "led_ir_lighting":
                    return DeviceSettingsParameter.LedIrLighting;
                case "indication":
                    return DeviceSettingsParameter.LedIndicatior;
                case "bitrate_limit":
                    return DeviceSettingsParameter.BitrateLimit;
                // Any unmatched name, including null and different casing, maps to Unknown.
                default: return DeviceSettingsParameter.Unknown;
            }
        }

        /// <summary>
        /// Gives the display text for a setting from the Messages class, and an empty string for
        /// anything not listed.
        /// </summary>
        public static string FriendlyName(this DeviceSettingsParameter deviceParameter)
        {
            switch (deviceParameter)
            {
                // Both MAC settings share one display text, so this mapping can't be reversed the
                // way ParamName can.
                case DeviceSettingsParameter.MacAddress:
                case DeviceSettingsParameter.DeviceMacAddress:
                    return Messages.MAC;
                case DeviceSettingsParameter.Framerate:
                    return Messages.Framerate;
                case DeviceSettingsParameter.Resolution:
                    return Messages.Resolution;
                case DeviceSettingsParameter.VideoFormat:
                    return Messages.VideoFormat;
                case DeviceSettingsParameter.AudioFormat:
                    return Messages.AudioFormat;
                case DeviceSettingsParameter.AudioDisabled:
                    return Messages.AudioDisabled;
                case DeviceSettingsParameter.KeyInterval:
                    return Messages.KeyInterval;
                case DeviceSettingsParameter.Bitrate:
                    return Messages.Bitrate;
                case DeviceSettingsParameter.MaxCompression:
                    return Messages.MaxCompression;
                case DeviceSettingsParameter.MinCompression:
                    return Messages.MinCompression;
                case DeviceSettingsParameter.RateControl:
                    return Messages.RateControl;
                case DeviceSettingsParameter.MaxFramerate:
                    return Messages.MaxFramerate;
                case DeviceSettingsParameter.FirmwareVersion:
                    return Messages.FirmwareVersion;
                case DeviceSettingsParameter.WebVersion:
                    return Messages.WebVersion;
                case DeviceSettingsParameter.FirmwareFileName:
                    return Messages.FirmwareFileName;
                case DeviceSettingsParameter.AudioInputGain:
                    return Messages.AudioInputGain;
                case DeviceSettingsParameter.Lighting:
                    return Messages.Lighting;
                case DeviceSettingsParameter.LedIrLighting:
                    return Messages.LedIrLighting;
                case DeviceSettingsParameter.LedIndicatior:
                    return Messages.Indication;
                case DeviceSettingsParameter.BitrateLimit:
                    return Messages.BitrateLimit;
                default: return "";
            }
        }
    }
}
