/*
 * Reads and writes a BD-series camera's e-mail notification settings through its HTTP parameter
 * CGI. GetMailConfig sends one "list" request for the SMTP and Event groups and copies the keys of
 * the parsed reply into a MailOptions. SetMailConfig does the reverse, packing a MailOptions into
 * a single "update" request. Both methods branch on CamModel: BD75_5 units treat events E3–E5 as
 * extra alarm inputs, and other models treat E1 as the motion alarm. Both take the camera address
 * and port from the shared _conString, and each failure is reported as a camera exception rather
 * than returned.
 */
using System;
using System.Threading;
using Peldatro.Camera;
using VideoSource;
using Peldatro.WebSourceView;
using System.Runtime.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using System.Net;

namespace Peldatro.BDSeries
{
	/// <summary>
	/// Камера семейства BD
	/// </summary>
	public partial class Camera : BaseCamera, IJointUseElementProvider, ISerializable
	{
        #region Mail functions

        /// <summary>
        /// Sends one request for the SMTP and Event parameter groups and fills a MailOptions from
        /// the key/value lines of the reply. It does not stop at the first absent key. It records
        /// the name of each expected key that is missing and keeps going, then throws one
        /// CameraParamsReceptionException listing all of them. A caller therefore receives an
        /// object only when every key the model needs was found. A transport failure or a failed
        /// number conversion is wrapped in a CameraParamsReceptionException instead.
        /// </summary>
        public MailOptions GetMailConfig()
        {
            // Any field whose key is absent, or whose value is skipped below, keeps the value the
            // MailOptions constructor gave it.
            MailOptions mailOpt = new MailOptions();
            // Declared outside the try block so that the catch can abort a request that was
            // created before the failure.
            HttpWebRequest request = null;
            // Collects the names of missing parameters as a comma-separated list. An empty string
            // after parsing means nothing required was missing.
            String errList = "";

            try
            {
                // When the port is greater than zero it is added after a colon, so port 8080 gives
                // host part ip + ":8080". With 0 or a negative value no colon is written and the
                // HTTP default port 80 applies. Repeating the group parameter asks for both the
                // SMTP and the Event groups in a single round trip.
                request = Peldatro.WebSourceView.HttpSource.GetWebRequest
                    ("http://"
                    + _conString.ip
                    + (_conString.port > 0 ? ":" + _conString.port.ToString() : "")
                    + "/cgi-bin/admin/param.cgi?action=list&group=SMTP&group=Event",
                    _conString, true, true);
                // Every lookup below goes through the BodyLines dictionary of this response, using
                // lowercase dotted names that begin with "root.". Values are cast to string before
                // they are compared.
                CameraResponse response = new CameraResponse(request, null, 0, true);

                // The first input alarm counts as set up only when the event and both its actions
                // (A2 and A4) exist. If any of the three keys is absent, InputAlarm keeps its
                // default, and unlike the later events no error name is recorded.
                if (response.BodyLines.ContainsKey("root.event.e0.enabled")
                    && response.BodyLines.ContainsKey("root.event.e0.actions.a2.enabled")
                    && response.BodyLines.ContainsKey("root.event.e0.actions.a4.enabled"))
                {
                    // All three values must equal "yes" exactly; the comparison is case-sensitive.
                    // For example, enabled=yes, a2=yes, a4=no gives false, and "Yes" would also
                    // give false.
                    if ((string)response.BodyLines["root.event.e0.enabled"] == "yes"
                        && (string)response.BodyLines["root.event.e0.actions.a2.enabled"] == "yes"
                        && (string)response.BodyLines["root.event.e0.actions.a4.enabled"] == "yes")
                    {
                        mailOpt.InputAlarm = true;
                    }
                    else
                    {
                        mailOpt.InputAlarm = false;
                    }
                }

                // Only BD4070 reads the first input's frame counts at this point, and missing keys
                // are not reported. BD75_5 reads the same keys again further down.
                if (CamModel == Camera.BD4070)
                {
                    // An empty preframe value is skipped because Convert.ToByte throws
                    // FormatException on an empty string. In that case the field keeps its
                    // default.
                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.preframe")
                        && (string)response.BodyLines["root.event.e0.actions.a4.preframe"] != "")
                    {
                        // Convert.ToByte accepts only 0–255. A value such as "300" throws
                        // OverflowException, which the outer catch wraps into
                        // CameraParamsReceptionException.
                        mailOpt.InputPreFrame = Convert.ToByte(response.BodyLines["root.event.e0.actions.a4.preframe"]);
                    }

                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.postframe"))
                    {
                        mailOpt.InputPostFrame = Convert.ToByte(response.BodyLines["root.event.e0.actions.a4.postframe"]);
                    }
                }

                // Models other than BD75_5 read event E1 as the motion alarm. BD75_5 instead reads
                // events E3, E4 and E5 as the second, third and fourth alarm inputs.
                if (CamModel != Camera.BD75_5)
                {
                    // Same three-key rule as for E0, except that a missing key here adds
                    // "MotionAlarm" to the error list.
                    if (response.BodyLines.ContainsKey("root.event.e1.enabled")
                        && response.BodyLines.ContainsKey("root.event.e1.actions.a2.enabled")
                        && response.BodyLines.ContainsKey("root.event.e1.actions.a4.enabled"))
                    {
                        if ((string)response.BodyLines["root.event.e1.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e1.actions.a2.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e1.actions.a4.enabled"] == "yes")
                        {
                            mailOpt.MotionAlarm = true;
                        }
                        else
                        {
                            mailOpt.MotionAlarm = false;
                        }
                    }
                    else
                    {
                        // The separator is added only when the list already has text. So if
                        // "MotionAlarm" is recorded first and the from-address key is missing
                        // later, the list reads "MotionAlarm, FromEmail".
                        errList += (errList.Length == 0 ? "" : ", ") + "MotionAlarm";
                    }
                }
                else
                {
                    // Each of E3, E4 and E5 is on only when its event, A2 and A4 flags are all
                    // "yes". Each missing group adds its own name to the error list.
                    if (response.BodyLines.ContainsKey("root.event.e3.enabled")
                        && response.BodyLines.ContainsKey("root.event.e3.actions.a2.enabled")
                        && response.BodyLines.ContainsKey("root.event.e3.actions.a4.enabled"))
                    {
                        if ((string)response.BodyLines["root.event.e3.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e3.actions.a2.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e3.actions.a4.enabled"] == "yes")
                        {
                            mailOpt.InputAlarm2 = true;
                        }
                        else
                        {
                            mailOpt.InputAlarm2 = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputAlarm2";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e4.enabled")
                        && response.BodyLines.ContainsKey("root.event.e4.actions.a2.enabled")
                        && response.BodyLines.ContainsKey("root.event.e4.actions.a4.enabled"))
                    {
                        if ((string)response.BodyLines["root.event.e4.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e4.actions.a2.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e4.actions.a4.enabled"] == "yes")
                        {
                            mailOpt.InputAlarm3 = true;
                        }
                        else
                        {
                            mailOpt.InputAlarm3 = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputAlarm3";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e5.enabled")
                        && response.BodyLines.ContainsKey("root.event.e5.actions.a2.enabled")
                        && response.BodyLines.ContainsKey("root.event.e5.actions.a4.enabled"))
                    {
                        if ((string)response.BodyLines["root.event.e5.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e5.actions.a2.enabled"] == "yes"
                            && (string)response.BodyLines["root.event.e5.actions.a4.enabled"] == "yes")
                        {
                            mailOpt.InputAlarm4 = true;
                        }
                        else
                        {
                            mailOpt.InputAlarm4 = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputAlarm4";
                    }
                }

                // SMTP values are copied as raw strings without checks, so an empty value present
                // in the reply is accepted as an empty setting.
                if (response.BodyLines.ContainsKey("root.smtp.fromemail"))
                {
                    mailOpt.FromMailAddress = (string)response.BodyLines["root.smtp.fromemail"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "FromEmail";
                }

                if (response.BodyLines.ContainsKey("root.smtp.mailserver1"))
                {
                    mailOpt.MailServer = (string)response.BodyLines["root.smtp.mailserver1"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "MailServer";
                }

                if (response.BodyLines.ContainsKey("root.smtp.mailserver1port"))
                {
                    // Convert.ToUInt16 limits the port to 0–65535. "70000" overflows and is
                    // wrapped by the outer catch, while a missing key only adds "MailPort" to the
                    // list.
                    mailOpt.MailPort = Convert.ToUInt16(response.BodyLines["root.smtp.mailserver1port"]);
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "MailPort";
                }

                if (response.BodyLines.ContainsKey("root.smtp.mailserver1.emailto"))
                {
                    mailOpt.ToMailAddress = (string)response.BodyLines["root.smtp.mailserver1.emailto"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "ToEmail";
                }

                if (response.BodyLines.ContainsKey("root.smtp.authentication.a1.username"))
                {
                    mailOpt.MailLogin = (string)response.BodyLines["root.smtp.authentication.a1.username"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "Login";
                }

                if (response.BodyLines.ContainsKey("root.smtp.authentication.a1.password"))
                {
                    mailOpt.MailPwd = (string)response.BodyLines["root.smtp.authentication.a1.password"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "Password";
                }

                // Missing second-server keys are recorded under the same names as the first
                // server's keys ("MailServer", "MailPort", "ToEmail", "Login", "Password"), so one
                // name can appear twice in the list.
                if (response.BodyLines.ContainsKey("root.smtp.mailserver2"))
                {
                    mailOpt.MailServer2 = (string)response.BodyLines["root.smtp.mailserver2"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "MailServer";
                }

                if (response.BodyLines.ContainsKey("root.smtp.mailserver2port"))
                {
                    mailOpt.MailPort2 = Convert.ToUInt16(response.BodyLines["root.smtp.mailserver2port"]);
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "MailPort";
                }

                if (response.BodyLines.ContainsKey("root.smtp.mailserver2.emailto"))
                {
                    mailOpt.ToMailAddress2 = (string)response.BodyLines["root.smtp.mailserver2.emailto"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "ToEmail";
                }

                if (response.BodyLines.ContainsKey("root.smtp.authentication.a2.username"))
                {
                    mailOpt.MailLogin2 = (string)response.BodyLines["root.smtp.authentication.a2.username"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "Login";
                }

                if (response.BodyLines.ContainsKey("root.smtp.authentication.a2.password"))
                {
                    mailOpt.MailPwd2 = (string)response.BodyLines["root.smtp.authentication.a2.password"];
                }
                else
                {
                    errList += (errList.Length == 0 ? "" : ", ") + "Password";
                }

                // Maps the camera's recipient routing to 1 or 2. The value is 1 only when both A2
                // and A4 send to "E0". Any other combination gives 2, such as "E0" with "E1" or
                // both "E1". If either key is absent the field keeps its default and nothing is
                // recorded.
                if (response.BodyLines.ContainsKey("root.event.e0.actions.a2.emailto")
                    && response.BodyLines.ContainsKey("root.event.e0.actions.a4.emailto"))
                {
                    if ((string)response.BodyLines["root.event.e0.actions.a2.emailto"] == "E0"
                        && (string)response.BodyLines["root.event.e0.actions.a4.emailto"] == "E0")
                    {
                        mailOpt.FirstInputServer = 1;
                    }
                    else
                    {
                        mailOpt.FirstInputServer = 2;
                    }
                }

                // Same rule as above, applied to the second recipient keys (emailto2).
                if (response.BodyLines.ContainsKey("root.event.e0.actions.a2.emailto2")
                    && response.BodyLines.ContainsKey("root.event.e0.actions.a4.emailto2"))
                {
                    if ((string)response.BodyLines["root.event.e0.actions.a2.emailto2"] == "E0"
                        && (string)response.BodyLines["root.event.e0.actions.a4.emailto2"] == "E0")
                    {
                        mailOpt.SecondInputServer = 1;
                    }
                    else
                    {
                        mailOpt.SecondInputServer = 2;
                    }
                }

                // Second model branch, matching the one above. Non-BD75_5 models read motion
                // routing and recording settings from E1, while BD75_5 reads routing for E3–E5 and
                // best-effort settings for E0 and E3–E5.
                if (CamModel != Camera.BD75_5)
                {
                    // A missing routing key for the first motion recipient is reported as
                    // "FirstMotionServer". The emailto2 pair checked next records no error when
                    // absent.
                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a2.emailto")
                        && response.BodyLines.ContainsKey("root.event.e1.actions.a4.emailto"))
                    {
                        if ((string)response.BodyLines["root.event.e1.actions.a2.emailto"] == "E0"
                            && (string)response.BodyLines["root.event.e1.actions.a4.emailto"] == "E0")
                        {
                            mailOpt.FirstMotionServer = 1;
                        }
                        else
                        {
                            mailOpt.FirstMotionServer = 2;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "FirstMotionServer";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a2.emailto2")
                        && response.BodyLines.ContainsKey("root.event.e1.actions.a4.emailto2"))
                    {
                        if ((string)response.BodyLines["root.event.e1.actions.a2.emailto2"] == "E0"
                            && (string)response.BodyLines["root.event.e1.actions.a4.emailto2"] == "E0")
                        {
                            mailOpt.SecondMotionServer = 1;
                        }
                        else
                        {
                            mailOpt.SecondMotionServer = 2;
                        }
                    }

                    // Only the exact value "yes" turns best effort on. "no", an empty string or
                    // any other text gives false. A missing key adds "MotionBestEffort" to the
                    // error list.
                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a4.includebesteffort"))
                    {
                        if ((string)response.BodyLines["root.event.e1.actions.a4.includebesteffort"] == "yes")
                        {
                            mailOpt.MotionBestEffort = true;
                        }
                        else
                        {
                            mailOpt.MotionBestEffort = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "MotionBestEffort";
                    }

                    // Frame counts and the best-effort interval go through Convert.ToByte (0–255),
                    // while the duration below uses Convert.ToInt32. A value out of range in
                    // either throws and is wrapped by the outer catch.
                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a4.preframe"))
                    {
                        mailOpt.MotionPreFrame = Convert.ToByte(response.BodyLines["root.event.e1.actions.a4.preframe"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "MotionPreFrame";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a4.postframe"))
                    {
                        mailOpt.MotionPostFrame = Convert.ToByte(response.BodyLines["root.event.e1.actions.a4.postframe"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "MotionPostFrame";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a4.besteffortduration"))
                    {
                        mailOpt.MotionEffortDuration = Convert.ToInt32(response.BodyLines["root.event.e1.actions.a4.besteffortduration"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "MotionEffortDuration";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e1.actions.a4.besteffortinterval"))
                    {
                        mailOpt.MotionEffortInterval = Convert.ToByte(response.BodyLines["root.event.e1.actions.a4.besteffortinterval"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "MotionEffortInterval";
                    }
                }
                else
                {
                    // Routing for the three extra inputs follows the same "both E0 means 1,
                    // anything else means 2" rule as E0. Here a missing pair is recorded as
                    // FirstInputServer2 to FirstInputServer4.
                    if (response.BodyLines.ContainsKey("root.event.e3.actions.a2.emailto")
                        && response.BodyLines.ContainsKey("root.event.e3.actions.a4.emailto"))
                    {
                        if ((string)response.BodyLines["root.event.e3.actions.a2.emailto"] == "E0"
                            && (string)response.BodyLines["root.event.e3.actions.a4.emailto"] == "E0")
                        {
                            mailOpt.FirstInputServer2 = 1;
                        }
                        else
                        {
                            mailOpt.FirstInputServer2 = 2;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "FirstInputServer2";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e4.actions.a2.emailto")
                        && response.BodyLines.ContainsKey("root.event.e4.actions.a4.emailto"))
                    {
                        if ((string)response.BodyLines["root.event.e4.actions.a2.emailto"] == "E0"
                            && (string)response.BodyLines["root.event.e4.actions.a4.emailto"] == "E0")
                        {
                            mailOpt.FirstInputServer3 = 1;
                        }
                        else
                        {
                            mailOpt.FirstInputServer3 = 2;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "FirstInputServer3";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e5.actions.a2.emailto")
                        && response.BodyLines.ContainsKey("root.event.e5.actions.a4.emailto"))
                    {
                        if ((string)response.BodyLines["root.event.e5.actions.a2.emailto"] == "E0"
                            && (string)response.BodyLines["root.event.e5.actions.a4.emailto"] == "E0")
                        {
                            mailOpt.FirstInputServer4 = 1;
                        }
                        else
                        {
                            mailOpt.FirstInputServer4 = 2;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "FirstInputServer4";
                    }

                    // On BD75_5 the first input's best-effort and frame settings are optional:
                    // absent keys are skipped silently. The matching settings of E3–E5 below are
                    // recorded as errors when absent.
                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.includebesteffort"))
                    {
                        if ((string)response.BodyLines["root.event.e0.actions.a4.includebesteffort"] == "yes")
                        {
                            mailOpt.InputBestEffort = true;
                        }
                        else
                        {
                            mailOpt.InputBestEffort = false;
                        }
                    }

                    // The empty-string guard protects Convert.ToByte from throwing
                    // FormatException. A present but empty preframe leaves InputPreFrame at its
                    // default.
                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.preframe")
                        && (string)response.BodyLines["root.event.e0.actions.a4.preframe"] != "")
                    {
                        mailOpt.InputPreFrame = Convert.ToByte(response.BodyLines["root.event.e0.actions.a4.preframe"]);
                    }

                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.postframe"))
                    {
                        mailOpt.InputPostFrame = Convert.ToByte(response.BodyLines["root.event.e0.actions.a4.postframe"]);
                    }

                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.besteffortduration"))
                    {
                        mailOpt.InputEffortDuration = Convert.ToInt32(response.BodyLines["root.event.e0.actions.a4.besteffortduration"]);
                    }

                    if (response.BodyLines.ContainsKey("root.event.e0.actions.a4.besteffortinterval"))
                    {
                        mailOpt.InputEffortInterval = Convert.ToByte(response.BodyLines["root.event.e0.actions.a4.besteffortinterval"]);
                    }

                    if (response.BodyLines.ContainsKey("root.event.e3.actions.a4.includebesteffort"))
                    {
                        if ((string)response.BodyLines["root.event.e3.actions.a4.includebesteffort"] == "yes")
                        {
                            mailOpt.InputBestEffort2 = true;
                        }
                        else
                        {
                            mailOpt.InputBestEffort2 = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputBestEffort2";
                    }

                    // The two levels separate two cases. A key that is present but empty is
                    // skipped without an error, while an absent key adds "InputPreFrame2". The
                    // same pattern repeats for E4 and E5.
                    if (response.BodyLines.ContainsKey("root.event.e3.actions.a4.preframe"))
                    {
                        if ((string)response.BodyLines["root.event.e3.actions.a4.preframe"] != "")
                        {
                            mailOpt.InputPreFrame2 = Convert.ToByte(response.BodyLines["root.event.e3.actions.a4.preframe"]);
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputPreFrame2";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e3.actions.a4.postframe"))
                    {
                        mailOpt.InputPostFrame2 = Convert.ToByte(response.BodyLines["root.event.e3.actions.a4.postframe"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputPostFrame2";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e3.actions.a4.besteffortduration"))
                    {
                        // Duration is read as a 32-bit integer and the interval after it as a
                        // byte, matching the field types. "256" for the interval overflows and is
                        // wrapped.
                        mailOpt.InputEffortDuration2 = Convert.ToInt32(response.BodyLines["root.event.e3.actions.a4.besteffortduration"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputEffortDuration2";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e3.actions.a4.besteffortinterval"))
                    {
                        mailOpt.InputEffortInterval2 = Convert.ToByte(response.BodyLines["root.event.e3.actions.a4.besteffortinterval"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputEffortInterval2";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e4.actions.a4.includebesteffort"))
                    {
                        if ((string)response.BodyLines["root.event.e4.actions.a4.includebesteffort"] == "yes")
                        {
                            mailOpt.InputBestEffort3 = true;
                        }
                        else
                        {
                            mailOpt.InputBestEffort3 = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputBestEffort3";
                    }

                    // Same present-but-empty versus absent handling as for E3, here for the third
                    // input's preframe.
                    if (response.BodyLines.ContainsKey("root.event.e4.actions.a4.preframe"))
                    {
                        if ((string)response.BodyLines["root.event.e4.actions.a4.preframe"] != "")
                        {
                            mailOpt.InputPreFrame3 = Convert.ToByte(response.BodyLines["root.event.e4.actions.a4.preframe"]);
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputPreFrame3";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e4.actions.a4.postframe"))
                    {
                        mailOpt.InputPostFrame3 = Convert.ToByte(response.BodyLines["root.event.e4.actions.a4.postframe"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputPostFrame3";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e4.actions.a4.besteffortduration"))
                    {
                        mailOpt.InputEffortDuration3 = Convert.ToInt32(response.BodyLines["root.event.e4.actions.a4.besteffortduration"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputEffortDuration3";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e4.actions.a4.besteffortinterval"))
                    {
                        mailOpt.InputEffortInterval3 = Convert.ToByte(response.BodyLines["root.event.e4.actions.a4.besteffortinterval"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputEffortInterval3";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e5.actions.a4.includebesteffort"))
                    {
                        if ((string)response.BodyLines["root.event.e5.actions.a4.includebesteffort"] == "yes")
                        {
                            mailOpt.InputBestEffort4 = true;
                        }
                        else
                        {
                            mailOpt.InputBestEffort4 = false;
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputBestEffort4";
                    }

                    // Same handling again for the fourth input's preframe. E5 is the last event
                    // read, so after this block errList holds every missing name for the model.
                    if (response.BodyLines.ContainsKey("root.event.e5.actions.a4.preframe"))
                    {
                        if ((string)response.BodyLines["root.event.e5.actions.a4.preframe"] != "")
                        {
                            mailOpt.InputPreFrame4 = Convert.ToByte(response.BodyLines["root.event.e5.actions.a4.preframe"]);
                        }
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputPreFrame4";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e5.actions.a4.postframe"))
                    {
                        mailOpt.InputPostFrame4 = Convert.ToByte(response.BodyLines["root.event.e5.actions.a4.postframe"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputPostFrame4";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e5.actions.a4.besteffortduration"))
                    {
                        mailOpt.InputEffortDuration4 = Convert.ToInt32(response.BodyLines["root.event.e5.actions.a4.besteffortduration"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputEffortDuration4";
                    }

                    if (response.BodyLines.ContainsKey("root.event.e5.actions.a4.besteffortinterval"))
                    {
                        mailOpt.InputEffortInterval4 = Convert.ToByte(response.BodyLines["root.event.e5.actions.a4.besteffortinterval"]);
                    }
                    else
                    {
                        errList += (errList.Length == 0 ? "" : ", ") + "InputEffortInterval4";
                    }
                }
            }
            catch (Exception exc)
            {
                // Aborting releases the connection that was created before the failure. A failure
                // in the URL build or in GetWebRequest itself leaves request null, so that case is
                // skipped.
                if (request != null)
                {
                    request.Abort();
                }
                // A ThreadAbortException is not wrapped, so a thread being aborted is not reported
                // as a camera fault. On .NET Framework the runtime raises it again at the end of
                // this catch block anyway.
                if (!(exc is ThreadAbortException))
                {
                    // The original exception is kept as the inner exception. The operation is
                    // labelled "GetSMTPConfig" in the report.
                    throw new CameraParamsReceptionException(_conString, "GetSMTPConfig", exc, "");
                }
            }

            // Runs only when the try block finished without throwing, so a conversion or transport
            // error always takes priority over missing-key reports. A partly filled MailOptions is
            // never returned while any name is listed.
            if (errList.Length > 0)
            {
                throw new CameraParamsReceptionException(_conString, errList, "");
            }

            // Reached only when no exception occurred and every key the model's branches record as
            // required was present. Optional keys that were absent still hold their default
            // values.
            return mailOpt;
        }

        /// <summary>
        /// Writes every setting in a MailOptions back to the camera in a single update request and
        /// returns 0 when the call does not throw. The encoding mirrors GetMailConfig. Routing 1 is
        /// written as "E0" and any other number as "E1", which GetMailConfig reads back as 1 and 2.
        /// The one bool alarm flag sets the Enabled value of the event and of both its actions,
        /// matching the three-way "yes" check on the read side.
        /// </summary>
        public HHERR_CODE SetMailConfig(MailOptions options)
        {
            // Kept outside the try block so that the finally clause can abort it on every path.
            HttpWebRequest request = null;

            try
            {
                // Address, server names, recipients, logins and passwords go through
                // EscapeQueryValue before being placed in the query. Numbers are added with
                // ToString(), and bools become "yes" or "no". For example, MailPort 25 gives
                // "&SMTP.MailServer1port=25", and FirstInputServer 2 gives "E1" for both the A2
                // and A4 recipient. Event E0 is written for every model.
                string postUri = "http://"
                    + _conString.ip
                    + (_conString.port > 0 ? ":" + _conString.port.ToString() : "")
                    + "/cgi-bin/admin/param.cgi?action=update"
                    + "&SMTP.FromEmail=" + EscapeQueryValue(options.FromMailAddress)
                    + "&SMTP.MailServer1=" + EscapeQueryValue(options.MailServer)
                    + "&SMTP.MailServer1port=" + options.MailPort.ToString()
                    + "&SMTP.MailServer1.EmailTo=" + EscapeQueryValue(options.ToMailAddress)
                    + "&SMTP.Authentication.A1.UserName=" + EscapeQueryValue(options.MailLogin)
                    + "&SMTP.Authentication.A1.Password=" + EscapeQueryValue(options.MailPwd)
                    + "&SMTP.MailServer2=" + EscapeQueryValue(options.MailServer2)
                    + "&SMTP.MailServer2port=" + options.MailPort2.ToString()
                    + "&SMTP.MailServer2.EmailTo=" + EscapeQueryValue(options.ToMailAddress2)
                    + "&SMTP.Authentication.A2.UserName=" + EscapeQueryValue(options.MailLogin2)
                    + "&SMTP.Authentication.A2.Password=" + EscapeQueryValue(options.MailPwd2)

                    + "&Event.E0.Actions.A4.PreFrame=" + options.InputPreFrame.ToString()
                    + "&Event.E0.Actions.A4.PostFrame=" + options.InputPostFrame.ToString()
                    + "&Event.E0.Actions.A4.BestEffortDuration=" + options.InputEffortDuration.ToString()
                    + "&Event.E0.Actions.A4.BestEffortInterval=" + options.InputEffortInterval.ToString()
                    + "&Event.E0.Actions.A4.IncludeBestEffort=" + (options.InputBestEffort ? "yes" : "no")
                    + "&Event.E0.Actions.A2.EmailTo=" + (options.FirstInputServer == 1 ? "E0" : "E1")
                    + "&Event.E0.Actions.A4.EmailTo=" + (options.FirstInputServer == 1 ? "E0" : "E1")
                    + "&Event.E0.Enabled=" + (options.InputAlarm ? "yes" : "no")
                    + "&Event.E0.Actions.A2.Enabled=" + (options.InputAlarm ? "yes" : "no")
                    + "&Event.E0.Actions.A4.Enabled=" + (options.InputAlarm ? "yes" : "no")
                    ;

                // Uses the same model split as GetMailConfig, so a value read from one event group
                // is written back to the same group. Non-BD75_5 models get the E1 motion settings,
                // and BD75_5 gets E3–E5 in their place.
                if (CamModel != BD75_5)
                {
                    postUri += "&Event.E1.Actions.A4.PreFrame=" + options.MotionPreFrame.ToString()
                        + "&Event.E1.Actions.A4.PostFrame=" + options.MotionPostFrame.ToString()
                        + "&Event.E1.Actions.A4.BestEffortDuration=" + options.MotionEffortDuration.ToString()
                        + "&Event.E1.Actions.A4.BestEffortInterval=" + options.MotionEffortInterval.ToString()
                        + "&Event.E1.Actions.A4.IncludeBestEffort=" + (options.MotionBestEffort ? "yes" : "no")
                        + "&Event.E1.Actions.A2.EmailTo=" + (options.FirstMotionServer == 1 ? "E0" : "E1")
                        + "&Event.E1.Actions.A4.EmailTo=" + (options.FirstMotionServer == 1 ? "E0" : "E1")
                        + "&Event.E1.Enabled=" + (options.MotionAlarm ? "yes" : "no")
                        + "&Event.E1.Actions.A2.Enabled=" + (options.MotionAlarm ? "yes" : "no")
                        + "&Event.E1.Actions.A4.Enabled=" + (options.MotionAlarm ? "yes" : "no")
                        ;
                }
                else
                {
                    // For each of E3, E4 and E5, the recording settings (frames, best-effort
                    // duration, interval and flag) are added first. Routing and the three Enabled
                    // flags follow for each event in turn. Each input uses its own numbered
                    // MailOptions fields.
                    postUri += "&Event.E3.Actions.A4.PreFrame=" + options.InputPreFrame2.ToString()
                        + "&Event.E3.Actions.A4.PostFrame=" + options.InputPostFrame2.ToString()
                        + "&Event.E3.Actions.A4.BestEffortDuration=" + options.InputEffortDuration2.ToString()
                        + "&Event.E3.Actions.A4.BestEffortInterval=" + options.InputEffortInterval2.ToString()
                        + "&Event.E3.Actions.A4.IncludeBestEffort=" + (options.InputBestEffort2 ? "yes" : "no")

                        + "&Event.E4.Actions.A4.PreFrame=" + options.InputPreFrame3.ToString()
                        + "&Event.E4.Actions.A4.PostFrame=" + options.InputPostFrame3.ToString()
                        + "&Event.E4.Actions.A4.BestEffortDuration=" + options.InputEffortDuration3.ToString()
                        + "&Event.E4.Actions.A4.BestEffortInterval=" + options.InputEffortInterval3.ToString()
                        + "&Event.E4.Actions.A4.IncludeBestEffort=" + (options.InputBestEffort3 ? "yes" : "no")

                        + "&Event.E5.Actions.A4.PreFrame=" + options.InputPreFrame4.ToString()
                        + "&Event.E5.Actions.A4.PostFrame=" + options.InputPostFrame4.ToString()
                        + "&Event.E5.Actions.A4.BestEffortDuration=" + options.InputEffortDuration4.ToString()
                        + "&Event.E5.Actions.A4.BestEffortInterval=" + options.InputEffortInterval4.ToString()
                        + "&Event.E5.Actions.A4.IncludeBestEffort=" + (options.InputBestEffort4 ? "yes" : "no")

                        + "&Event.E3.Actions.A2.EmailTo=" + (options.FirstInputServer2 == 1 ? "E0" : "E1")
                        + "&Event.E3.Actions.A4.EmailTo=" + (options.FirstInputServer2 == 1 ? "E0" : "E1")
                        + "&Event.E3.Enabled=" + (options.InputAlarm2 ? "yes" : "no")
                        + "&Event.E3.Actions.A2.Enabled=" + (options.InputAlarm2 ? "yes" : "no")
                        + "&Event.E3.Actions.A4.Enabled=" + (options.InputAlarm2 ? "yes" : "no")

                        + "&Event.E4.Actions.A2.EmailTo=" + (options.FirstInputServer3 == 1 ? "E0" : "E1")
                        + "&Event.E4.Actions.A4.EmailTo=" + (options.FirstInputServer3 == 1 ? "E0" : "E1")
                        + "&Event.E4.Enabled=" + (options.InputAlarm3 ? "yes" : "no")
                        + "&Event.E4.Actions.A2.Enabled=" + (options.InputAlarm3 ? "yes" : "no")
                        + "&Event.E4.Actions.A4.Enabled=" + (options.InputAlarm3 ? "yes" : "no")


                        + "&Event.E5.Actions.A2.EmailTo=" + (options.FirstInputServer4 == 1 ? "E0" : "E1")
                        + "&Event.E5.Actions.A4.EmailTo=" + (options.FirstInputServer4 == 1 ? "E0" : "E1")
                        + "&Event.E5.Enabled=" + (options.InputAlarm4 ? "yes" : "no")
                        + "&Event.E5.Actions.A2.Enabled=" + (options.InputAlarm4 ? "yes" : "no")
                        + "&Event.E5.Actions.A4.Enabled=" + (options.InputAlarm4 ? "yes" : "no")
                        ;
                }

                // The whole update goes out as the address of a single request. The response
                // object is created but none of its contents are read, so success means only that
                // neither call threw.
                request = Peldatro.WebSourceView.HttpSource.GetWebRequest(postUri, _conString, true, true);
                CameraResponse response = new CameraResponse(request, null, 0, true);
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception exc)
            {
                // Any other failure, including one raised while building the address, is wrapped
                // with the operation name "SetMailConfig" and the original exception.
                throw new CameraParamsSetException(this.conString, "SetMailConfig", exc);
            }
            finally
            {
                // Runs on every path, including success, so the request's connection is released
                // whether or not the camera accepted the update.
                if (request != null)
                {
                    request.Abort();
                }
            }

            // A ThreadAbortException is swallowed by the catch above, so if the abort is not
            // raised again the method also ends here with 0. Every other failure leaves as an
            // exception instead.
            return 0;
        }

        #endregion // Mail functions
	}
}
