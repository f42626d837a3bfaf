/*
 * Holds cameras as a named, numbered list; membership is tested by channel and MAC address rather
 * than by reference, and ToString shows the group name.
 */
using System;
using System.Collections.Generic;

namespace Peldatro.CamManager
{
    [Serializable]
    public class CameraGroup : List<Peldatro.Camera.IAMCamera>
    {
        private string groupName = "";

        private int groupID = 0;

        public string GroupName { get { return groupName; } set { groupName = value; } }

        public int GroupID { get { return groupID; } set { groupID = value; } }

        /// <summary>
        /// Scans every camera and returns true at the first one matching item on both channel and
        /// MAC address.
        /// </summary>
        public bool ContainCamera(Peldatro.Camera.IAMCamera item)
        {
            foreach (Peldatro.Camera.IAMCamera cam in this)
                if (cam.conString.channel == item.conString.channel && VideoSource.ToolsClass.CompareMac(cam.MacAddress, item.MacAddress))
                    return true;

            return false;
        }

        public override string ToString()
        {
            return groupName;
        }
    }
}
