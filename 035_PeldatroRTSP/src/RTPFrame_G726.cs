/*
 * Turns the G.726 audio carried in RTP packets into one frame. The base class first gathers the
 * frame bytes. For 16, 24, 32 and 40 kbit/s the code words in each byte or group of bytes are then
 * reordered into a new array, which replaces content; any other bitrate leaves the data as it is.
 * Errors other than a thread abort are added to frameError, and the base byte count is still
 * returned.
 */
using System;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using VideoSource;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Класс кадра RTP со звуком в формате G.726
    /// </summary>
    public class RTPFrame_G726 : RTPFrame
    {
        #region Конструкторы ------------------------------------------------
        /// <summary>
        /// Инициализация кадра RTP со звуком в формате G.726
        /// </summary>
        /// <param name="connParams">Параметры подключения к видеоисточнику</param>
        /// <param name="bitrate">Битрейт отдельноё данных кодека, бит в секунду</param>
        /// <exception cref="ArgumentException">Параметры подключения не определены</exception>
        public RTPFrame_G726(ConString connParams, int bitrate) : base(connParams)
        {
            // Bitrate picks the reordering branch in GetFrameContent; only 16000, 24000, 32000 and
            // 40000 change the data.
            this.Bitrate = bitrate;
        }
        #endregion ----------------------------------------------------------



        #region Открытые методы ---------------------------------------------
        /// <summary>
        /// Создаёт кадр видеосжатия
        /// </summary>
        /// <param name="content">Массив данных кадра видеосжатия</param>
        /// <returns>Объём полученных данных в байтах</returns>
        /// <exception cref="VideoException">Ошибка формирования кадра</exception>
        public override int GetFrameContent(ref byte[] content)
        {
            int edge = 0;

            try
            {
                //Формируем общий проект кадра
                edge = base.GetFrameContent(ref content);

                #region Реформирование кадра в корректный вид -----------
                // n counts the bytes not yet handled and i indexes both content and buffer, so
                // each output group keeps the offset of its input group.
                int n = edge;
                int i = 0;
                // buffer is exactly edge bytes long, while content from the base call may be
                // longer than the data it holds.
                byte[] buffer = new byte[n];

                switch (Bitrate)
                {
                    case 16000: //2 бита данных
                        while (n > 0)
                        {
                            // At 16 kbit/s the four 2-bit fields of a byte are reversed: 0x1B (00
                            // 01 10 11) becomes 0xE4 (11 10 01 00).
                            buffer[i] = (byte)(
                                ((content[i] & 3) << 6) |
                                ((content[i] & 12) << 2) |
                                ((content[i] & 48) >> 2) |
                                ((content[i] & 192) >> 6));
                            i++;
                            n--;
                        }
                        break;

                    case 24000: //3 бита данных
                        // At 24 kbit/s eight 3-bit codes fill three bytes, so the bits are moved
                        // as one three-byte group and only full groups enter the loop.
                        while (n > 2)
                        {
                            byte b1 = content[i];
                            byte b2 = content[i + 1];
                            byte b3 = content[i + 2];
                            buffer[i] = (byte)(((b1 & 7) << 5) | ((b1 & 56) >> 1) | ((b2 & 1) << 1) | ((b1 & 128) >> 7));
                            buffer[i + 1] = (byte)(((b1 & 64) << 1) | ((b2 & 14) << 3) | ((b2 & 112) >> 3) | ((b3 & 2) >> 1));
                            buffer[i + 2] = (byte)(((b3 & 1) << 7) | ((b2 & 128) >> 1) | ((b3 & 28) << 1) | ((b3 & 224) >> 5));
                            i += 3;
                            n -= 3;
                        }
                        break;

                    case 32000: //4 бита данных
                        while (n > 0)
                        {
                            // At 32 kbit/s the two nibbles swap places, so 0x3A becomes 0xA3.
                            buffer[i] = (byte)(((content[i] & 15) << 4) | ((content[i] & 240) >> 4));
                            i++;
                            n--;
                        }
                        break;

                    case 40000: //5 бит данных
                        // At 40 kbit/s eight 5-bit codes fill five bytes, and each full five-byte
                        // group is rearranged as a whole.
                        while (n > 4)
                        {
                            byte b1 = content[i];
                            byte b2 = content[i + 1];
                            byte b3 = content[i + 2];
                            byte b4 = content[i + 3];
                            byte b5 = content[i + 4];
                            buffer[i] = (byte)(((b1 & 31) << 3) | ((b2 & 3) << 1) | ((b1 & 128) >> 7));
                            buffer[i + 1] = (byte)(((b1 & 96) << 1) | ((b2 & 124) >> 1) | ((b3 & 8) >> 3));
                            buffer[i + 2] = (byte)(((b3 & 7) << 5) | ((b2 & 128) >> 3) | ((b4 & 1) << 3) | ((b3 & 224) >> 5));
                            buffer[i + 3] = (byte)(((b3 & 16) << 3) | ((b4 & 62) << 1) | ((b5 & 6) >> 1));
                            buffer[i + 4] = (byte)(((b5 & 1) << 7) | ((b4 & 192) >> 1) | ((b5 & 248) >> 3));
                            i += 5;
                            n -= 5;
                        }
                        break;

                    default:    //Прочие битрейты - данные без изменений
                        // Here the array from the base call is kept, and its length may exceed
                        // edge.
                        buffer = content;
                        break;
                }
                // Content is passed by ref so that the caller gets the new array in the reordered
                // cases.
                content = buffer;
                #endregion ------------------------------------------------
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { frameError.Add(new FrameDepacketizationException(connParams, StreamFormat.G726, timestamp, ex)); }

            // edge is the byte count from the base call and is returned even if the reordering
            // threw.
            return edge;
        }
        #endregion ----------------------------------------------------------
    }
}
