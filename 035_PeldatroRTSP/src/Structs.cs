using System.Runtime.InteropServices;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Структура основного заголовка кадра 
    /// (Выровнено на размер слова)
    /// </summary>
    public struct MainHeader
    {
        /// <summary>
        /// Same fields as NativeMainHeader, but widened to int so the 3-byte offset and other
        /// values can be held unpacked.
        /// </summary>
        public int typeSpecific;
        public int fragmentOffset;
        public int type;
        public int q;
        public int width;
        public int height;
    }

    /// <summary>
    /// Byte-level layout of the main frame header; fragmentOffset is a fixed 3-byte array when
    /// marshalled, giving 8 bytes in all.
    /// </summary>
    public struct NativeMainHeader
    {
        /// <summary>
        /// Тип кадра видеопотока
        /// </summary>
        public byte typeSpecific;

        /// <summary>
        /// Смещение фрагментов
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)] public byte[] fragmentOffset;

        /// <summary>
        /// Тип подстройки
        /// </summary>
        public byte type;

        /// <summary>
        /// Коэффициент квантования
        /// </summary>
        public byte q;

        /// <summary>
        /// Ширина изображения
        /// (Биты до 9 для длины изображения)
        /// </summary>
        public byte width;

        /// <summary>
        /// Высота изображения
        /// (Биты до 9 для длины изображения)
        /// </summary>
        public byte height;
    }
}
