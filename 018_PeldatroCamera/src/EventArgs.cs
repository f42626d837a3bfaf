/*
 * Carries the data for three kinds of notifications: a change in an output contact's closure
 * state, progress while a list of record frame streams is built, and a change in an alarm's on/off
 * status. Each class only stores the values handed to its constructor. The contact and alarm
 * arguments expose those values read-only. The progress arguments keep public setters, so the
 * values can be changed after construction.
 */
using System;

namespace Peldatro.Camera
{
    /// <summary>
    /// Описывает аргументы для события смены состояния выходного контакта.
    /// </summary>
    public class ChangeStateOutputContactEventArgs : EventArgs
    {
        public bool Closure { get; private set; }

        /// <summary>
        /// Номер выходного контакта.
        /// </summary>
        public int NumberContact { get; private set; }

        /// <summary>
        /// Stores the contact number and the closure flag as given, with no range check on
        /// numberContact.
        /// </summary>
        public ChangeStateOutputContactEventArgs(int numberContact, bool closure)
        {
            NumberContact = numberContact;
            Closure = closure;
        }
    }

    /// <summary>
    /// Описывает аргументы для события, инцируемое во время формирования списка записей.
    /// </summary>
    public class GetFrameStreamsInProgressArgs
    {
        /// <summary>
        /// Set by both constructors. The public setter lets this count change after the object is
        /// created.
        /// </summary>
        private int foundRecordsCount;
        public int FoundRecordsCount
        {
            get
            {
                return this.foundRecordsCount;
            }
            set
            {
                this.foundRecordsCount = value;
            }
        }

        private System.Data.DataRow fileInfo;
        public System.Data.DataRow FileInfo
        {
            get
            {
                return this.fileInfo;
            }
            set
            {
                this.fileInfo = value;
            }
        }

        private Peldatro.RecordFileStream.FrameStream fileContent;
        public Peldatro.RecordFileStream.FrameStream FileContent
        {
            get
            {
                return this.fileContent;
            }
            set
            {
                this.fileContent = value;
            }
        }

        /// <summary>
        /// Создает экземпляр с указанным размером списка записей.
        /// </summary>
        /// <param name="foundRecordsCount"></param>
        public GetFrameStreamsInProgressArgs(int foundRecordsCount)
        {
            // The count-only form leaves both record fields null, so handlers must check FileInfo
            // and FileContent before using them.
            this.foundRecordsCount = foundRecordsCount;
            this.fileInfo = null;
            this.fileContent = null;
        }

        /// <summary>
        /// Создает экземпляр с указанным размером списка записей и свойствами найденной записи
        /// </summary>
        /// <param name="foundRecordsCount"></param>
        public GetFrameStreamsInProgressArgs(int foundRecordsCount, Peldatro.RecordFileStream.FrameStream file, System.Data.DataRow fileData)
        {
            // In the parameter list the stream comes before its DataRow, but they are stored in
            // FileContent and FileInfo respectively.
            this.foundRecordsCount = foundRecordsCount;
            this.fileInfo = fileData;
            this.fileContent = file;
        }
    }

    public class AlarmStatusChangedArgs : EventArgs
    {
        private AlarmType alarmSource;
        public AlarmType AlarmSource
        {
            get { return alarmSource; }
        }

        private bool isAlarmOn;
        public bool IsAlarmOn
        {
            get { return isAlarmOn; }
        }

        private UInt16 numberID;
        public UInt16 NumberID
        {
            get { return numberID; }
        }

        /// <summary>
        /// numberID defaults to 0 when the caller passes no identifier. None of the three values
        /// can change after construction, because the properties have no setters.
        /// </summary>
        public AlarmStatusChangedArgs(AlarmType alarmSource, bool isAlarmOn, UInt16 numberID = 0)
        {
            this.alarmSource = alarmSource;
            this.isAlarmOn = isAlarmOn;
            this.numberID = numberID;
        }
    }
}
