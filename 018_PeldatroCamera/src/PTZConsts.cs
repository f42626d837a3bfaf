/*
 * Holds a PTZ constant in an abstract class, so it is read statically and the class itself cannot
 * be instantiated directly.
 */
using VideoSource;
using DBManager;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using OEMResources;
using System.Windows.Forms;
using Peldatro.DifferentPublishExceptions;
using log4net;
using log4net.Config;
using Peldatro;
using Helper = Peldatro.Camera.Helpers.CameraHelper;
using Peldatro.ApplicationEnviroment;
using Peldatro.CameraStream;
using VisualComponents.DialogForms;

namespace Peldatro.Camera
{
    //<summary>
    //	Предоставляет константы, используемые в Peldatro.Camera.PTZ*
    //</summary>
    public abstract class PTZConsts
    {
        /// <summary>
        /// As a const, this value is copied into other assemblies when they compile, so changing it
        /// means rebuilding them.
        /// </summary>
        public const int TimeGoToPreset = 2500;
    }
}
