/*
 * Holds the recording setup of one camera: the device object, its group, sound flag, media
 * container, last known connection status and the list of record directories. The constructors
 * take their defaults from the device. Clone builds an independent copy by asking the device for a
 * copy of its own channel and cloning every RecordDirectory. CamStatusChanged has the shape of an
 * event handler and only updates the cached status. Titles and IDs are built purely from the
 * device's connection data and the group, so equal inputs give equal IDs.
 */
using System;
using Peldatro.Camera;
using System.Collections.Generic;
using VideoSource;

namespace ControlInterface
{
    [Serializable]
    public class Configuration : ICloneable
    {
        public string Group { get; set; } //Группа конфигурации (Может быть очень полезным для организации иерархии подразделений при подаче видеопотока)
        public IAMCamera Device { get; set; } //Настройки камеры подключенной к системе
        public string ConfigurationID { get; set; }
        public List<RecordDirectory> targets { get; set; } //Список директорий ведущих запись данной конфигурации камеры
        public bool bEnableSound;
        public ConStatus CurentDeviceStatus;
        public ContainerFormat MediaContainer{get;set;}



        /// <summary>
        /// This constructor instantiate a new Configuration instance which mean camera 
        /// will be added to application
        /// </summary>
        public Configuration(IAMCamera device)
        {
            this.Group = "";
            this.Device = device;
            // Status is read once here; later changes reach this object only through
            // CamStatusChanged.
            this.CurentDeviceStatus = device.status;
            this.targets = new List<RecordDirectory>();

            bEnableSound = true;
            // Himax devices default to the PS container and every other type to StandardUTC;
            // callers may overwrite it afterwards.
            MediaContainer = device.type == CamType.Himax ? ContainerFormat.PS : ContainerFormat.StandardUTC;
        }

        public Configuration(IAMCamera device, string group)
            : this(device)
        {
            // The chained constructor has already set Group to an empty string; this replaces it.
            this.Group = group;
        }

        public object Clone()
        {
            // The copy gets its own device for the same channel, and the group passes through the
            // two-argument constructor.
            var newConfig = new Configuration(this.Device.GetCopyForChannel(this.Device.conString.channel), this.Group);
            // Taken from the device's status, not from CurentDeviceStatus, so the copy starts with
            // whatever the device reports now.
            newConfig.CurentDeviceStatus = this.Device.status;
            newConfig.ConfigurationID = this.ConfigurationID;
            newConfig.bEnableSound = this.bEnableSound;
            newConfig.MediaContainer = this.MediaContainer;
            // These device settings are assigned to the newly created device one by one after
            // construction.
            newConfig.Device.CommonProgramDelay = this.Device.CommonProgramDelay;
            newConfig.Device.AudioDetectorSettings = this.Device.AudioDetectorSettings;
            newConfig.Device.IsAudioDetectorEnable = this.Device.IsAudioDetectorEnable;

            RecordDirectory newTarget;
            List<RecordDirectory> newTargets = new List<RecordDirectory>();
            // Each directory is cloned, and its schedule with it, so editing the copy's targets
            // leaves this configuration unchanged.
            foreach (var target in this.targets)
            {
                newTarget = (RecordDirectory)target.Clone();
                newTargets.Add(newTarget);
            }
            newConfig.targets = newTargets;
            return newConfig;
        }

        /// <summary>
        /// Данная функция реагирует на изменения состояния подключенной к системе камеры
        /// </summary>
        /// <param name="sender">Источник события, вызвавшего функцию</param>
        /// <param name="status">Состояние, приобретенное камерой</param>
        public void CamStatusChanged(object sender, object status)
        {
            // This is an unboxing cast: a status that is not a ConStatus throws
            // InvalidCastException.
            CurentDeviceStatus = (ConStatus)status;
        }

        public string GetTitle(TypeCameraNameVeiw view)
        {
            return GetTitle(Device, view);
        }

        public static string GetTitle(IAMCamera device, TypeCameraNameVeiw view)
        {
            string title;
            // No group is passed here, so titles never carry the group prefix. Example: host H,
            // port 80, single channel, ChannelName "Gate": onlyChannel gives "Gate", full gives
            // "H:80 (Gate)", and any other value gives "H:80".
            switch (view)
            {
                case TypeCameraNameVeiw.onlyChannel:
                    title = device.ChannelName;
                    break;
                case TypeCameraNameVeiw.full:
                    title = String.Format("{0} ({1})", CreateConfigurationID(device), device.ChannelName);
                    break;
                default:
                    title = CreateConfigurationID(device);
                    break;
            }

            return title;
        }

        /// <summary>
        /// Создание идентификатора конфигурации
        /// </summary>
        public string CreateConfigurationID()
        {
            // Unlike GetTitle, this adds the configuration's Group as a prefix when it is not
            // empty.
            return CreateConfigurationID(Device, Group);
        }

        public static string CreateConfigurationID(IAMCamera device, string group = null)
        {
            if (device == null)
            {
                throw new ArgumentNullException("device");
            }
            if (device.conString == null)
            {
                throw new ArgumentNullException("device.conString");
            }

            var c = device.conString;

            // The channel appears only for multi-channel devices. Example: ip H, port 8000,
            // channel 2 with ChannelNum 4 gives "H-ch2:8000"; with ChannelNum 1 the channel is
            // dropped and the result is "H:8000".
            var isMultycannel = device.ChannelNum > 1;
            string confID = isMultycannel ?
                String.Format("{0}-ch{1}:{2}", c.ip, c.channel, c.port) :
                String.Format("{0}:{1}", c.ip, c.port);
            // A null or empty group adds nothing; otherwise the group is prefixed with one space,
            // e.g. group "North" gives "North H:8000".
            if (!string.IsNullOrEmpty(group))
            {
                return string.Format("{0} {1}", group, confID);
            }
            else
            {
                return confID;
            }
        }
    }
}
