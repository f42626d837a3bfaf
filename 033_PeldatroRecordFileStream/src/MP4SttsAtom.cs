/*
 * Holds the time-to-sample table: rows of count and duration in timescale units that run-length
 * encode sample durations. Parse reads a count and 8-byte rows, AddTableRow appends rows and keeps
 * size in step, and ToByteArray writes them back. MP4StblAtom walks these rows to compute frame
 * start times and builds them in FrameTableSet.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using VideoSource;

namespace Peldatro.RecordFileStream
{
    /// <summary>
    /// Описывает соответствия между отсчетами времени и параметрами выборок
    /// (базируется на ISO/IEC 14496-12 и ISO/IEC 14496-15 [6]).
    /// Каждый из 32-битных целых без знака содержит счетчик sample_count
    /// последовательных выборок с одной и той же длительностью.
    /// Этот счетчик сопровождается 32-битным целым числом sample_delta,
    /// которое задает длительность каждой выборки в единицах времени.
    /// Записи отсчетов времени объединяются в таблице для уменьшения размера и
    /// обеспечения возможности прямого доступа. Записи в этой таблице организованы так,
    /// что индекс отсчета времени является возрастающей последовательностью.
    /// </summary>
    public class MP4SttsAtom : MP4Atom
    {
        private int number_of_entries;
        private List<TimeToSampleTableRow> time_to_sample_table;

        public List<TimeToSampleTableRow> TimeToSampleTable
        {
            get { return time_to_sample_table; }
            set { time_to_sample_table = value; }
        }

        /// <summary>
        /// Gives the duration of the last row, which applies to the final samples, or 0 when there
        /// is no table. Parse and AddTableRow create the list only together with at least one row.
        /// </summary>
        public int LastFrameDuration
        {
            get
            {
                if (time_to_sample_table != null)
                {
                    return time_to_sample_table.Last().duration;
                }
                return 0;
            }
        }

        #region "Методы"

        public MP4SttsAtom(string id, long size, long position) : base(id, size, position) { }

        public MP4SttsAtom() : base("stts", 0, 0)
        {
            number_of_entries = 0;
            // Size starts with 4 for the count field.
            size += 4;
        }

        protected override void Parse(byte[] buffer, string streamName)
        {
            int position = 0;
            base.Parse(buffer, ref position);
            number_of_entries = (int)ToolsClass.ReadBytes(buffer, ref position, 4);
            // Rows are 8 bytes, so a count beyond the remaining bytes divided by 8 is rejected
            // before reading.
            if (number_of_entries > (buffer.Length - position) / 8)
            {
                throw new InvalidDataException("Число записей превышает размер атома");
            }
            if (number_of_entries > 0)
            {
                time_to_sample_table = new List<TimeToSampleTableRow>();
                for (int i = 0; i < number_of_entries; i++)
                {
                    time_to_sample_table.Add(new TimeToSampleTableRow((int)ToolsClass.ReadBytes(buffer, ref position, 4), (int)ToolsClass.ReadBytes(buffer, ref position, 4)));
                }
            }
        }

        /// <summary>
        /// Each row adds 8 bytes for count and duration. Rows are kept in order, and sample times
        /// follow that order.
        /// </summary>
        public void AddTableRow(TimeToSampleTableRow row)
        {
            if (time_to_sample_table == null)
            {
                time_to_sample_table = new List<TimeToSampleTableRow>();
            }
            time_to_sample_table.Add(row);
            number_of_entries += 1;
            size += 8;
        }

        #region "Перегрузки"

        public override byte[] ToByteArray()
        {
            byte[] byteArray = base.ToByteArrayWithFlags();
            // The body is sized as size minus the header, which must equal 4 plus 8 per row.
            byte[] buffer = new byte[size - byteArray.Length];
            int position = 0;

            ToolsClass.WriteBytes(number_of_entries, buffer, ref position, 4);

            if (time_to_sample_table != null)
            {
                foreach (var item in time_to_sample_table)
                {
                    ToolsClass.WriteBytes(item.count, buffer, ref position, 4);
                    ToolsClass.WriteBytes(item.duration, buffer, ref position, 4);
                }
            }


            using (MemoryStream stream = new MemoryStream())
            {
                stream.Write(byteArray, 0, byteArray.Length);
                stream.Write(buffer, 0, buffer.Length);
                return stream.ToArray();
            }
        }

        #endregion

        #endregion

        /// <summary>
        /// Значения count и duration не могут быть равны нулю.
        /// </summary>
        public class TimeToSampleTableRow
        {
            /// <summary>
            /// Example: count 3 and duration 40 at timescale 1000 mean three samples of 40 ms each,
            /// starting 0, 40 and 80 ms after the row's first sample.
            /// </summary>
            public int count;
            public int duration;

            public TimeToSampleTableRow(int count, int duration)
            {
                this.count = count;
                this.duration = duration;
            }
        }
    }
}
