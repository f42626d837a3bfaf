/*
 * Fixed sizes for the record-file header structures. The ByValArray marshaling attribute and the
 * header constructor use the reserve lengths to size byte arrays, so changing a value changes the
 * binary layout that is read and written.
 */
namespace Peldatro.RecordFileStream
{
    public abstract class DraviniaRecordConstant
    {
        // максимум символов в device name
        public const int DRAVINIA_DEVICE_NAME_LENGTH = 50;

        // длина резерва для значимого поля для целочисленных типов 
        public const int DRAVINIA_FILE_HEAD_STORE_BEG_RESERVE_LENGTH = 47;

        // длина резерва для значимого поля для целочисленных типов
        // DRAVINIA_FILE_HEAD_STORE_END
        public const int DRAVINIA_FILE_HEAD_STORE_END_RESERVE_LENGTH = 22;

        // максимум потоков в файле
        public const int DRAVINIA_MAX_STREAM_NUM = 6;

        // длина для формата (описания)
        public const int DRAVINIA_STREAM_FORMAT_LENGTH = 10;

        // длина для целочисленных типов
        // DRAVINIA_FRAME_HEAD
        public const int DRAVINIA_FRAME_HEAD_STORE_RESERVE_LENGTH = 25;
    }
}
