/*
 * Shows a camera's identity and network settings from an IAMCamera and writes changes back to it.
 * The Load handler fills the fields, possibly connecting first, and only then subscribes
 * tb_TextChanged, which enables Save whenever a field differs from the camera's stored
 * NetworkSettings. btSave_Click optionally reconnects with the entered credentials, applies name
 * and network changes, may reboot, and then waits up to 90 seconds for a reconnect signal.
 * cbDefault_CheckedChanged and tbLogin_TextEntered share isCheckChanging so that filling in
 * default credentials does not immediately clear the checkbox.
 */
#region Using.

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.DifferentPublishExceptions;
using VideoSource;

#endregion

namespace Peldatro.Camera {
  public partial class NetworkSettingsForm : Form {
    /// <summary>
    /// Receives true when a save begins and false from the finally block when it ends.
    /// </summary>
    public delegate void RebootStateChangedHandler(bool isSaveStart);

    private IAMCamera cam;

    /// <summary>
    /// True only while cbDefault_CheckedChanged writes the login and password, so
    /// tbLogin_TextEntered ignores those writes.
    /// </summary>
    private bool isCheckChanging;

    public IAMCamera Cam {
      set { cam = value; }
      get { return cam; }
    }

    public event RebootStateChangedHandler CamNetworkSettingsSaveChanged;

    public NetworkSettingsForm(IAMCamera cam) {
      InitializeComponent();
      Icon = OEMResources.Items.FormIcon;
      this.cam = cam;
    }

    private void btCancel_Click(object sender, EventArgs e) {
      DialogResult = DialogResult.Cancel;
    }

