/*
 * Starts the recording service: Main fixes the OEM variant, points the current directory and the
 * Peldatro settings path at the executable's folder, creates a BRService named from the OEM
 * resources and hands it to ServiceBase.Run. ProjectInstaller registers the service to run under
 * the LocalSystem account and start automatically.
 */
using System.Collections.Generic;
using System.Configuration.Install;
using System.ComponentModel;
using System.ServiceProcess;

using System.Collections;
using System.Configuration;
using System.Data.SqlClient;

namespace SelteVan
{
    static class Program
    {
        static void Main()
        {
            // Set before any OEM item is read, including the service name given to brService
            // below.
            OEMResources.Items.OemVersion = OEMResources.VersionItems.Oem1;
            // Under mono-service Application.StartupPath is mono-service's folder, and a service's
            // working folder is not its own: the DB folder and the files in SelteVan.exe.config stay
            // beside this exe.
            string exeFolder = System.IO.Path.GetDirectoryName(typeof(Program).Assembly.Location);
            System.Environment.CurrentDirectory = exeFolder;
            Peldatro.ApplicationEnviroment.ApplicationEnviroment.SettingsPath = exeFolder;
            BRService brService = new BRService();
            brService.ServiceName = OEMResources.Items.RecordServiceName;

            ServiceBase[] ServicesToRun;

            ServicesToRun = new ServiceBase[] { brService };

            // ServiceBase.Run blocks until the service stops, so Main returns only when the
            // service ends.
            ServiceBase.Run(ServicesToRun);
        }
    }

    /// <summary>
    /// RunInstaller(true) lets installation tools find this class; it registers the fixed name
    /// SelteVan, while Main names the running instance from OEMResources.Items.RecordServiceName.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private System.ServiceProcess.ServiceProcessInstaller serviceProcessInstaller;
        private System.ServiceProcess.ServiceInstaller serviceInstaller;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
        }

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new System.ServiceProcess.ServiceProcessInstaller();
            this.serviceInstaller = new System.ServiceProcess.ServiceInstaller();
            // 
            // serviceProcessInstaller
            // 
            this.serviceProcessInstaller.Account = System.ServiceProcess.ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            // 
            // serviceInstaller
            // 
            this.serviceInstaller.DisplayName = "SelteVan";
            this.serviceInstaller.ServiceName = "SelteVan";
            this.serviceInstaller.StartType = System.ServiceProcess.ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new System.Configuration.Install.Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }

        #endregion
        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
