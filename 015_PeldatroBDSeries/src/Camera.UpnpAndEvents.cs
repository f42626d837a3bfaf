/*
 * Reads and writes a camera's UPnP settings and reads its input, output and event configuration
 * through HTTP calls to /cgi-bin/admin/param.cgi, using "list" actions to fetch parameter groups
 * and an "update" action to write them. Each method builds the URL from _conString's ip and port
 * and passes it to HttpSource.GetWebRequest. It wraps the request in a CameraResponse and reads
 * values out of that response's BodyLines by dotted key. The readers copy each value they find
 * into a new UPNPOptions or EventIOptions object, turning "yes" or "open" strings into booleans
 * and numeric strings into byte, uint or int fields. GetEventConfig uses CamModel to choose which
 * event keys to read. Every method aborts its request in a finally block and reports failures by
 * throwing camera parameter exceptions rather than returning error codes.
 */
using System;
using VideoSource;
using log4net;
using System.Net;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.CameraStream;
using Schedule;
using Peldatro.WebSourceView;
using System.Threading;

using Peldatro.Camera;

namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, IJointUseElementProvider, System.Runtime.Serialization.ISerializable
    {
        #region class declaration
        /// <summary>
        /// A new instance starts with UPNPOn and NATTraversal false and FriendlyName null, so a
        /// field the camera did not report keeps that default.
        /// </summary>
        public class UPNPOptions
        {
            /// <summary>
            /// Set from root.network.upnp.enabled and true only when that value is exactly "yes",
            /// so "no", "Yes" or an empty string all give false.
            /// </summary>
            public bool UPNPOn;
            /// <summary>
            /// Copied as the raw string from root.network.upnp.friendlyname; SetUPNPConfig places
            /// it in the update URL exactly as it is held here.
            /// </summary>
            public string FriendlyName;
            /// <summary>
            /// Set from root.network.upnp.nattraversal.enabled with the same rule: only an exact
            /// "yes" gives true.
            /// </summary>
            public bool NATTraversal;
        }

        /// <summary>
        /// Filled by GetEventConfig. Every field starts at false, null or 0, so any
        /// optional key the camera omits reads as that default rather than as an error. Event e0
        /// maps to the Input fields, e1 to Motion and e2 to Tamper; on BD75_5 events e3, e4 and e5
        /// map to the Input2, Input3 and Input4 fields instead. Within an event, action a0 fills
        /// OutTrigger, a5 fills the PTZ fields and a6 fills the recording fields.
        /// </summary>
        public class EventIOptions
        {
            /// <summary>
            /// True when root.input.i0.trig reads exactly "open"; any other value, for example
            /// "closed", gives false.
            /// </summary>
            public bool HighInput;
            /// <summary>
            /// Read from root.output.o0.trig only when CamModel is not BD75_5, so on BD75_5 it
            /// always stays false. An absent key is not recorded as missing.
            /// </summary>
            public bool HighOutput;
            /// <summary>
            /// True when event e0 reports enabled as exactly "yes".
            /// </summary>
            public bool InputOn;
            /// <summary>
            /// Taken from action a0 of event e0. If that key is absent, the name "InputOutTrigger"
            /// is added to the list of missing keys.
            /// </summary>
            public bool InputOutTrigger;
            /// <summary>
            /// Taken from e0 action a6. The key is optional: if it is absent the field stays false
            /// and nothing is recorded as missing.
            /// </summary>
            public bool InputRecording;
            /// <summary>
            /// The e0 filename string, stored unchanged; it is null only when the key is absent.
            /// </summary>
            public string InputFile;
            /// <summary>
            /// Parsed with Convert.ToByte, so the camera's text must be a whole number from 0 to
            /// 255. For example, "300" raises OverflowException and the whole read fails.
            /// </summary>
            public byte InputSuffix;
            /// <summary>
            /// Parsed with Convert.ToUInt32 from maxsequencenumber, so negative text such as "-1"
            /// fails the whole read.
            /// </summary>
            public uint InputMaxNubmer;
            /// <summary>
            /// Pre-event time from action a6, limited to the byte range 0 to 255. An absent key
            /// leaves it at 0.
            /// </summary>
            public byte InputRecordPreTime;
            /// <summary>
            /// Signed int taken from a6 besteffortinterval. An absent key leaves it at 0.
            /// </summary>
            public int InputRecordFrameInterval;

            /// <summary>
            /// These come from action a5 of event e0. Each key is optional, and an empty value
            /// leaves the field at its default instead of failing the parse.
            /// </summary>
            public bool InputPTZEnabled;
            public byte InputPTZFunction;
            public uint InputPTZLine;
            public byte InputPTZTime;

            /// <summary>
            /// Motion fields come from event e1 and are read only when CamModel is not BD75_5. On
            /// BD75_5 every Motion field keeps its default.
            /// </summary>
            public bool MotionOn;
            public bool MotionOutTrigger;
            public bool MotionRecording;
            public string MotionFile;
            public byte MotionSuffix;
            public uint MotionMaxNubmer;
            public byte MotionRecordPreTime;
            public int MotionRecordFrameInterval;

            /// <summary>
            /// Tamper fields come from event e2 and are read only for models other than BD75_5.
            /// None of the tamper keys is recorded as missing when absent.
            /// </summary>
            public bool TamperOn;
            public bool TamperOutTrigger;
            public bool TamperRecording;
            public string TamperFile;
            public byte TamperSuffix;
            public uint TamperMaxNubmer;

            //if camera is BD75-5, the InputX is speed dome`s setting.
            public bool HighInput2;
            public bool InputRecording2;
            /// <summary>
            /// On BD75_5, event e3 is read into the fields numbered 2 using the same "yes" rule as
            /// e0. HighInput2 comes from input i1 instead.
            /// </summary>
            public bool InputOn2;
            public bool InputOutTrigger2;
            public string InputFile2;
            public byte InputSuffix2;
            public uint InputMaxNubmer2;
            public byte InputRecordPreTime2;
            public int InputRecordFrameInterval2;

            /// <summary>
            /// PTZ settings from e3 action a5. Each key is optional, and an empty value leaves the
            /// default.
            /// </summary>
            public bool InputPTZEnabled2;
            public byte InputPTZFunction2;
            public uint InputPTZLine2;
            public byte InputPTZTime2;

            /// <summary>
            /// On BD75_5, HighInput3 comes from input i2 trig and the other fields numbered 3 come
            /// from event e4. On other models all of them stay at their defaults.
            /// </summary>
            public bool HighInput3;
            public bool InputRecording3;
            public bool InputOn3;
            public bool InputOutTrigger3;
            public string InputFile3;
            public byte InputSuffix3;
            public uint InputMaxNubmer3;
            public byte InputRecordPreTime3;
            public int InputRecordFrameInterval3;

            public bool InputPTZEnabled3;
            public byte InputPTZFunction3;
            public uint InputPTZLine3;
            public byte InputPTZTime3;

            /// <summary>
            /// On BD75_5, HighInput4 comes from input i3 trig and the other fields numbered 4 come
            /// from event e5. On other models all of them stay at their defaults.
            /// </summary>
            public bool HighInput4;
            public bool InputRecording4;
            public bool InputOn4;
            public bool InputOutTrigger4;
            public string InputFile4;
            public byte InputSuffix4;
            public uint InputMaxNubmer4;
            public byte InputRecordPreTime4;
            public int InputRecordFrameInterval4;

            public bool InputPTZEnabled4;
            public byte InputPTZFunction4;
            public uint InputPTZLine4;
            public byte InputPTZTime4;
        }
        #endregion


        #region method
        /// <summary>
        /// Lists the Network.UPnP group in one request and copies three keys into a new
        /// UPNPOptions. The names of absent keys are joined into errPath. They are raised together
        /// only after the finally block has aborted the request, so that exception carries the list
        /// of names rather than the "GetUPNPConfig" label used for request or cast failures.
        /// </summary>
        private UPNPOptions GetUPNPConfig()
        {
            // Declared outside the try so the finally block can reach it. It stays null if
            // GetWebRequest throws, and the null check then skips Abort.
            HttpWebRequest request = null;
            // Collects the names of missing keys as a comma-separated list. It stays empty when
            // all three keys are present.
            string errPath = "";
            // Fields start as false, false and null, so an absent key leaves its default in place
            // while its name is also recorded in errPath.
            UPNPOptions opts = new UPNPOptions();
            try
            {
                request = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") +
                    "/cgi-bin/admin/param.cgi?action=list&group=Network.UPnP", _conString, true, true);
                // Every value below is read from this response's BodyLines, looked up by a
                // lowercase dotted key and cast to string. A value that is not a string makes the
                // cast throw, and the catch below wraps that exception.
                CameraResponse Response = new CameraResponse(request, null, 0, true);

                // Checking ContainsKey first keeps an absent key from reaching the indexer and
                // lets the method record the key's name instead.
                if (Response.BodyLines.ContainsKey("root.network.upnp.enabled"))
                {
                    if ((string)Response.BodyLines["root.network.upnp.enabled"] == "yes")
                    {
                        opts.UPNPOn = true;
                    }
                    else
                    {
                        opts.UPNPOn = false;
                    }
                }
                else errPath += (errPath.Length == 0 ? "" : ", ") + "UPNPOn";

                // An absent friendly name adds "UPNPName" to errPath, not "FriendlyName", so
                // callers see that label in the exception.
                if (Response.BodyLines.ContainsKey("root.network.upnp.friendlyname"))
                {
                    opts.FriendlyName = (string)Response.BodyLines["root.network.upnp.friendlyname"];
                }
                else errPath += (errPath.Length == 0 ? "" : ", ") + "UPNPName";

                // NAT traversal uses the same exact-"yes" rule. An absent key adds "NATTraversal"
                // to errPath.
                if (Response.BodyLines.ContainsKey("root.network.upnp.nattraversal.enabled"))
                {
                    if ((string)Response.BodyLines["root.network.upnp.nattraversal.enabled"] == "yes")
                    {
                        opts.NATTraversal = true;
                    }
                    else
                    {
                        opts.NATTraversal = false;
                    }
                }
                else errPath += (errPath.Length == 0 ? "" : ", ") + "NATTraversal";
            }
            catch (ThreadAbortException ex)
            {
                // ThreadAbortException is caught separately so an aborting thread is rethrown
                // as-is and is not reported as a parameter reception failure.
                throw ex;
            }
            catch (Exception exp)
            {
                // Any other failure from the request, the response or a string cast becomes a
                // CameraParamsReceptionException tagged "GetUPNPConfig" that carries the caught
                // exception.
                throw new CameraParamsReceptionException(_conString, "GetUPNPConfig", exp, "");
            }
            finally
            {
                // Runs on success and on failure, so the request is aborted even after its
                // response has been read in full.
                if (request != null)
                    request.Abort();
            }
            // This check sits outside the try, so the generic catch does not rewrap it. For
            // example, if the enabled and nattraversal keys are both absent, errPath is "UPNPOn,
            // NATTraversal" and one exception reports both.
            if (errPath.Length > 0)
                throw new CameraParamsReceptionException(_conString, errPath, "");
            // Reached only when all three keys were present and no step threw.
            return opts;
        }

        /// <summary>
        /// Writes FriendlyName, the UPnP flag and the NAT traversal flag in one update request,
        /// sending each boolean as "yes" or "no". A normal return is always ERR_NONE, and failures
        /// are reported by CameraParamsSetException instead of by another code.
        /// </summary>
        public HHERR_CODE SetUPNPConfig(UPNPOptions options)
        {
            // Kept outside the try so the finally block can abort it. It stays null if building
            // the request throws.
            HttpWebRequest request = null;
            try
            {
                // All three parameters go into one query string. A null options object raises
                // NullReferenceException inside the try, which becomes a CameraParamsSetException,
                // while a null FriendlyName is concatenated as an empty value.
                request = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") +
                    "/cgi-bin/admin/param.cgi?action=update&Network.UPnP.FriendlyName=" + options.FriendlyName +
                    "&Network.UPnP.Enabled=" + (options.UPNPOn ? "yes" : "no") +
                    "&Network.UPnP.NATTraversal.Enabled=" + (options.NATTraversal ? "yes" : "no"), _conString, true, true);
                // The response object is not read afterwards. Only an exception thrown from this
                // step marks the update as failed.
                CameraResponse Response = new CameraResponse(request, null, 0, true);
            }
            catch (ThreadAbortException)
            { }
            catch (Exception exp)
            {
                // Any failure other than a thread abort is wrapped with the label "SetUPNPConfig"
                // and the caught exception.
                throw new CameraParamsSetException(conString, "SetUPNPConfig", exp);
            }
            finally
            {
                // Abort runs whether or not the update succeeded, once the request object exists.
                if (request != null)
                    request.Abort();
            }
            // Returned whenever control gets past the try-finally; the method has no other return
            // value.
            return HHERR_CODE.ERR_NONE;
        }

        /// <summary>
        /// Lists the Input, Output and Event groups in a single request. It reads input i0 and
        /// event e0, then either output o0 with events e1 and e2, or, on BD75_5, inputs i1 to i3
        /// with events e3 to e5. Booleans are true only for "yes", or for "open" on trig keys.
        /// Numbers go through Convert, so one malformed or out-of-range value makes the whole read
        /// fail with no options returned.
        /// </summary>
        private EventIOptions GetEventConfig()
        {
            // Declared before the try so the finally block can abort it. It stays null if building
            // the request throws.
            HttpWebRequest request = null;
            // Gathers the comma-separated names of required keys that were absent. Keys treated as
            // optional below add nothing to it.
            string errPath = "";
            // A new object is created on each call. Fields belonging to the CamModel branch that
            // is not taken keep their defaults.
            EventIOptions opts = new EventIOptions();
            try
            {
                // One request with three group parameters returns all input, output and event keys
                // together. The port is handled the same way as in GetUPNPConfig.
                request = HttpSource.GetWebRequest("http://" + _conString.ip + (_conString.port > 0 ? ":" + _conString.port.ToString() : "") +
                    "/cgi-bin/admin/param.cgi?action=list&group=Input&group=Output&group=Event", _conString, true, true);
                // Every lookup in this method reads this one response's BodyLines.
                CameraResponse Response = new CameraResponse(request, null, 0, true);

                //get high level of input
                if (Response.BodyLines.ContainsKey("root.input.i0.trig"))
                {
                    // Only an exact "open" sets HighInput. An absent i0 trig key adds "HighInput"
                    // to errPath.
                    if ((string)Response.BodyLines["root.input.i0.trig"] == "open")
                    {
                        opts.HighInput = true;
                    }
                    else
                    {
                        opts.HighInput = false;
                    }
                }
                else
                    errPath += (errPath.Length == 0 ? "" : ", ") + "HighInput";

                // The output block and the extra-inputs block exclude each other: models other
                // than BD75_5 read o0, while BD75_5 reads i1 to i3 instead.
                if (CamModel != BD75_5)
                {
                    // An absent o0 trig key is not recorded in errPath, so HighOutput simply stays
                    // false.
                    if (Response.BodyLines.ContainsKey("root.output.o0.trig"))
                    {
                        if ((string)Response.BodyLines["root.output.o0.trig"] == "open")
                        {
                            opts.HighOutput = true;
                        }
                        else
                        {
                            opts.HighOutput = false;
                        }
                    }//BD75-5 hasn`t output connector.
                }
                else//if camera is speed dome, input settings and add below input settings
                {
                    // On BD75_5 the extra inputs i1 to i3 are read into HighInput2 to HighInput4.
                    if (Response.BodyLines.ContainsKey("root.input.i1.trig"))
                    {
                        // Input i1 fills HighInput2 with the same "open" rule. An absent key adds
                        // "HighInput2" to errPath.
                        if ((string)Response.BodyLines["root.input.i1.trig"] == "open")
                        {
                            opts.HighInput2 = true;
                        }
                        else
                        {
                            opts.HighInput2 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "HighInput2";

                    if (Response.BodyLines.ContainsKey("root.input.i2.trig"))
                    {
                        // Input i2 fills HighInput3. An absent key adds "HighInput3".
                        if ((string)Response.BodyLines["root.input.i2.trig"] == "open")
                        {
                            opts.HighInput3 = true;
                        }
                        else
                        {
                            opts.HighInput3 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "HighInput3";

                    if (Response.BodyLines.ContainsKey("root.input.i3.trig"))
                    {
                        // Input i3 fills HighInput4. An absent key adds "HighInput4".
                        if ((string)Response.BodyLines["root.input.i3.trig"] == "open")
                        {
                            opts.HighInput4 = true;
                        }
                        else
                        {
                            opts.HighInput4 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "HighInput4";
                }



                #region input event
                //get input enabled
                if (Response.BodyLines.ContainsKey("root.event.e0.enabled"))
                {
                    // The event e0 enabled flag is read for every model; only an exact "yes"
                    // counts as on.
                    if ((string)Response.BodyLines["root.event.e0.enabled"] == "yes")
                    {
                        opts.InputOn = true;
                    }
                    else
                    {
                        opts.InputOn = false;
                    }
                }
                else
                    errPath += (errPath.Length == 0 ? "" : ", ") + "InputOn";

                //get input out trigger
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a0.enabled"))
                {
                    // Action a0 of e0 sets InputOutTrigger. Unlike the a6 and a5 keys, its absence
                    // is recorded.
                    if ((string)Response.BodyLines["root.event.e0.actions.a0.enabled"] == "yes")
                    {
                        opts.InputOutTrigger = true;
                    }
                    else
                    {
                        opts.InputOutTrigger = false;
                    }
                }
                else
                    errPath += (errPath.Length == 0 ? "" : ", ") + "InputOutTrigger";

                //get input recording enabled
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a6.enabled"))
                {
                    // The a6 enabled key is optional. Without it InputRecording stays false and
                    // errPath gets no entry.
                    if ((string)Response.BodyLines["root.event.e0.actions.a6.enabled"] == "yes")
                    {
                        opts.InputRecording = true;
                    }
                    else
                    {
                        opts.InputRecording = false;
                    }
                }//only speed dome has.

                //get input file prefix name
                if (Response.BodyLines.ContainsKey("root.event.e0.filename"))
                {
                    // The filename is kept as the raw string, so an empty value from the camera is
                    // stored as an empty string.
                    opts.InputFile = (string)Response.BodyLines["root.event.e0.filename"];
                }
                else
                    errPath += (errPath.Length == 0 ? "" : ", ") + "InputFile";

                //get input file suffix number
                if (Response.BodyLines.ContainsKey("root.event.e0.suffix"))
                {
                    // Convert.ToByte accepts "0" to "255". "256" throws OverflowException and ""
                    // throws FormatException; either is caught below and rethrown as
                    // CameraParamsReceptionException.
                    opts.InputSuffix = Convert.ToByte((string)Response.BodyLines["root.event.e0.suffix"]);
                }
                else
                    errPath += (errPath.Length == 0 ? "" : ", ") + "InputSuffix";

                //get input maximum number of file
                if (Response.BodyLines.ContainsKey("root.event.e0.maxsequencenumber"))
                {
                    // Parsed as uint, so "-1" or non-numeric text fails the whole read in the same
                    // way.
                    opts.InputMaxNubmer = Convert.ToUInt32((string)Response.BodyLines["root.event.e0.maxsequencenumber"]);
                }
                else
                    errPath += (errPath.Length == 0 ? "" : ", ") + "InputMaxNumber";

                //get input pre-event recording time
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a6.pretime"))
                {
                    // The pretime key is optional, but there is no empty-string guard like the a5
                    // keys have, so an empty value fails the read.
                    opts.InputRecordPreTime = Convert.ToByte((string)Response.BodyLines["root.event.e0.actions.a6.pretime"]);
                }//only speed dome has.

                //get input record frame interval
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a6.besteffortinterval"))
                {
                    // The frame interval is parsed as a signed int. It is optional and has no
                    // empty-value guard.
                    opts.InputRecordFrameInterval = Convert.ToInt32((string)Response.BodyLines["root.event.e0.actions.a6.besteffortinterval"]);
                }//only speed dome has.

                // The a5 enabled key is optional and has no errPath entry; only "yes" gives true.
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a5.enabled"))
                {
                    if ((string)Response.BodyLines["root.event.e0.actions.a5.enabled"] == "yes")
                        opts.InputPTZEnabled = true;
                    else
                        opts.InputPTZEnabled = false;
                }
                // The != "" test lets the camera report an empty a5 value without Convert.ToByte
                // throwing; the field then stays 0.
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a5.function")
                    && (string)Response.BodyLines["root.event.e0.actions.a5.function"] != "")
                {
                    opts.InputPTZFunction = Convert.ToByte((string)Response.BodyLines["root.event.e0.actions.a5.function"]);
                }
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a5.functionline")
                    && (string)Response.BodyLines["root.event.e0.actions.a5.functionline"] != "")
                {
                    // The functionline value is parsed as uint, with the same guard against empty
                    // values.
                    opts.InputPTZLine = Convert.ToUInt32((string)Response.BodyLines["root.event.e0.actions.a5.functionline"]);
                }
                if (Response.BodyLines.ContainsKey("root.event.e0.actions.a5.dwelltime")
                    && (string)Response.BodyLines["root.event.e0.actions.a5.dwelltime"] != "")
                {
                    // The dwelltime value is parsed as a byte, so any value above 255 fails the
                    // whole read.
                    opts.InputPTZTime = Convert.ToByte((string)Response.BodyLines["root.event.e0.actions.a5.dwelltime"]);
                }
                #endregion

                // Picks motion and tamper for models other than BD75_5. BD75_5 reads events e3 to
                // e5 instead, leaving every Motion and Tamper field at its default.
                if (CamModel != BD75_5)
                {
                    #region motion event
                    //get motion enabled
                    if (Response.BodyLines.ContainsKey("root.event.e1.enabled"))
                    {
                        // The e1 keys follow the e0 pattern, except that a6 enabled is required
                        // here: its absence adds "MotionRecording" to errPath.
                        if ((string)Response.BodyLines["root.event.e1.enabled"] == "yes")
                        {
                            opts.MotionOn = true;
                        }
                        else
                        {
                            opts.MotionOn = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "MotionOn";

                    //get motion out trigger
                    if (Response.BodyLines.ContainsKey("root.event.e1.actions.a0.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e1.actions.a0.enabled"] == "yes")
                        {
                            opts.MotionOutTrigger = true;
                        }
                        else
                        {
                            opts.MotionOutTrigger = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "MotionOutTrigger";

                    //get motion recording enabled
                    if (Response.BodyLines.ContainsKey("root.event.e1.actions.a6.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e1.actions.a6.enabled"] == "yes")
                        {
                            opts.MotionRecording = true;
                        }
                        else
                        {
                            opts.MotionRecording = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "MotionRecording";

                    //get motion file prefix name
                    if (Response.BodyLines.ContainsKey("root.event.e1.filename"))
                    {
                        opts.MotionFile = (string)Response.BodyLines["root.event.e1.filename"];
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "MotionFile";

                    //get motion file suffix number
                    if (Response.BodyLines.ContainsKey("root.event.e1.suffix"))
                    {
                        // The motion suffix has the same 0 to 255 range as the input suffix, and
                        // an out-of-range value fails the read.
                        opts.MotionSuffix = Convert.ToByte((string)Response.BodyLines["root.event.e1.suffix"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "MotionSuffix";

                    //get motion maximum number of file
                    if (Response.BodyLines.ContainsKey("root.event.e1.maxsequencenumber"))
                    {
                        // Parsed as uint, like the input max number.
                        opts.MotionMaxNubmer = Convert.ToUInt32((string)Response.BodyLines["root.event.e1.maxsequencenumber"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "MotionMaxNumber";

                    //get motion pre-event recording time
                    if (Response.BodyLines.ContainsKey("root.event.e1.actions.a6.pretime"))
                    {
                        // Optional, with no empty-string guard, just like e0's pretime.
                        opts.MotionRecordPreTime = Convert.ToByte((string)Response.BodyLines["root.event.e1.actions.a6.pretime"]);
                    }

                    //get motion record frame interval
                    if (Response.BodyLines.ContainsKey("root.event.e1.actions.a6.besteffortinterval"))
                    {
                        // Optional signed int, left at 0 when the key is absent.
                        opts.MotionRecordFrameInterval = Convert.ToInt32((string)Response.BodyLines["root.event.e1.actions.a6.besteffortinterval"]);
                    }
                    #endregion

                    #region tamper event
                    //get tamper enabled
                    if (Response.BodyLines.ContainsKey("root.event.e2.enabled"))
                    {
                        // No tamper key is recorded in errPath: each absent key just leaves its
                        // field at false, null or 0.
                        if ((string)Response.BodyLines["root.event.e2.enabled"] == "yes")
                        {
                            opts.TamperOn = true;
                        }
                        else
                        {
                            opts.TamperOn = false;
                        }
                    }

                    //get tamper out trigger
                    if (Response.BodyLines.ContainsKey("root.event.e2.actions.a0.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e2.actions.a0.enabled"] == "yes")
                        {
                            opts.TamperOutTrigger = true;
                        }
                        else
                        {
                            opts.TamperOutTrigger = false;
                        }
                    }

                    //get tamper recording enabled
                    if (Response.BodyLines.ContainsKey("root.event.e2.actions.a6.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e2.actions.a6.enabled"] == "yes")
                        {
                            opts.TamperRecording = true;
                        }
                        else
                        {
                            opts.TamperRecording = false;
                        }
                    }

                    //get tamper file prefix name
                    if (Response.BodyLines.ContainsKey("root.event.e2.filename"))
                    {
                        // The tamper filename is stored unchanged when present.
                        opts.TamperFile = (string)Response.BodyLines["root.event.e2.filename"];
                    }

                    //get tamper file suffix number
                    if (Response.BodyLines.ContainsKey("root.event.e2.suffix"))
                    {
                        // Parsed as a byte, so an out-of-range value still fails the whole read
                        // even though the key is optional.
                        opts.TamperSuffix = Convert.ToByte((string)Response.BodyLines["root.event.e2.suffix"]);
                    }

                    //get tamper maximum number of file
                    if (Response.BodyLines.ContainsKey("root.event.e2.maxsequencenumber"))
                    {
                        // Parsed as uint; "-1" fails the read.
                        opts.TamperMaxNubmer = Convert.ToUInt32((string)Response.BodyLines["root.event.e2.maxsequencenumber"]);
                    }
                    #endregion
                }
                else//if device is speed dome, 
                {
                    #region input event
                    //get input enabled
                    if (Response.BodyLines.ContainsKey("root.event.e3.enabled"))
                    {
                        // On BD75_5, event e3 feeds the fields numbered 2. Its enabled flag is
                        // required and uses the exact "yes" rule.
                        if ((string)Response.BodyLines["root.event.e3.enabled"] == "yes")
                        {
                            opts.InputOn2 = true;
                        }
                        else
                        {
                            opts.InputOn2 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputOn2";

                    //get input out trigger
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a0.enabled"))
                    {
                        // The a0 trigger of e3 is required. Its absence adds "InputOutTrigger2" to
                        // errPath.
                        if ((string)Response.BodyLines["root.event.e3.actions.a0.enabled"] == "yes")
                        {
                            opts.InputOutTrigger2 = true;
                        }
                        else
                        {
                            opts.InputOutTrigger2 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputOutTrigger2";

                    //get input file prefix name
                    if (Response.BodyLines.ContainsKey("root.event.e3.filename"))
                    {
                        // The e3 filename is required and stored raw.
                        opts.InputFile2 = (string)Response.BodyLines["root.event.e3.filename"];
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputFile2";

                    //get input file suffix number
                    if (Response.BodyLines.ContainsKey("root.event.e3.suffix"))
                    {
                        // Parsed as a byte in the 0 to 255 range, like InputSuffix.
                        opts.InputSuffix2 = Convert.ToByte((string)Response.BodyLines["root.event.e3.suffix"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputSuffix2";

                    //get input maximum number of file
                    if (Response.BodyLines.ContainsKey("root.event.e3.maxsequencenumber"))
                    {
                        // Parsed as uint; the key is required.
                        opts.InputMaxNubmer2 = Convert.ToUInt32((string)Response.BodyLines["root.event.e3.maxsequencenumber"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputMaxNumber2";

                    //get input pre-event recording time
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a6.pretime"))
                    {
                        // Optional, with no empty-value guard.
                        opts.InputRecordPreTime2 = Convert.ToByte((string)Response.BodyLines["root.event.e3.actions.a6.pretime"]);
                    }

                    //get input record frame interval
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a6.besteffortinterval"))
                    {
                        // Optional signed int.
                        opts.InputRecordFrameInterval2 = Convert.ToInt32((string)Response.BodyLines["root.event.e3.actions.a6.besteffortinterval"]);
                    }

                    // The e3 a5 keys are optional and use the same empty-value guards as e0's a5
                    // keys.
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a5.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e3.actions.a5.enabled"] == "yes")
                            opts.InputPTZEnabled2 = true;
                        else
                            opts.InputPTZEnabled2 = false;
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a5.function")
                        && (string)Response.BodyLines["root.event.e3.actions.a5.function"] != "")
                    {
                        // Parsed as a byte once the value is known to be non-empty.
                        opts.InputPTZFunction2 = Convert.ToByte((string)Response.BodyLines["root.event.e3.actions.a5.function"]);
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a5.functionline")
                        && (string)Response.BodyLines["root.event.e3.actions.a5.functionline"] != "")
                    {
                        // Parsed as uint once the value is known to be non-empty.
                        opts.InputPTZLine2 = Convert.ToUInt32((string)Response.BodyLines["root.event.e3.actions.a5.functionline"]);
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e3.actions.a5.dwelltime")
                        && (string)Response.BodyLines["root.event.e3.actions.a5.dwelltime"] != "")
                    {
                        // Parsed as a byte, so values above 255 fail the read.
                        opts.InputPTZTime2 = Convert.ToByte((string)Response.BodyLines["root.event.e3.actions.a5.dwelltime"]);
                    }

                    //get input enabled
                    if (Response.BodyLines.ContainsKey("root.event.e4.enabled"))
                    {
                        // Event e4 feeds the fields numbered 3 with the same rules as e3.
                        if ((string)Response.BodyLines["root.event.e4.enabled"] == "yes")
                        {
                            opts.InputOn3 = true;
                        }
                        else
                        {
                            opts.InputOn3 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputOn3";

                    //get input out trigger
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a0.enabled"))
                    {
                        // A missing e4 a0 trigger adds "InputOutTrigger3".
                        if ((string)Response.BodyLines["root.event.e4.actions.a0.enabled"] == "yes")
                        {
                            opts.InputOutTrigger3 = true;
                        }
                        else
                        {
                            opts.InputOutTrigger3 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputOutTrigger3";

                    //get input file prefix name
                    if (Response.BodyLines.ContainsKey("root.event.e4.filename"))
                    {
                        // The e4 filename is required and stored raw.
                        opts.InputFile3 = (string)Response.BodyLines["root.event.e4.filename"];
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputFile3";

                    //get input file suffix number
                    if (Response.BodyLines.ContainsKey("root.event.e4.suffix"))
                    {
                        // Parsed as a byte; the key is required.
                        opts.InputSuffix3 = Convert.ToByte((string)Response.BodyLines["root.event.e4.suffix"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputSuffix3";

                    //get input maximum number of file
                    if (Response.BodyLines.ContainsKey("root.event.e4.maxsequencenumber"))
                    {
                        // Parsed as uint; the key is required.
                        opts.InputMaxNubmer3 = Convert.ToUInt32((string)Response.BodyLines["root.event.e4.maxsequencenumber"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputMaxNumber3";

                    //get input pre-event recording time
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a6.pretime"))
                    {
                        // Optional pretime, with no empty guard.
                        opts.InputRecordPreTime3 = Convert.ToByte((string)Response.BodyLines["root.event.e4.actions.a6.pretime"]);
                    }

                    //get input record frame interval
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a6.besteffortinterval"))
                    {
                        // Optional signed int interval.
                        opts.InputRecordFrameInterval3 = Convert.ToInt32((string)Response.BodyLines["root.event.e4.actions.a6.besteffortinterval"]);
                    }

                    // The e4 a5 keys are optional and guarded against empty values.
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a5.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e4.actions.a5.enabled"] == "yes")
                            opts.InputPTZEnabled3 = true;
                        else
                            opts.InputPTZEnabled3 = false;
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a5.function")
                        && (string)Response.BodyLines["root.event.e4.actions.a5.function"] != "")
                    {
                        // Parsed as a byte when non-empty.
                        opts.InputPTZFunction3 = Convert.ToByte((string)Response.BodyLines["root.event.e4.actions.a5.function"]);
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a5.functionline")
                        && (string)Response.BodyLines["root.event.e4.actions.a5.functionline"] != "")
                    {
                        // Parsed as uint when non-empty.
                        opts.InputPTZLine3 = Convert.ToUInt32((string)Response.BodyLines["root.event.e4.actions.a5.functionline"]);
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e4.actions.a5.dwelltime")
                        && (string)Response.BodyLines["root.event.e4.actions.a5.dwelltime"] != "")
                    {
                        // Parsed as a byte when non-empty; values above 255 fail.
                        opts.InputPTZTime3 = Convert.ToByte((string)Response.BodyLines["root.event.e4.actions.a5.dwelltime"]);
                    }

                    //get input enabled
                    if (Response.BodyLines.ContainsKey("root.event.e5.enabled"))
                    {
                        // Event e5 feeds the fields numbered 4 with the same rules as e3.
                        if ((string)Response.BodyLines["root.event.e5.enabled"] == "yes")
                        {
                            opts.InputOn4 = true;
                        }
                        else
                        {
                            opts.InputOn4 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputOn4";

                    //get input out trigger
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a0.enabled"))
                    {
                        // The e5 a0 trigger is required. If it is absent, the label added to
                        // errPath is "InputOutTrigger5".
                        if ((string)Response.BodyLines["root.event.e5.actions.a0.enabled"] == "yes")
                        {
                            opts.InputOutTrigger4 = true;
                        }
                        else
                        {
                            opts.InputOutTrigger4 = false;
                        }
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputOutTrigger5";

                    //get input file prefix name
                    if (Response.BodyLines.ContainsKey("root.event.e5.filename"))
                    {
                        // The e5 filename is required and stored raw.
                        opts.InputFile4 = (string)Response.BodyLines["root.event.e5.filename"];
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputFile4";

                    //get input file suffix number
                    if (Response.BodyLines.ContainsKey("root.event.e5.suffix"))
                    {
                        // Parsed as a byte; the key is required.
                        opts.InputSuffix4 = Convert.ToByte((string)Response.BodyLines["root.event.e5.suffix"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputSuffix4";

                    //get input maximum number of file
                    if (Response.BodyLines.ContainsKey("root.event.e5.maxsequencenumber"))
                    {
                        // Parsed as uint; the key is required.
                        opts.InputMaxNubmer4 = Convert.ToUInt32((string)Response.BodyLines["root.event.e5.maxsequencenumber"]);
                    }
                    else
                        errPath += (errPath.Length == 0 ? "" : ", ") + "InputMaxNumber4";

                    //get input pre-event recording time
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a6.pretime"))
                    {
                        // Optional pretime, with no empty guard.
                        opts.InputRecordPreTime4 = Convert.ToByte((string)Response.BodyLines["root.event.e5.actions.a6.pretime"]);
                    }

                    //get input record frame interval
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a6.besteffortinterval"))
                    {
                        // Optional signed int interval.
                        opts.InputRecordFrameInterval4 = Convert.ToInt32((string)Response.BodyLines["root.event.e5.actions.a6.besteffortinterval"]);
                    }


                    // The e5 a5 keys are optional and guarded against empty values.
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a5.enabled"))
                    {
                        if ((string)Response.BodyLines["root.event.e5.actions.a5.enabled"] == "yes")
                            opts.InputPTZEnabled4 = true;
                        else
                            opts.InputPTZEnabled4 = false;
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a5.function")
                        && (string)Response.BodyLines["root.event.e5.actions.a5.function"] != "")
                    {
                        // Parsed as a byte when non-empty.
                        opts.InputPTZFunction4 = Convert.ToByte((string)Response.BodyLines["root.event.e5.actions.a5.function"]);
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a5.functionline")
                        && (string)Response.BodyLines["root.event.e5.actions.a5.functionline"] != "")
                    {
                        // Parsed as uint when non-empty.
                        opts.InputPTZLine4 = Convert.ToUInt32((string)Response.BodyLines["root.event.e5.actions.a5.functionline"]);
                    }
                    if (Response.BodyLines.ContainsKey("root.event.e5.actions.a5.dwelltime")
                        && (string)Response.BodyLines["root.event.e5.actions.a5.dwelltime"] != "")
                    {
                        // Parsed as a byte when non-empty; values above 255 fail.
                        opts.InputPTZTime4 = Convert.ToByte((string)Response.BodyLines["root.event.e5.actions.a5.dwelltime"]);
                    }
                    #endregion
                }
            }
            catch (ThreadAbortException ex)
            {
                // A thread abort is rethrown directly, so it is never reported as a reception
                // failure.
                throw ex;
            }
            catch (Exception exp)
            {
                // Any request, cast or Convert failure discards the partly filled opts and reports
                // the error under the "GetEventConfig" label.
                throw new CameraParamsReceptionException(_conString, "GetEventConfig", exp, "");
            }
            finally
            {
                // Runs on every path once the request exists, aborting it even after a successful
                // read.
                if (request != null)
                    request.Abort();
            }
            // Returned after the try completes. Fields whose keys were absent, or that belong to
            // the CamModel branch not taken, hold their defaults.
            return opts;
        }
        #endregion
    }

}