    /// <summary>
    /// An early return for empty credentials still runs the finally block but skips setting
    /// DialogResult, so the dialog stays open; every other path, including a published exception,
    /// ends with DialogResult.OK.
    /// </summary>
    private void btSave_Click(object sender, EventArgs e) {
      if ((cam != null)) {
        try {
          if ((tbLogin.Text == "") || (tbPwd.Text == "")) {
            MessageBox.Show(Messages.EnterUserAndPass, "", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
          }
          else {
            // Re-seeds the ARP table with the stored IP mapped to the camera's MAC before anything
            // is sent to the camera.
            VideoSource.Win32NetApi.FlushARPTable(-1);
            VideoSource.Win32NetApi.Add2ARPTable(cam.NetworkSettings.conString.ip, cam.MacAddress);
            if (CamNetworkSettingsSaveChanged != null) {
              CamNetworkSettingsSaveChanged(true);
            }
            // Dims and locks the form while the save runs; the finally block restores both.
            Opacity = 0.8;
            Enabled = false;
            bool changeCamNetworkConigurations = false;
            bool changeCamSystemConfigurations = false;

            if (cam.NetworkSettings.CameraName != tbName.Text) {
              changeCamSystemConfigurations = true;
            }
            if ((iptbIP.Text != cam.NetworkSettings.conString.ip) && (iptbIP.Text != "...") && (iptbIP.Text != "0.0.0.0")) {
              changeCamNetworkConigurations = true;
            }
            if ((iptbMask.Text != cam.NetworkSettings.Mask) && (iptbMask.Text != "...") && (iptbMask.Text != "0.0.0.0")) {
              changeCamNetworkConigurations = true;
            }
            if ((iptbGateway.Text != cam.NetworkSettings.Gateway) && (iptbGateway.Text != "...") && (iptbGateway.Text != "0.0.0.0")) {
              changeCamNetworkConigurations = true;
            }
            if ((iptbDNS.Text != cam.NetworkSettings.DNS) && (iptbDNS.Text != "...") && (iptbDNS.Text != "0.0.0.0")) {
              changeCamNetworkConigurations = true;
            }
            int port;
            // A port counts as changed only if the text is non-empty, not "0" and parses; for
            // example "80a" fails TryParse and is ignored.
            if ((tbHTTP.Text != cam.NetworkSettings.WebPort.ToString()) && (tbHTTP.Text != "") && (tbHTTP.Text != "0") && (int.TryParse(tbHTTP.Text, out port))) {
              changeCamNetworkConigurations = true;
            }
            if ((tbData.Text != cam.NetworkSettings.Port.ToString()) && (tbData.Text != "") && (tbData.Text != "0") && (int.TryParse(tbData.Text, out port))) {
              changeCamNetworkConigurations = true;
            }

            // While disconnected, differing credentials are only stored on conString, and
            // Disconnect is called again.
            if (cam.status == ConStatus.csDisconnected)
              if ((cam.conString.login != tbLogin.Text) || (cam.conString.password != tbPwd.Text)) {
                cam.conString.login = tbLogin.Text;
                cam.conString.password = tbPwd.Text;
                cam.Disconnect();
              }
            // When connected and something must be written, the camera is reconnected with the
            // entered credentials, which are copied into NetworkSettings only if Connect succeeds.
            if (changeCamSystemConfigurations || changeCamNetworkConigurations)
              if (cam.status != ConStatus.csDisconnected) {
                cam.conString.login = tbLogin.Text;
                cam.conString.password = tbPwd.Text;
                if (cam.Connect() == HHERR_CODE.HHERR_NONE) {
                  cam.NetworkSettings.conString.login = tbLogin.Text;
                  cam.NetworkSettings.conString.password = tbPwd.Text;
                }
                else throw new CameraConnectionException(cam.conString.ip, cam.conString.login);
              }


            // The name goes through the system config, and NetworkSettings is updated only if the
            // camera accepts it.
            if (changeCamSystemConfigurations) {
              IAMSysOptions sysParams = cam.GetSysConfig();
              sysParams.SysName = tbName.Text;
              if (cam.SetSysConfig(sysParams) == HHERR_CODE.HHERR_NONE)
                cam.NetworkSettings.CameraName = tbName.Text;
              else throw new CameraParamsSetException(cam.conString, "NetworkParams");
            }
            if (changeCamNetworkConigurations) {
              // Clones the connection string before SetNetworkConfig, so a reboot can still
              // address the camera with the pre-save values.
              ConString conPrev = (ConString)cam.conString.Clone();
              IAMNetworkOptions networkSettings = cam.GetNetworkConfig();
              // Only filled fields overwrite the values read by GetNetworkConfig; the rest are
              // sent back unchanged.
              if ((iptbIP.Text != "...") && (iptbIP.Text != "0.0.0.0"))
                networkSettings.IP = iptbIP.Text;
              if ((iptbMask.Text != "...") && (iptbMask.Text != "0.0.0.0"))
                networkSettings.Subnet = iptbMask.Text;
              if ((iptbGateway.Text != "...") && (iptbGateway.Text != "0.0.0.0"))
                networkSettings.Gateway = iptbGateway.Text;
              if ((iptbDNS.Text != "...") && (iptbDNS.Text != "0.0.0.0"))
                networkSettings.DNS = iptbDNS.Text;
              if ((tbHTTP.Text != "") && (tbHTTP.Text != "0") && (int.TryParse(tbHTTP.Text, out port)))
                networkSettings.WebPort = Convert.ToInt32(tbHTTP.Text);
              if ((tbData.Text != "") && (tbData.Text != "0") && (int.TryParse(tbData.Text, out port)))
                networkSettings.DataPort = Convert.ToInt32(tbData.Text);

              // Reset before SetNetworkConfig so that an earlier signal cannot end the wait below
              // early.
              cam.AwaitReconnectEvent.Reset();
              if (cam.SetNetworkConfig(networkSettings) == HHERR_CODE.HHERR_NONE) {
                // Cameras whose model starts with "N" are rebooted through conPrev; conString is
                // then swapped back to the post-save value before the ARP table is refreshed and
                // the camera is reconnected.
                if (cam.CamModel.Substring(0, 1) == "N") {
                  ConString camConnString = (ConString)cam.conString.Clone();
                  cam.conString = conPrev;
                  if (cam.NeedReboot) {
                    try {
                      cam.RebootCam(cam.RebootInterval);
                    }
                    catch { }
                  }
                  cam.conString = camConnString;

                  VideoSource.Win32NetApi.FlushARPTable(-1);
                  VideoSource.Win32NetApi.Add2ARPTable(cam.NetworkSettings.conString.ip, cam.MacAddress);

                  if (cam.status != ConStatus.csDisconnected) {
                    cam.Connect();
                  }
                }
                else {

                  VideoSource.Win32NetApi.FlushARPTable(-1);
                  VideoSource.Win32NetApi.Add2ARPTable(cam.NetworkSettings.conString.ip, cam.MacAddress);
                }
                // Polls in 200 ms steps with DoEvents so the UI keeps painting; the loop exits
                // when the event is set or after 90 seconds, whichever comes first.
                DateTime dStartTime = DateTime.Now;
                TimeSpan dWorkTime = DateTime.Now - dStartTime;
                TimeSpan dWaitTime = new TimeSpan(0, 0, 90);
                while (!cam.AwaitReconnectEvent.Wait(200) && (dWorkTime < dWaitTime)) {
                  Application.DoEvents();
                  dWorkTime = DateTime.Now - dStartTime;
                }
              }
              else throw new CameraParamsSetException(cam.conString, "NetworkParams");
            }
          }
        }
        catch (Exception ee) {
         
          // Exceptions are published and swallowed here, so the caller only sees DialogResult.OK.
          ExceptionManager.Publish(ee);
        }
        finally {
          if (CamNetworkSettingsSaveChanged != null) {
            CamNetworkSettingsSaveChanged(false);
          }
          Opacity = 1;
          Enabled = true;
          // Leaves the camera disconnected unless it ended the save connected.
          if (cam.status != ConStatus.csConnected)
            cam.Disconnect();
        }
      }
      DialogResult = DialogResult.OK;
    }

    /// <summary>
    /// Connects only if the camera is not disconnected and both credentials are non-empty; rejected
    /// credentials are blanked rather than passed on.
    /// </summary>
    private void NetworkSettingsForm_Load(object sender, EventArgs e) {
      if ((cam != null)) {
        try {
          try {
            if ((cam.status != ConStatus.csDisconnected) && ((cam.conString.login != "") && (cam.conString.password != "")))
              cam.Connect();
          }
          catch (CameraConnectParamsInvalidException) {
            cam.conString.login = "";
            cam.conString.password = "";
          }
          // A disconnected camera is queried only for info or network data not yet filled.
          if (cam.status == ConStatus.csDisconnected) {
            if (!cam.NetworkSettings.infoFilled)
              cam.FillCamInfo();
            if (!cam.NetworkSettings.networkFilled)
              cam.GetNetworkConfig();
          }

          iptbIP.Text = cam.NetworkSettings.conString.ip;
          // For cs600 cameras the data port comes from conString.port, and a WebPort of 0 is shown
          // as an empty box.
          if (cam.NetworkSettings.CameraSeries == CamType.cs600) {
            tbData.Text = cam.NetworkSettings.conString.port.ToString();
            if (cam.NetworkSettings.WebPort != 0) {
              tbHTTP.Text = cam.NetworkSettings.WebPort.ToString();
            }
            else {
              tbHTTP.Text = "";

            }
          }
          else {
            tbHTTP.Text = cam.NetworkSettings.WebPort.ToString();
            tbData.Text = cam.NetworkSettings.Port.ToString();
          }
          tbLogin.Text = cam.NetworkSettings.conString.login.ToString();
          tbPwd.Text = cam.NetworkSettings.conString.password.ToString();
          if (cam.NetworkSettings.MACAddress != null)
            tbMAC.Text = VideoSource.ToolsClass.ByteToStr(cam.NetworkSettings.MACAddress);
          tbModel.Text = cam.NetworkSettings.CameraModel;
          if (cam.NetworkSettings.CameraSeries == CamType.cs800) {
            tbModel.ReadOnly = true;
          }

          tbName.Text = cam.NetworkSettings.CameraName;
          iptbGateway.Text = cam.NetworkSettings.Gateway;
          iptbDNS.Text = cam.NetworkSettings.DNS;
          iptbMask.Text = cam.NetworkSettings.Mask;
          tbMAC.Text = VideoSource.ToolsClass.MacAddressToString(cam.NetworkSettings.MACAddress).ToUpper().Replace('-',':');
          // Save starts disabled, and the handlers are attached only after all fields are filled,
          // so loading does not enable it.
          btSave.Enabled = false;
          tbName.TextEntered += tb_TextChanged;
          iptbIP.TextEntered += tb_TextChanged;
          iptbMask.TextEntered += tb_TextChanged;
          iptbGateway.TextEntered += tb_TextChanged;
          iptbDNS.TextEntered += tb_TextChanged;
          tbHTTP.TextEntered += tb_TextChanged;
          tbData.TextEntered += tb_TextChanged;

          tbName.TextChanged += tb_TextChanged;
          iptbIP.TextChanged += tb_TextChanged;
          iptbMask.TextChanged += tb_TextChanged;
          iptbGateway.TextChanged += tb_TextChanged;
          iptbDNS.TextChanged += tb_TextChanged;
          tbHTTP.TextChanged += tb_TextChanged;
          tbData.TextChanged += tb_TextChanged;
        }
        catch (Exception exc) {
          // Any load failure is rethrown as ShowNetworkConfigException carrying the connection
          // string.
          throw new ShowNetworkConfigException(cam.conString, exc);
        }
      }
    }

    private void tb_TextChanged(object sender, EventArgs e) {
      bool changed = false;
      if (cam.NetworkSettings.CameraName != tbName.Text)
        changed = true;

      if (iptbIP.Text != cam.NetworkSettings.conString.ip)
        changed = true;
      
      if (iptbMask.Text != cam.NetworkSettings.Mask)
        changed = true;
      
      if (iptbGateway.Text != cam.NetworkSettings.Gateway)
        changed = true;
      
      if (iptbDNS.Text != cam.NetworkSettings.DNS)
        changed = true;
      
      if (tbHTTP.Text != cam.NetworkSettings.WebPort.ToString())
        changed = true;
      
      if (tbData.Text != cam.NetworkSettings.Port.ToString())
        changed = true;
      
      // Save is enabled if any single field differs and disabled again once all fields match.
      btSave.Enabled = changed;
    }

    /// <summary>
    /// On checking, fills the camera's default credentials, or "admin"/"admin" when cam is null;
    /// unchecking leaves the fields as they are.
    /// </summary>
    private void cbDefault_CheckedChanged(object sender, EventArgs e) {
      if (cbDefault.Checked) {
        isCheckChanging = true;
        string defLogin = "admin";
        string defPassword = "admin";
        if (cam != null) {
          IAMDefaultConnectOptions defConnect = cam.GetDefaultConnectOptions();
          defLogin = defConnect.DefaultConString.login;
          defPassword = defConnect.DefaultConString.password;
        }
        tbLogin.Text = defLogin;
        tbPwd.Text = defPassword;
        isCheckChanging = false;
      }
    }

    /// <summary>
    /// Wired to both tbLogin and tbPwd, so typing in either box unchecks the default option.
    /// </summary>
    private void tbLogin_TextEntered(object sender, EventArgs e) {
      if (isCheckChanging)
        return;
      cbDefault.Checked = false;
    }
  }
}
