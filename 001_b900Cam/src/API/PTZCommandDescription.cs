/*
 * Carries one PTZ command as plain data: the command text (empty by default), a CommandTime
 * (default DateTime until set), a PTZCommandType that starts at None, and the IAMCamera device.
 * Each property only reads or writes its backing field, with no validation.
 */
using System;
using Peldatro.Camera;

namespace b900Cam.API
{
    internal class PTZCommandDescription
    {
        private string command = "";
        public string Command
        {
            get { return command; }
            set { command = value; }
        }
        private DateTime commandTime = new DateTime();
        public DateTime CommandTime
        {
            get { return commandTime; }
            set { commandTime = value; }
        }
        private PTZCommandType type = PTZCommandType.None;
        public PTZCommandType Type
        {
            get { return type; }
            set { type = value; }
        }
        private IAMCamera device;
        public IAMCamera Device
        {
            get { return device; }
            set { device = value; }
        }
    }
}
