/*
 * Describes one place a camera records to, together with the running state of that recording. The
 * constructor sets the configuration fields: folder and credentials, file length and prefix, which
 * signals switch to event recording, pre-event buffer length and space limit. The remaining public
 * fields hold state updated during recording, such as occurred flags, timestamps, error flags and
 * the active schedule task. Clone copies the configuration through the constructor, copies a
 * chosen set of runtime fields and clones each schedule task. optionalAudioStreamItem uses -1 as
 * its empty value.
 */
using System;
using Schedule;
using Peldatro.Camera;
using System.Collections.Generic;
using VideoSource;
using Peldatro.ErrorHandling;

namespace ControlInterface
{
    [Serializable]
    public class RecordDirectory : ICloneable
    {
        /// <summary>
        /// Equals 2^32 bytes, beyond the Int32 range, hence Int64; used when the constructor's
        /// spaceLimit argument is omitted.
        /// </summary>
        public const Int64 defaultSpaceLimit = 4294967296;  //4GB
        /// <summary>
        /// Sentinel value for optionalAudioStreamItem; the two methods below test for it and
        /// restore it.
        /// </summary>
        private const int nullValueForOptionalAudioStreamItem = -1;
        public String filePrefix; //Префикс, который будет добавлен к имени файла записи
        public String fileName = ""; //Название файла записи
        public String recDir; //Папка записи
        public String dirLogin; //Логин для доступа к папке записи
        public String dirPass; //Пароль для доступа к паке записи
        public int fileLenght; //Длина файла записи
        public int currentLenght; //Дина уже записанной части
        public bool bRecord; //Записывать ли на камеру?
        public bool bNoHDDSpace; //HDD переполнен - записать не возможно
        public bool bRMD; //Переключать ли запись на режим записи по детекции движения?
        public bool bRAI; //Переключать ли запись на режим записи по сигналу на AI камеры?
        public bool bDAO; //Переключать ли запись на режим записи по сигналу на AO камеры?
        public bool bAudioDetection; //Переключать ли запись на режим записи по сигналу детектора звука?
        public bool bRMDoccured; //Был ли детектор движения за текущий интервал записи
        public bool bRAIoccured; //Был ли детектор AI за текущий интервал записи
        public bool bDAOoccured; //Был ли детектор AO за текущий интервал записи
        public bool bAudioDetectionOccured; //Был ли детектор звука за текущий интервал записи
        public List<ScheduleTask> schedule = new List<ScheduleTask>(); //Список, содержащий расписание записи
        public bool bFlushedByRMD; //Был ли запись досрочно завершена детекцией движения
        public bool bHDDSpaceErrorLogged = false; //Была ли регистрация ошибки нехватки места на диске
        public bool bHDDCleaning = false; //Шел ли процесс очистки диска.
        public int bufferLength;    //Длина видеобуфера для компенсации перед обнаружением тревожного события
        public int fTimeStamp;  //Временная метка на начало записи
        public DateTime lastFrameTime = DateTime.MinValue; //Время последнего фрейма полученного с камеры
        public DateTime lastFileWriteBegin = DateTime.MinValue; // Время начала записи текущего файла
        public DateTime lastFileWriteEnd = DateTime.MinValue; // Время окончания записи текущего файла
        public Schedule.ScheduleTask currentScheduleTask; //Текущая задача из расписания активная в данный момент
        public string lastFatalErrorMessage = ""; //Строка содержащая сообщение о критичной ошибке записи
        public bool bIOErrorOccured; //Был ли зарегистрирована ошибка в ходе записи
        /// <summary>
        /// Because of NonSerialized this field is null after deserialization, and Clone does not
        /// copy it either.
        /// </summary>
        [NonSerialized]
        public Peldatro.DirectShowFilterInterfaces.AudioVideoStreamParameters audioParamsForOPtionalAudioStream;

        /// <summary>
        /// Each instance creates its own WrittenFile, and a clone gets a fresh one from this
        /// initializer.
        /// </summary>
        public WrittenFile target = new WrittenFile();
        public int optionalAudioStreamItem = nullValueForOptionalAudioStreamItem;
        public bool OptionalAudioStreamItemIsEmpty()
        {
            return optionalAudioStreamItem == nullValueForOptionalAudioStreamItem;
        }
        public void forgetOptionalAudioStreamItem()
        {
            optionalAudioStreamItem = nullValueForOptionalAudioStreamItem;
        }
        /// <summary>
        /// The constructor sets this to false; Clone does not copy it, so a copy starts false.
        /// </summary>
        public Boolean isIntraFrameSended{ get; set; }
        public Int64 spaceLimit = defaultSpaceLimit;

        /// <summary>
        /// Only configuration fields are taken here. Runtime flags start false or zero, times start
        /// at DateTime.MinValue and the schedule stays empty until filled.
        /// </summary>
        public RecordDirectory(String dir, String dirlogin, String dirpass, int lenght,
                               String prefix, bool bRMD, bool bRAI, bool bDAO, bool bAudioDetection, int bufferLength, Int64 spaceLimit = defaultSpaceLimit)
        {
            this.filePrefix = prefix;
            this.recDir = dir;
            this.dirLogin = dirlogin;
            this.dirPass = dirpass;
            this.fileLenght = lenght;
            this.bRMD = bRMD;
            this.bRAI = bRAI;
            this.bDAO = bDAO;
            this.bAudioDetection = bAudioDetection;
            this.bufferLength = bufferLength;
            this.spaceLimit = spaceLimit;
            this.isIntraFrameSended = false;
        }

        public object Clone()
        {
            var newTarget = new RecordDirectory(this.recDir, this.dirLogin, this.dirPass, this.fileLenght, this.filePrefix, this.bRMD, this.bRAI, this.bDAO,
                this.bAudioDetection, this.bufferLength, this.spaceLimit);
            newTarget.fileName = this.fileName;
            newTarget.currentLenght = this.currentLenght;
            newTarget.bRecord = this.bRecord;
            newTarget.bNoHDDSpace = this.bNoHDDSpace;
            newTarget.bFlushedByRMD = this.bFlushedByRMD;
            newTarget.bHDDSpaceErrorLogged = this.bHDDSpaceErrorLogged;
            newTarget.fTimeStamp = this.fTimeStamp;
            // The active task is copied by reference while the schedule list below is cloned, so
            // in the copy it is not one of the copy's own schedule entries.
            newTarget.currentScheduleTask = this.currentScheduleTask;
            newTarget.lastFrameTime = this.lastFrameTime;
            newTarget.lastFileWriteBegin = this.lastFileWriteBegin;
            newTarget.lastFileWriteEnd = this.lastFileWriteEnd;
            newTarget.bRMDoccured = this.bRMDoccured;
            newTarget.bRAIoccured = this.bRAIoccured;
            newTarget.bDAOoccured = this.bDAOoccured;
            newTarget.bAudioDetectionOccured = this.bAudioDetectionOccured;
            ScheduleTask addTask;
            List<ScheduleTask> newSchline = new List<ScheduleTask>();
            // Each task is cloned so that edits to the copy's schedule do not reach this instance.
            foreach (ScheduleTask item in this.schedule)
            {
                addTask = (ScheduleTask)item.Clone();
                newSchline.Add(addTask);
            }
            newTarget.schedule = newSchline;
            // bHDDCleaning, bIOErrorOccured, isIntraFrameSended, optionalAudioStreamItem and
            // target are not copied and keep their initial values in the new instance.
            newTarget.lastFatalErrorMessage = this.lastFatalErrorMessage;

            return newTarget;
        }
    }
}
