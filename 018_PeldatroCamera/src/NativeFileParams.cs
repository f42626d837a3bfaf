/*
 * Implements the file-parameter interface with just one auto-property flag, isIntraFrameSended,
 * for callers to set and read.
 */
using Peldatro.AVIWrapper;
using Peldatro.CameraStream;
using Peldatro.FFmpegWrapper;
using log4net.Config;
using log4net;

namespace Peldatro.Camera
{
	public class NativeFileParams : VideoSource.IFileParams
	{
		#region Свойства записи

        public bool isIntraFrameSended { get; set; }

        #endregion
    }
}
