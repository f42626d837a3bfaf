/*
 * Specializes the base PTZ for this camera model. Saving a preset issues the camera's preset.cgi
 * "set" request, and turning the brush on is done by moving to a reserved preset.
 */
using System;
using System.Net;
using Peldatro.Camera;
using Peldatro.WebSourceView;
using VideoSource;

namespace Peldatro.BDSeries
{
	internal class PTZ_B89X_3218 : PTZ
	{
		/// <summary>
		/// BrushOn reuses GoToPreset with this number instead of sending a separate brush command.
		/// </summary>
		private const int PresetForBrushOn = 63;
		
		public PTZ_B89X_3218(IAMCamera device, CameraResponse ptzParams, bool isBrushSupported = true, bool isLampSupported = false) : base(device, ptzParams, isBrushSupported, isLampSupported)
		{
		}
		
		#region IAMPTZ implementation
		public override VideoSource.HHERR_CODE FixedPreset(int id)
		{
			try
			{
			    HttpWebRequest webRequest = HttpSource.GetWebRequest(String.Format("http://{0}/cgi-bin/preset.cgi?function=set&num={1}", device.conString.Host, id), device.conString, true, true);
                // The request is aborted in finally, so the connection is released whether or not
                // GetResponse throws. A throw still reaches the outer handlers: a
                // ThreadAbortException yields PTZ_OK and any other exception yields PTZ_ERROR.
                try
                {
                    webRequest.GetResponse();
                }
                finally
                {
                    webRequest.Abort();
                }
                
                return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
			}
            catch (System.Threading.ThreadAbortException)
            {
                return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_OK;
            }
            catch (Exception)
            {
                return (VideoSource.HHERR_CODE)CAM_RESULT_CODE.PTZ_ERROR;
            }
		}
        
        public override HHERR_CODE BrushOn()
        {
            return GoToPreset(PresetForBrushOn);
        }
		#endregion
	}
}
