using Peldatro.CameraStream;
using Peldatro.RecordFileStream;
using OEMResources;
using Peldatro.MotionDetection;
using VisualComponents.DialogForms;
using Peldatro.ApplicationEnviroment;
using log4net;

namespace Peldatro.Camera
{
    //<summary>
    //Класс, обеспечивающий сохранение информации об извещениях для последующей отправки в буфер уведомлений
    //не несущих в себе важных событий, но важных для отображения пользователю
    //<summary>
    public class CameraNote
    {
        /// <summary>
        /// Starts as an empty string, never null, so readers can append or compare it without a
        /// null check. The setter stores null as given.
        /// </summary>
        public string CameraStatusChangeNote
        {
            get
            {
                return this.cameraStatusChangeNote;
            }
            set
            {
                this.cameraStatusChangeNote = value;
            }
        }

        /// <summary>
        /// Same empty-string start as the camera note; the two notes are independent and neither
        /// clears the other.
        /// </summary>
        public string StreamStatusChangeNote
        {
            get
            {
                return this.streamStatusChangeNote;
            }
            set
            {
                this.streamStatusChangeNote = value;
            }
        }

        //Извещение об изменении состояния сервисной информации видеопотока (например скорости сети)
        private string cameraStatusChangeNote = "";

        //Извещение об изменении состояния видеопотока
        private string streamStatusChangeNote = "";
    }
}
