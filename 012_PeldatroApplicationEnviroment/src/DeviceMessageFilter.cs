/*
 * Listens for Windows device-change notifications through a hidden native window and turns each
 * device-tree change into a static event. The single static instance creates its window when the
 * class is first used. WndProc raises DeviceNodesChangedEvent only for WM_DEVICECHANGE with
 * DBT_DEVNODES_CHANGED.
 */
using System;
using System.Windows.Forms;

namespace Peldatro.ApplicationEnviroment
{
    /// <summary>
    /// Изменение состояия устройств подключённых к системе
    /// </summary>
    public delegate void DeviceNodesChanged();

    /// <summary>
    /// Фильтр событий Windows
    /// </summary>
    public class DeviceMessageFilter : NativeWindow
    {
        private const int WM_DEVICECHANGE = 0x219;
        private const int DBT_DEVNODES_CHANGED = 0x0007;

        public static DeviceMessageFilter instance = new DeviceMessageFilter();

        /// <summary>
        /// Изменение состояия устройств подключённых к системе
        /// </summary>
        public static event DeviceNodesChanged DeviceNodesChangedEvent;

        /// <summary>
        /// The private constructor permits only the static instance. An empty CreateParams gives a
        /// plain window that exists only to receive messages.
        /// </summary>
        private DeviceMessageFilter()
        {
            CreateParams cp = new CreateParams();
            CreateHandle(cp);
        }
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                if ((int)m.WParam == DBT_DEVNODES_CHANGED)
                    OnDeviceNodesChangedEvent();
            }

            m.Result = new IntPtr(1);
            base.WndProc(ref m);
        }

        private void OnDeviceNodesChangedEvent()
        {
            // With no subscribers the event is null, so this check keeps the call from throwing.
            if (DeviceNodesChangedEvent != null)
                DeviceNodesChangedEvent();
        }
    }
}
