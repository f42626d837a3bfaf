/*
 * Two storage setting types built on StorageConfig. One describes network storage with type, host
 * and workgroup strings. The other describes local storage with a disk-cleaning switch and a
 * numeric threshold. Each property reads or writes its backing field with no checks or defaults
 * beyond the field's own.
 */
using System;
using System.Xml.Serialization;
using VideoSource;
using Peldatro.BSeries.CamSettings;
using Peldatro.Camera;

namespace b900Cam
{
    public sealed class NetworkStorageConfig : StorageConfig
    {
        #region Fields

        private String type;
        private String host;
        private String workgroup;

        #endregion

        #region Properties

        public String Type
        {
            set { type = value; }
            get { return type; }
        }
        public String Host
        {
            set { host = value; }
            get { return host; }
        }
        public String Workgroup
        {
            set { workgroup = value; }
            get { return workgroup; }
        }

        #endregion
    }

    public sealed class LocalStorageConfig : StorageConfig
    {
        #region Fields

        private Boolean cleanDiskEnable;
        private Int64 cleanDiskThreshold;

        #endregion

        #region Properties

        /// <summary>
        /// Both values are kept exactly as set, and nothing here connects the switch to the
        /// threshold.
        /// </summary>
        public Boolean CleanDiskEnable
        {
            set { cleanDiskEnable = value; }
            get { return cleanDiskEnable; }
        }
        public Int64 CleanDiskThreshold
        {
            set { cleanDiskThreshold = value; }
            get { return cleanDiskThreshold; }
        }

        #endregion
    }
}
