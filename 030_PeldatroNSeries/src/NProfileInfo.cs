using System;
using Peldatro.Camera;

namespace Peldatro.NSeries
{
    /// <summary>
    /// Stream profile of an N-series camera; Uri is the RTSP path of its stream.
    /// </summary>
    [Serializable]
    public class NProfileInfo : ProfileInfo
    {
        public NProfileInfo(string profileKey)
            : base(profileKey)
        {
        }

        protected NProfileInfo(NProfileInfo profile)
            : base(profile)
        {
        }

        public override object Clone()
        {
            return new NProfileInfo(this);
        }
    }
}
