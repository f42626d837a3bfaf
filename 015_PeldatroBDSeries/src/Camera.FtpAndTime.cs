/*
 * Reads and writes a camera's FTP upload events and its time settings over HTTP, by calling CGI
 * scripts at the ip and port held in _conString. Each getter sends a list request (two for time),
 * looks up flat dotted keys in CameraResponse.BodyLines and copies found values into a new options
 * object. It collects the names of missing keys in wrongFields and throws them as a
 * CameraParamsReceptionException once the request has been ended. Each setter builds one update
 * query from an options object and sends it; the reply is wrapped in a CameraResponse, but none of
 * its lines are read. The check CamModel == BD75_5 switches between a motion event at E1 and three
 * more input events at E3 to E5, in reading and in writing alike.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Runtime.Serialization;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;


namespace Peldatro.BDSeries
{
    public partial class Camera : BaseCamera, IJointUseElementProvider, ISerializable
    {
        /// <summary>
        /// Returns both FTP servers (F0 and F1) and the alarm events that upload to them as an
        /// FtpOptions. Any failure is thrown as a CameraParamsReceptionException, so a caller gets
        /// either a filled object or an exception, never a partly filled result.
        /// </summary>
        public FtpOptions GetFTPConfig()
        {
            // Declared outside the try so the finally block can abort it; it stays null if
            // building the request throws.
            HttpWebRequest request = null;
            // Comma-separated names of settings whose keys were absent from the reply. For
            // example, a reply without F0's login and port ends up as "FTPLogin, FTPPort". It is
            // checked only after the finally block has run.
            string wrongFields   = "";

            // Fields whose keys are absent, or are not read for this model, keep whatever value
            // this constructor gave them.
            FtpOptions options = new FtpOptions();
            try
            {
                // The port is appended only when positive: port 8080 adds ":8080" after the ip,
                // and 0 or below adds nothing, so HTTP's default port is used. Both the Event and
                // EventServers groups come back in this one reply, so every lookup below reads the
                // same BodyLines.
                request = HttpSource.GetWebRequest(
                    "http://" + _conString.ip +
                    (_conString.port > 0 ? (":" + _conString.port.ToString()) : "") +
                   "/cgi-bin/admin/param.cgi?action=list&group=Event&group=EventServers",
                    _conString,
                    true,
                    true
                    );

                // Sends the request and gathers the reply lines; the arguments null, 0 and true
                // are passed as they stand. Lookups below use lowercase dotted keys such as
                // root.event.e0.enabled, while SetFTPConfig writes mixed-case names.
                CameraResponse cameraResponse = new CameraResponse(
                    request,
                    null,
                    0,
                    true
                    );

                // Input event E0 counts as on only when the event and both its actions, A1 and A3,
                // are enabled. If any of the three keys is missing, InputAlarm keeps its default
                // and no name is added to wrongFields.
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.enabled") &&
                    cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a1.enabled") &&
                    cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.enabled"))
                {
                    // This is an exact, case-sensitive comparison with "yes". Any other text, such
                    // as "Yes" or "", turns the alarm off. For example, enabled=yes, a1=yes and
                    // a3=no gives false.
                    if (((string)cameraResponse.BodyLines["root.event.e0.enabled"] == "yes") &&
                        ((string)cameraResponse.BodyLines["root.event.e0.actions.a1.enabled"] == "yes") &&
                        ((string)cameraResponse.BodyLines["root.event.e0.actions.a3.enabled"] == "yes"))
                    {
                        options.InputAlarm = true;
                    }
                    else
                    {
                        // Two present keys and one "no" land here, which differs from a missing
                        // key: a missing key leaves the default untouched.
                        options.InputAlarm = false;
                    }
                }
                // Models other than BD75_5 have a motion event at E1. BD75_5 instead reads E3, E4
                // and E5 as InputAlarm2 to InputAlarm4 in the else branch. The same split recurs
                // for servers, capture settings and in SetFTPConfig.
                if (CamModel != BD75_5)
                {

                    // This follows the same three-key rule as E0, but here a missing key is
                    // reported as FTPMotionAlarm.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a1.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.enabled"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e1.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e1.actions.a1.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e1.actions.a3.enabled"] == "yes"))
                        {
                            options.MotionAlarm = true;
                        }
                        else
                        {
                            options.MotionAlarm = false;
                        }
                    }
                    else
                    {
                        // A separator is added only between names: the first missing name goes in
                        // bare, and later ones follow ", ".
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPMotionAlarm";
                    }
                }
                else
                {

                    // E3, E4 and E5 map to InputAlarm2, InputAlarm3 and InputAlarm4 with the same
                    // all-three-enabled rule. Each event with a missing key is reported under its
                    // own name, so all three can appear in one error.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a1.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.enabled"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e3.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e3.actions.a1.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e3.actions.a3.enabled"] == "yes"))
                        {
                            options.InputAlarm2 = true;
                        }
                        else
                        {
                            options.InputAlarm2 = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPInputAlarm2";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a1.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.enabled"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e4.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e4.actions.a1.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e4.actions.a3.enabled"] == "yes"))
                        {
                            options.InputAlarm3 = true;
                        }
                        else
                        {
                            options.InputAlarm3 = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPInputAlarm3";
                    }

                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a1.enabled") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.enabled"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e5.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e5.actions.a1.enabled"] ==
                            "yes") &&
                            ((string)cameraResponse.BodyLines["root.event.e5.actions.a3.enabled"] == "yes"))
                        {
                            options.InputAlarm4 = true;
                        }
                        else
                        {
                            options.InputAlarm4 = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPInputAlarm4";
                    }                    
                }    
                // Server F0 settings follow: address, login, password, upload path, port and
                // passive mode. Each is copied as the raw text from the reply, and each missing
                // key adds its own name.
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f0.address"))
                {
                    options.FTPAddress =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f0.address"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPAddress";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f0.login"))
                {
                    options.FTPLogin =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f0.login"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPLogin";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f0.password"))
                {
                    options.FTPPassword =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f0.password"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPassword";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f0.uploadpath"))
                {
                    options.FTPPath =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f0.uploadpath"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPath";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f0.port"))
                {
                    // Convert.ToUInt16 parses the port text, so "21" gives 21. Text that is not a
                    // number, or lies outside 0 to 65535, throws, and the catch below turns it
                    // into a reception error for the whole call.
                    options.FTPPort =
                        Convert.ToUInt16(cameraResponse.BodyLines["root.eventservers.ftp.f0.port"]);
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPort";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f0.passive"))
                {
                    // Only exactly "yes" means passive; "no" or any other text gives active mode.
                    if ((string)(cameraResponse.BodyLines["root.eventservers.ftp.f0.passive"]) == "yes")
                    {
                        options.FTPPassive = true;
                    }
                    else
                    {
                        options.FTPPassive = false;
                    }
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPassive";
                }
                // Server F1 is read exactly like F0, into the fields ending in 2, and is reported
                // under those names.
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f1.address"))
                {
                    options.FTPAddress2 =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f1.address"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPAddress2";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f1.login"))
                {
                    options.FTPLogin2 =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f1.login"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPLogin2";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f1.password"))
                {
                    options.FTPPassword2 =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f1.password"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPassword2";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f1.uploadpath"))
                {
                    options.FTPPath2 =
                        (string)cameraResponse.BodyLines["root.eventservers.ftp.f1.uploadpath"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPath2";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f1.port"))
                {
                    options.FTPPort2 =
                        Convert.ToUInt16(cameraResponse.BodyLines["root.eventservers.ftp.f1.port"]);
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPort2";
                }
                if (cameraResponse.BodyLines.ContainsKey("root.eventservers.ftp.f1.passive"))
                {
                    if ((string)(cameraResponse.BodyLines["root.eventservers.ftp.f1.passive"]) == "yes")
                    {
                        options.FTPPassive2 = true;
                    }
                    else
                    {
                        options.FTPPassive2 = false;
                    }
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "FTPPassive2";
                }
                // An event's server reads as 0 only when both its A1 and A3 actions name "F0". Any
                // other pair gives 1, so A1=F0 with A3=F1 reads back as F1. Missing keys leave
                // InputServer at its default, with no report.
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a1.server") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.server"))
                {
                    if (((string)cameraResponse.BodyLines["root.event.e0.actions.a1.server"]
                        == "F0") && ((string)cameraResponse.BodyLines["root.event.e0.actions.a3.server"]
                        == "F0"))
                    {
                        options.InputServer = 0;
                    }
                    else
                    {
                        options.InputServer = 1;
                    }
                }
                // The motion server is read only for models other than BD75_5, matching the split
                // at the alarm flags above.
                if (CamModel != BD75_5)
                {

                    // Missing motion-server keys are reported as MotionServer, unlike the input
                    // servers, which stay silent.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a1.server") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.server"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e1.actions.a1.server"]
                            == "F0") && ((string)cameraResponse.BodyLines["root.event.e1.actions.a3.server"]
                            == "F0"))
                        {
                            options.MotionServer = 0;
                        }
                        else
                        {
                            options.MotionServer = 1;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "MotionServer";
                    }
                }
                else
                {
                    // For BD75_5, the servers of E3, E4 and E5 use the same F0 rule. Missing keys
                    // leave InputServer2 to InputServer4 at their defaults without a report.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a1.server") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.server"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e3.actions.a1.server"]
                            == "F0") && ((string)cameraResponse.BodyLines["root.event.e3.actions.a3.server"]
                            == "F0"))
                        {
                            options.InputServer2 = 0;
                        }
                        else
                        {
                            options.InputServer2 = 1;
                        }
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a1.server") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.server"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e4.actions.a1.server"]
                            == "F0") && ((string)cameraResponse.BodyLines["root.event.e4.actions.a3.server"]
                            == "F0"))
                        {
                            options.InputServer3 = 0;
                        }
                        else
                        {
                            options.InputServer3 = 1;
                        }
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a1.server") &&
                        cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.server"))
                    {
                        if (((string)cameraResponse.BodyLines["root.event.e5.actions.a1.server"]
                            == "F0") && ((string)cameraResponse.BodyLines["root.event.e5.actions.a3.server"]
                            == "F0"))
                        {
                            options.InputServer4 = 0;
                        }
                        else
                        {
                            options.InputServer4 = 1;
                        }
                    }
                }
                // The capture settings of E0's A3 action are all optional: each missing key is
                // skipped silently.
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.includebesteffort"))
                {
                    if ((string)(cameraResponse.BodyLines["root.event.e0.actions.a3.includebesteffort"]) == "yes")
                    {
                        options.InputBestEffort = true;
                    }
                    else
                    {
                        options.InputBestEffort = false;
                    }
                }
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.preframe"))
                {
                    // An empty preframe is skipped, because Convert.ToByte throws a
                    // FormatException on "", which would fail the whole call. A present value
                    // above 255 still throws an OverflowException.
                    if ((string)(cameraResponse.BodyLines["root.event.e0.actions.a3.preframe"]) != "")
                    {
                        options.InputPreFrame =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e0.actions.a3.preframe"]);
                    }
                }
                // Postframe has no empty-text check, so its text must be a number from 0 to 255.
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.postframe"))
                {
                    options.InputPostFrame =
                        Convert.ToByte(cameraResponse.BodyLines["root.event.e0.actions.a3.postframe"]);
                }
                // The duration is read as an Int32, while the interval is read as a byte (0 to
                // 255). Out-of-range text throws and is wrapped by the catch below.
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.besteffortduration"))
                {
                    options.InputEffortDuration =
                        Convert.ToInt32(cameraResponse.BodyLines["root.event.e0.actions.a3.besteffortduration"]);
                }
                if (cameraResponse.BodyLines.ContainsKey("root.event.e0.actions.a3.besteffortinterval"))
                {
                    options.InputEffortInterval =
                        Convert.ToByte(cameraResponse.BodyLines["root.event.e0.actions.a3.besteffortinterval"]);
                }

                // For BD75_5, the A3 capture settings of E3 to E5 are read into the fields
                // numbered 2 to 4. Other models read E1's settings into the Motion fields. Unlike
                // E0, each missing key in both branches is reported by name.
                if (CamModel == BD75_5 ) {
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.includebesteffort"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e3.actions.a3.includebesteffort"])
                            == "yes")
                        {
                            options.InputBestEffort2 = true;
                        }
                        else
                        {
                            options.InputBestEffort2 = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputBestEffort2";
                    }
                    // An empty preframe is skipped without a report; only a missing key adds
                    // InputPreFrame2.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.preframe"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e3.actions.a3.preframe"]) != "")
                        {
                            options.InputPreFrame2 =
                                Convert.ToByte(cameraResponse.BodyLines["root.event.e3.actions.a3.preframe"]);
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputPreFrame2";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.postframe"))
                    {
                        options.InputPostFrame2 =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e3.actions.a3.postframe"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputPostFrame2";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.besteffortduration"))
                    {
                        options.InputEffortDuration2 =
                            Convert.ToInt32(cameraResponse.BodyLines["root.event.e3.actions.a3.besteffortduration"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputEffortDuration2";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e3.actions.a3.besteffortinterval"))
                    {
                        options.InputEffortInterval2 =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e3.actions.a3.besteffortinterval"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputEffortInterval2";
                    }
                    // E4 fills the fields numbered 3 and E5 those numbered 4, each by the same
                    // steps as E3.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.includebesteffort"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e4.actions.a3.includebesteffort"])
                            == "yes")
                        {
                            options.InputBestEffort3 = true;
                        }
                        else
                        {
                            options.InputBestEffort3 = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputBestEffort3";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.preframe"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e4.actions.a3.preframe"]) != "")
                        {
                            options.InputPreFrame3 =
                                Convert.ToByte(cameraResponse.BodyLines["root.event.e4.actions.a3.preframe"]);
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputPreFrame3";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.postframe"))
                    {
                        options.InputPostFrame3 =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e4.actions.a3.postframe"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputPostFrame3";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.besteffortduration"))
                    {
                        options.InputEffortDuration3 =
                            Convert.ToInt32(cameraResponse.BodyLines["root.event.e4.actions.a3.besteffortduration"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputEffortDuration3";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e4.actions.a3.besteffortinterval"))
                    {
                        options.InputEffortInterval3 =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e4.actions.a3.besteffortinterval"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputEffortInterval3";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.includebesteffort"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e5.actions.a3.includebesteffort"])
                            == "yes")
                        {
                            options.InputBestEffort4 = true;
                        }
                        else
                        {
                            options.InputBestEffort4 = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputBestEffort4";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.preframe"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e5.actions.a3.preframe"]) != "")
                        {
                            options.InputPreFrame4 =
                                Convert.ToByte(cameraResponse.BodyLines["root.event.e5.actions.a3.preframe"]);
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputPreFrame4";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.postframe"))
                    {
                        options.InputPostFrame4 =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e5.actions.a3.postframe"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputPostFrame4";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.besteffortduration"))
                    {
                        options.InputEffortDuration4 =
                            Convert.ToInt32(cameraResponse.BodyLines["root.event.e5.actions.a3.besteffortduration"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputEffortDuration4";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e5.actions.a3.besteffortinterval"))
                    {
                        options.InputEffortInterval4 =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e5.actions.a3.besteffortinterval"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "InputEffortInterval4";
                    }
                }
                else
                {
                    // The E1 capture settings feed the Motion fields, with each missing key
                    // reported.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.includebesteffort"))
                    {
                        if ((string)(cameraResponse.BodyLines["root.event.e1.actions.a3.includebesteffort"])
                            == "yes")
                        {
                            options.MotionBestEffort = true;
                        }
                        else
                        {
                            options.MotionBestEffort = false;
                        }
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "MotionBestEffort";
                    }
                    // This preframe is converted directly, so an empty or non-numeric value throws
                    // and fails the call.
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.preframe"))
                    {
                        options.MotionPreFrame =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e1.actions.a3.preframe"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "MotionPreFrame";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.postframe"))
                    {
                        options.MotionPostFrame =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e1.actions.a3.postframe"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "MotionPostFrame";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.besteffortduration"))
                    {
                        options.MotionEffortDuration =
                            Convert.ToInt32(cameraResponse.BodyLines["root.event.e1.actions.a3.besteffortduration"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "MotionEffortDuration";
                    }
                    if (cameraResponse.BodyLines.ContainsKey("root.event.e1.actions.a3.besteffortinterval"))
                    {
                        options.MotionEffortInterval =
                            Convert.ToByte(cameraResponse.BodyLines["root.event.e1.actions.a3.besteffortinterval"]);
                    }
                    else
                    {
                        wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "MotionEffortInterval";
                    }
                }
            }
            catch (System.Threading.ThreadAbortException taEx)
            {
                // A thread abort is thrown on as itself rather than wrapped, so it is not reported
                // as a camera parameter error.
                throw taEx;
            }
            catch (Exception ex)
            {
                // Every other failure, whether in the request, the reply or a conversion, becomes
                // one CameraParamsReceptionException that carries the method name and the caught
                // exception.
                throw new CameraParamsReceptionException(_conString, "GetFTPConfig", ex, "");
            }
            finally
            {
                // Ends the request whether the read succeeded or threw. request is null only when
                // the exception came before GetWebRequest returned.
                if (request != null)
                {
                    request.Abort();
                }
            }
            // This is reached only when nothing threw. Even one missing field fails the whole
            // call, and the partly filled options object is dropped.
            if (wrongFields.Length > 0)
            {
                throw new CameraParamsReceptionException(_conString, wrongFields, "");
            }
            return options;
        }


        /// <summary>
        /// Writes both FTP servers and the event settings in a single update request built from
        /// options. It returns HHERR_NOERR when no exception escapes, and turns other failures into
        /// a CameraParamsSetException.
        /// </summary>
        public HHERR_CODE SetFTPConfig(FtpOptions options)
        {
            HttpWebRequest request = null;

            try
            {
                // Text fields pass through EscapeQueryValue before going into the query, while
                // numbers go in via ToString() and flags as "yes" or "no". One flag drives an
                // event's three enabled keys, the same triple GetFTPConfig checks: InputAlarm true
                // writes yes to E0, E0.A1 and E0.A3. InputServer 0 writes F0 to both actions, and
                // any other value writes F1.
                string uri =
                    "http://" + _conString.ip +
                    (_conString.port > 0 ? (":" + _conString.port.ToString()) : "") +
                     "/cgi-bin/admin/param.cgi?action=update&EventServers.FTP.F0.Address=" +
                    EscapeQueryValue(options.FTPAddress) + "&EventServers.FTP.F0.Login=" +
                    EscapeQueryValue(options.FTPLogin) + "&EventServers.FTP.F0.Password=" +
                    EscapeQueryValue(options.FTPPassword) + "&EventServers.FTP.F0.UploadPath=" +
                    EscapeQueryValue(options.FTPPath) + "&EventServers.FTP.F0.Port=" +
                    options.FTPPort.ToString() +
                    "&EventServers.FTP.F0.Passive=" +
                    (options.FTPPassive ? "yes" : "no") +
                    "&EventServers.FTP.F1.Address=" + 
                    EscapeQueryValue(options.FTPAddress2) + "&EventServers.FTP.F1.Login=" +
                    EscapeQueryValue(options.FTPLogin2) + "&EventServers.FTP.F1.Password=" +
                    EscapeQueryValue(options.FTPPassword2) + "&EventServers.FTP.F1.UploadPath=" +
                    EscapeQueryValue(options.FTPPath2) + "&EventServers.FTP.F1.Port=" +
                    options.FTPPort2.ToString() +
                    "&Event.E0.Enabled=" + (options.InputAlarm ? "yes" : "no") +
                    "&Event.E0.Actions.A1.Enabled=" + (options.InputAlarm ? "yes" : "no") +
                    "&Event.E0.Actions.A3.Enabled=" + (options.InputAlarm ? "yes" : "no") +
                    "&Event.E0.Actions.A3.PreFrame=" +
                    options.InputPreFrame.ToString() +
                    "&Event.E0.Actions.A3.PostFrame=" +
                    options.InputPostFrame.ToString() +
                    "&Event.E0.Actions.A3.BestEffortDuration=" +
                    options.InputEffortDuration.ToString() +
                    "&Event.E0.Actions.A3.BestEffortInterval=" +
                    options.InputEffortInterval.ToString() +
                    "&Event.E0.Actions.A3.IncludeBestEffort=" +
                    (options.InputBestEffort ? "yes" : "no") +
                    "&Event.E0.Actions.A1.Server=" +
                    (options.InputServer == 0 ? "F0" : "F1") +
                    "&Event.E0.Actions.A3.Server=" +
                    (options.InputServer == 0 ? "F0" : "F1") +
                    "&EventServers.FTP.F1.Passive=" +
                    (options.FTPPassive2 ? "yes" : "no");
                // Models other than BD75_5 get the E1 motion settings appended, while BD75_5 gets
                // E3 to E5 instead. This mirrors the split GetFTPConfig reads, so a value read
                // back can be written back to the same keys.
                if (CamModel != BD75_5)
                {
                    // MotionServer 0 sends F0 to both E1 actions; any other value, for example 2,
                    // sends F1, just as 1 does.
                    uri +=
                        "&Event.E1.Actions.A3.PreFrame=" +
                        options.MotionPreFrame.ToString() +
                        "&Event.E1.Actions.A3.PostFrame=" +
                        options.MotionPostFrame.ToString() +
                        "&Event.E1.Actions.A3.BestEffortDuration=" +
                        options.MotionEffortDuration.ToString() +
                        "&Event.E1.Actions.A3.BestEffortInterval=" +
                        options.MotionEffortInterval.ToString() +
                        "&Event.E1.Actions.A3.IncludeBestEffort=" +
                        (options.MotionBestEffort ? "yes" : "no") +
                        "&Event.E1.Actions.A1.Server=" +
                        (options.MotionServer == 0 ? "F0" : "F1") +
                        "&Event.E1.Actions.A3.Server=" +
                        (options.MotionServer == 0 ? "F0" : "F1") +
                        "&Event.E1.Enabled=" + (options.MotionAlarm ? "yes" : "no") +
                        "&Event.E1.Actions.A1.Enabled=" + (options.MotionAlarm ? "yes" : "no") +
                        "&Event.E1.Actions.A3.Enabled=" + (options.MotionAlarm ? "yes" : "no");
                }
                else
                {
                    // On BD75_5, E3 to E5 take their enabled flags on the event and on the
                    // actions, as E0 and E1 do.
                    uri +=
                        "&Event.E3.Actions.A3.PreFrame=" +
                        options.InputPreFrame2.ToString() +
                        "&Event.E3.Actions.A3.PostFrame=" +
                        options.InputPostFrame2.ToString() +
                        "&Event.E3.Actions.A3.BestEffortDuration=" +
                        options.InputEffortDuration2.ToString() +
                        "&Event.E3.Actions.A3.BestEffortInterval=" +
                        options.InputEffortInterval2.ToString() +
                        "&Event.E3.Actions.A3.IncludeBestEffort=" +
                        (options.InputBestEffort2 ? "yes" : "no") +
                        "&Event.E4.Actions.A3.PreFrame=" +
                        options.InputPreFrame3.ToString() +
                        "&Event.E4.Actions.A3.PostFrame=" +
                        options.InputPostFrame3.ToString() +
                        "&Event.E4.Actions.A3.BestEffortDuration=" +
                        options.InputEffortDuration3.ToString() +
                        "&Event.E4.Actions.A3.BestEffortInterval=" +
                        options.InputEffortInterval3.ToString() +
                        "&Event.E4.Actions.A3.IncludeBestEffort=" +
                        (options.InputBestEffort3 ? "yes" : "no") +
                        "&Event.E5.Actions.A3.PreFrame=" +
                        options.InputPreFrame4.ToString() +
                        "&Event.E5.Actions.A3.PostFrame=" +
                        options.InputPostFrame4.ToString() +
                        "&Event.E5.Actions.A3.BestEffortDuration=" +
                        options.InputEffortDuration4.ToString() +
                        "&Event.E5.Actions.A3.BestEffortInterval=" +
                        options.InputEffortInterval4.ToString() +
                        "&Event.E5.Actions.A3.IncludeBestEffort=" +
                        (options.InputBestEffort4 ? "yes" : "no") +
                        "&Event.E3.Enabled=" + (options.InputAlarm2 ? "yes" : "no") +
                        "&Event.E3.Actions.A1.Enabled=" + (options.InputAlarm2 ? "yes" : "no") +
                        "&Event.E3.Actions.A3.Enabled=" + (options.InputAlarm2 ? "yes" : "no") +
                        "&Event.E3.Actions.A1.Server=" +
                        (options.InputServer2 == 0 ? "F0" : "F1") +
                        "&Event.E3.Actions.A3.Server=" +
                        (options.InputServer2 == 0 ? "F0" : "F1") +
                        "&Event.E4.Enabled=" + (options.InputAlarm3 ? "yes" : "no") +
                        "&Event.E4.Actions.A1.Enabled=" + (options.InputAlarm3 ? "yes" : "no") +
                        "&Event.E4.Actions.A3.Enabled=" + (options.InputAlarm3 ? "yes" : "no") +
                        "&Event.E4.Actions.A1.Server=" +
                        (options.InputServer3 == 0 ? "F0" : "F1") +
                        "&Event.E4.Actions.A3.Server=" +
                        (options.InputServer3 == 0 ? "F0" : "F1") +
                        "&Event.E5.Enabled=" + (options.InputAlarm4 ? "yes" : "no") +
                        "&Event.E5.Actions.A1.Enabled=" + (options.InputAlarm4 ? "yes" : "no") +
                        "&Event.E5.Actions.A3.Enabled=" + (options.InputAlarm4 ? "yes" : "no") +
                        "&Event.E5.Actions.A1.Server=" +
                        (options.InputServer4 == 0 ? "F0" : "F1") +
                        "&Event.E5.Actions.A3.Server=" +
                        (options.InputServer4 == 0 ? "F0" : "F1");
                }

                // Sending this one URI applies every change at once. The reply is wrapped in a
                // CameraResponse, but no line of it is checked, so a failure shows only as an
                // exception from these two calls.
                request = HttpSource.GetWebRequest(uri, _conString, true, true);
                CameraResponse cameraResponse = new CameraResponse(
                    request,
                    null,
                    0,
                    true
                    );
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Any failure other than a thread abort is wrapped with the method name. A thread
                // abort is caught by the empty block above and is not wrapped.
                throw new CameraParamsSetException(conString, "SetFTPConfig", ex);
            }
            finally
            {
                if (request != null)
                {
                    // Ends the request on success and on failure alike, as the getter does.
                    request.Abort();
                }
            }

            // Every path that ends without an exception returns this code; no other HHERR_CODE
            // value comes from this method.
            return HHERR_CODE.HHERR_NOERR;
        }


        /// <summary>
        /// Reads the Time group and the camera's current clock with two requests, and returns both
        /// as TimeOptions. Missing fields are collected across both requests and thrown together
        /// after the finally block, as in GetFTPConfig.
        /// </summary>
        public TimeOptions GetTimeConfig()
        {
            HttpWebRequest request = null;
            // This collects names of missing settings from both requests, so one error can list,
            // for example, "NTPServer, DateTime".
            string wrongFields = "";

            TimeOptions timeOptions = new TimeOptions();

            try
            {
                // The first request lists the Time group, using the same port rule as
                // GetFTPConfig.
                request = HttpSource.GetWebRequest(
                    "http://" + _conString.ip +
                    (_conString.port > 0 ? (":" + _conString.port.ToString()) : "") +
                    "/cgi-bin/admin/param.cgi?action=list&group=Time",
                    _conString,
                    true,
                    true
                    );

                CameraResponse cameraResponse = new CameraResponse(
                    request,
                    null,
                    0,
                    true
                    );



                // The sync source, time zone, NTP server and update interval are copied as raw
                // strings, with no parsing. Each is reported by name when its key is missing.
                if (cameraResponse.BodyLines.ContainsKey("root.time.synsource"))
                {
                    timeOptions.SyncSource =
                        (string)cameraResponse.BodyLines["root.time.synsource"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "SyncSource";
                }

                if (cameraResponse.BodyLines.ContainsKey("root.time.timezone"))
                {
                    timeOptions.TimeZone =
                        (string)cameraResponse.BodyLines["root.time.timezone"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "TimeZone";
                }

                if (cameraResponse.BodyLines.ContainsKey("root.time.ntp.server"))
                {
                    timeOptions.NTPServer =
                        (string)cameraResponse.BodyLines["root.time.ntp.server"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "NTPServer";
                }

                if (cameraResponse.BodyLines.ContainsKey("root.time.ntp.update"))
                {
                    timeOptions.UpdateInterval =
                        (string)cameraResponse.BodyLines["root.time.ntp.update"];
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "UpdateInterval";
                }




                // The second request reads the current date and time. Because request is
                // reassigned, the finally block below aborts only this second request.
                request = HttpSource.GetWebRequest(
                    "http://" + _conString.ip +
                    (_conString.port > 0 ? (":" + _conString.port.ToString()) : "") +
                    "/cgi-bin/admin/date.cgi?action=get",
                    _conString,
                    true,
                    true
                    );

                // cameraResponse is replaced too, so the Time group lines above are no longer
                // reachable after this point.
                cameraResponse = new CameraResponse(
                    request,
                    null,
                    0,
                    true
                    );



                // The date script's answer is taken from the keys of BodyLines, not from a value.
                // A reply with no keys at all is reported as DateTime.
                if (cameraResponse.BodyLines.Keys.Count != 0)
                {
                    // A one-slot array receives the first key, which is expected to hold the time
                    // text.
                    object[] bodylines = new object[1];
                    cameraResponse.BodyLines.Keys.CopyTo(bodylines, 0);
                    string sysTime = (string)bodylines[0];

                    DateTime datetime;
                    // The format expects an English month abbreviation, a day without a leading
                    // zero, a four-digit year and 24-hour time. When parsing fails, datetime holds
                    // default(DateTime), that is DateTime.MinValue, and no field is reported.
                    DateTime.TryParseExact(
                        sysTime,
                        "MMM d, yyyy HH:mm:ss",
                        new CultureInfo("en-US"),
                        DateTimeStyles.None,
                        out datetime
                        );
                    // This stores the parsed time, or DateTime.MinValue if the text did not match
                    // the format.
                    timeOptions.SysTime = datetime;
                }
                else
                {
                    wrongFields += (wrongFields.Length == 0 ? "" : ", ") + "DateTime";
                }
            }
            catch (System.Threading.ThreadAbortException taEx)
            {
                // A thread abort is passed on unwrapped; every other exception is wrapped below.
                throw taEx;
            }
            catch (Exception ex)
            {
                throw new CameraParamsReceptionException(_conString, "GetTimeConfig", ex, "");
            }
            finally
            {
                if (request != null)
                {
                    // This aborts the date request. The Time group request was replaced before
                    // this point.
                    request.Abort();
                }
            }

            // As in GetFTPConfig, any missing field fails the call after both requests have run.
            if (wrongFields.Length > 0)
            {
                throw new CameraParamsReceptionException(_conString, wrongFields, "");
            }

            return timeOptions;
        }


        /// <summary>
        /// Writes the sync source, time zone, NTP server and interval in one update. When
        /// SyncSource is exactly "PC" or "None", it also sets the clock through SetDateTime. Other
        /// sources leave the clock alone here.
        /// </summary>
        public HHERR_CODE SetTimeConfig(TimeOptions options)
        {
            HttpWebRequest request = null;

            try
            {
                // With "PC", the clock is set before the settings update, and with "None", after
                // it. The comparison is exact, so "pc" matches neither.
                if (options.SyncSource == "PC")
                {
                    this.SetDateTime(options.SysTime);                    
                }

                // Only TimeZone is escaped, and only for '+', because query decoding reads a
                // literal '+' as a space; "GMT+1" is sent as "GMT%2B1". SyncSource, NTPServer and
                // UpdateInterval go in as given.
                request = HttpSource.GetWebRequest(
                    "http://" + _conString.ip +
                    (_conString.port > 0 ? (":" + _conString.port.ToString()) : "") +
                "/cgi-bin/admin/param.cgi?action=update&Time.SynSource=" + options.SyncSource + "&Time.TimeZone=" +
                options.TimeZone.Replace("+", "%2B") + "&Time.NTP.Server=" +
                options.NTPServer + "&Time.NTP.Update=" + options.UpdateInterval,
                    _conString,
                    true,
                    true
                    );

                // The reply is not inspected; an error shows only as an exception from this call
                // or from GetWebRequest.
                CameraResponse cameraResponse = new CameraResponse(
                    request,
                    null,
                    0,
                    true
                    );

                if (options.SyncSource == "None")
                {
                    // For "None", the clock is written only after the new sync source has been
                    // sent.
                    this.SetDateTime(options.SysTime);
                }
            }
            catch (System.Threading.ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Failures from SetDateTime land here too, since both calls sit inside this try
                // block.
                throw new CameraParamsSetException(conString, "SetTimeConfig", ex);
            }
            finally
            {
                if (request != null)
                {
                    request.Abort();
                }
            }

            // Every path that ends without an exception returns this code.
            return HHERR_CODE.HHERR_NOERR;
        }
    }
}
