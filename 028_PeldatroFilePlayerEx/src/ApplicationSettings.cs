/*
 * Reads and writes the player's own options as string pairs in the application settings, and also
 * keeps the record storage settings. Read fills a Hashtable with default strings, lets
 * ReadAppSettings replace the stored ones and converts each one back. Write turns the properties
 * into strings, saves them and then saves the record storage settings. Read should come before
 * Write, because only Read creates RecordStorageSettings.
 */
using System;
using System.Collections;
using Peldatro.RecordStorage;
using VideoSource;

namespace Peldatro.FilePlayerEx
{
    /// <summary>
    /// The month grid player's own settings, kept in the application settings beside those of the
    /// record storage.
    /// </summary>
    public class ApplicationSettings
    {
        public int MonitorNumber { get; set; }
        public bool OsdOn { get; set; }
        public bool PrinterSelect { get; set; }
        public string CaptureFrameFolder { get; set; }
        public TypeCameraNameVeiw TypeCameraListVeiw { get; set; }
        public RecordStorageSettings RecordStorageSettings { get; private set; }

        /// <summary>
        /// Missing keys keep the defaults: first monitor, OSD off, default printer, no capture
        /// folder, cameras by IP.
        /// </summary>
        public void Read()
        {
            // Each Read replaces RecordStorageSettings with a new instance.
            RecordStorageSettings = new RecordStorageSettings();

            Hashtable settings = new Hashtable();
            settings.Add("playerMonitorNumber", "0");
            settings.Add("playerOsdOn", bool.FalseString);
            settings.Add("playerPrinterSelect", bool.FalseString);
            settings.Add("captureFrameFolder", "");
            settings.Add("typeCameraListVeiw", TypeCameraNameVeiw.OnlyIp.ToString());
            ApplicationEnviroment.ApplicationEnviroment.ReadAppSettings(ref settings);

            // Stored text that does not convert throws here: a non-number for the monitor, a
            // non-boolean for the flags, or a name that Enum.Parse does not know.
            MonitorNumber = Convert.ToInt32(settings["playerMonitorNumber"]);
            OsdOn = Convert.ToBoolean(settings["playerOsdOn"]);
            PrinterSelect = Convert.ToBoolean(settings["playerPrinterSelect"]);
            CaptureFrameFolder = Convert.ToString(settings["captureFrameFolder"]);
            TypeCameraListVeiw = (TypeCameraNameVeiw)Enum.Parse(typeof(TypeCameraNameVeiw), Convert.ToString(settings["typeCameraListVeiw"]));
        }

        public void Write()
        {
            Hashtable settings = new Hashtable();
            settings.Add("playerMonitorNumber", MonitorNumber.ToString());
            settings.Add("playerOsdOn", OsdOn.ToString());
            settings.Add("playerPrinterSelect", PrinterSelect.ToString());
            // A null folder is written as "", which Read gives back as an empty string.
            settings.Add("captureFrameFolder", CaptureFrameFolder ?? "");
            settings.Add("typeCameraListVeiw", TypeCameraListVeiw.ToString());
            ApplicationEnviroment.ApplicationEnviroment.WriteAppSettings(settings);

            if (RecordStorageSettings != null)
                RecordStorageSettings.WriteSettings();
        }
    }
}
