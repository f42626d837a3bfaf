using System;
using System.Net;
using Peldatro.Camera;
using VideoSource;

namespace b900Cam
{
    public partial class B900Cam
    {
        public B900Cam(ConString conString, string camModel)
            : this()
        {
            this.conString = conString;
            this.camModel = camModel;
        }

        /// <summary>
        /// Searches B-series devices; each found channel is handed to findCamera as a B900Cam, then complete is called.
        /// </summary>
        public static void SearchAllCam(uint timeOut, FindCam findCamera, object param, Action complete, IPAddress[] ipList)
        {
            lock (SearchParam)
            {
                if ((bool)SearchAllCam_isStart)
                    return;
                SearchAllCam_isStart = true;
                _fCam = findCamera;
                FindedCam.Clear();
            }
            var finder = new DeviceFinder();
            finder.HostAddress = ipList;
            finder.DeviceAdded += info =>
            {
                for (uint i = 0; i < Math.Max(1, info.ChannelTotal); i++)
                {
                    var cam = new B900Cam(info, i);
                    lock (SearchParam)
                        FindedCam.Add(cam);
                    if (_fCam != null)
                        _fCam(cam, param);
                }
            };
            finder.AsyncFind(timeOut, () =>
            {
                lock (SearchParam)
                {
                    SearchAllCam_isStart = false;
                    _fCam = null;
                }
                if (complete != null)
                    complete();
            });
        }

        /// <summary>
        /// The model of a device of the given type, asking the device itself where the type alone does not tell it.
        /// </summary>
        public static string CalculateCamModel(DVS_MACHINE_TYPE type, ConString conString, uint channels)
        {
            var cam = new B900Cam();
            cam.conString = conString;
            cam.channelNum = channels;
            cam.ChineseDeviceType = type;
            return cam.CamModel;
        }

        public void UpdateInterDeviceAfterSearching()
        {
            ClarifyChineseDeviceTypeIfNeed();
        }
    }
}
