using System.Collections.Generic;
using System.Reflection.Emit;
using System.Windows.Forms.VisualStyles;
using System.Xml.Schema;
using System.Xml.Serialization;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using Peldatro.Camera;
using Peldatro.CamManager;
using Peldatro.ErrorHandling;

namespace Peldatro.CamSearch
{
    /// <summary>
    /// Делегат вызывается при обнаружении камеры
    /// </summary>
    /// <param name="cam">Найденная камера</param>
    public delegate void CamFoundDelegate(IAMCamera cam);

    /// <summary>
    /// Делегат вызывается при добавлении камер в группу
    /// </summary>
    /// <param name="group">Группа камер</param>
    /// <param name="addedCameras">Добавленные камеры</param>
    public delegate void CameraAddToGroupHandler(CameraGroup group, List<IAMCamera> addedCameras);

    /// <summary>
    /// Делегат вызывается при обнаружении камер
    /// </summary>
    /// <param name="sender">Источник</param>
    /// <param name="deviceInfo">Информация об устройстве</param>
    public delegate void SearchEventDelegate(object sender, DeviceInfo deviceInfo);

    /// <summary>
    /// Делегат вызывается при начале поиска камер
    /// </summary>
    /// <param name="FindedCameras">Найденные камеры</param>
    /// <param name="UsedCameras">Используемые камеры</param>
    /// <param name="TimeOut">Таймаут поиска</param>
    public delegate void SearchStarted(List<IAMCamera> FindedCameras, List<IAMCamera> UsedCameras, uint TimeOut);

    /// <summary>
    /// Делегат вызывается при обновлении информации об устройстве
    /// </summary>
    /// <param name="oldDeviceInfo">Прежняя информация об устройстве</param>
    /// <param name="newDeviceInfo">Новая информация об устройстве</param>
    public delegate void UpdateInfoEventDelegate(DeviceInfo oldDeviceInfo, DeviceInfo newDeviceInfo);
}
