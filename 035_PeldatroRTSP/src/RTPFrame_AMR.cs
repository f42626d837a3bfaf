using System;
using System.Linq;
using System.Threading;
using Microsoft.ApplicationBlocks.ExceptionManagement;
using log4net;
using VideoSource;
using Peldatro.SDP;

namespace Peldatro.RTSP
{
    /// <summary>
    /// Класс кадра RTP со звуком в формате AMR
    /// </summary>
    public class RTPFrame_AMR : RTPFrame
    {
        #region Вспомогательные поля и свойства -----------------------------
        /// <summary>
        /// Параметры формата, специфицированные формату AMR
        /// </summary>
        private AmrSpecificParameters amrSpecificParameters; 
        #endregion ----------------------------------------------------------



        #region Конструкторы ------------------------------------------------
        /// <summary>
        /// Инициализация кадра, соответствующего формату со звуком в формате AMR
        /// </summary>
        /// <param name="connParams">Параметры подключения к видеоисточнику</param>
        /// <param name="specificParameters">Параметры формата, специфицированные формату</param>
        /// <exception cref="ArgumentException">Параметры не определены</exception>
        public RTPFrame_AMR(ConString connParams, object specificParameters)
            : base(connParams)
        {
            if (specificParameters == null)
                throw new FormatSpecificParametersMissingException(connParams, StreamFormat.AMR);

            // A non-AMR parameters object gives null here, which then fails in Check when its
            // fields are read.
            this.amrSpecificParameters = specificParameters as AmrSpecificParameters;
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
                if (Check())
                {
                    //Составляем данные
                    byte[] payload = packetQueue.First().Value.Data;
                    byte cmr;

                    //Проверим на наличие другого бита CMR (первого) (наверное это редко бывает)
                    int cmr_count = 1;
                    // Byte 0 is the CMR; each table-of-contents byte with its top bit (F) set is
                    // followed by another, so this counts the entries.
                    while (cmr_count < payload.Length && ((payload[cmr_count] & 0x80) != 0))
                        cmr_count++;


                    int buffer_size;    //Размер окна копирования

                    //Начало таблицы описаний кадров
                    int start = 1;
                    //Указатель в полезных данных
                    int P = start + cmr_count;

                    for (int k = 0; k < cmr_count; k++)
                    {
                        buffer_size = 0;
                        cmr = payload[start + k];
                        // FT is bits 3..6 of the entry; the sizes below are the speech bytes per
                        // AMR mode 0..7, for example FT 7 is 31 bytes.
                        int FT = (cmr >> 3) & 0x0F;
                        switch (FT)
                        {
                            #region Типы кадров AMR ---------------
                            case 0: buffer_size = 12; break;
                            case 1: buffer_size = 13; break;
                            case 2: buffer_size = 15; break;
                            case 3: buffer_size = 17; break;
                            case 4: buffer_size = 19; break;
                            case 5: buffer_size = 20; break;
                            case 6: buffer_size = 26; break;
                            case 7: buffer_size = 31; break;
                            #endregion ----------------------------


                            default: log.Error("Неожиданное значение FT-битов ("+ FT + ") для формата AMR аудио от устройства " + connParams.ip); break;
                        }

                        // A frame that would run past the packet end stops the loop; frames
                        // already copied are still returned.
                        if (buffer_size > 0 && P + buffer_size > payload.Length)
                        {
                            log.Error("Недостаточная длина пакета (" + payload.Length + ") для кадра AMR аудио от устройства " + connParams.ip);
                            break;
                        }

                        if (buffer_size > 0)
                        {
                            
                            // payload.Length - 1 is enough because the output drops the CMR byte and
                            // each output frame is one header byte plus its data.
                            if (content == null || content.Length < payload.Length-1)
                                content = new byte[payload.Length - 1];
                            // Each frame is emitted as its own header byte, keeping FT and Q (mask
                            // 0x7C) and clearing the F bit.
                            content[edge++] = (byte)(cmr & 0x7C);
                            Buffer.BlockCopy(payload, P, content, edge, buffer_size);

                            edge += buffer_size;
                            P += buffer_size;
                        }
                    }
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception ex) { frameError.Add(new FrameDepacketizationException(connParams, StreamFormat.AMR, timestamp, ex)); }
            
            return edge;
        } 

        /// <summary>
        /// Проверяет данные кадра на наличие ошибок
        /// </summary>
        /// <returns>Истину, если ошибок нет</returns>
        protected override bool Check()
        {
            bool result = base.Check();

            if (result)
            {
                // Only octet-aligned AMR without CRC and in a single packet is accepted; anything
                // else is rejected and logged.
                if (this.amrSpecificParameters.OctetAlign != 1) { log.Error("Неожиданное значение octet_align (" + amrSpecificParameters.OctetAlign + ") для формата AMR аудио от устройства " + connParams.ip); result = false; }
                else if (this.amrSpecificParameters.Crc != 0) { log.Error("Неожиданное значение crc (" + amrSpecificParameters.Crc + ") для формата AMR аудио от устройства " + connParams.ip); result = false; }
                else if (packetQueue.Count > 1) { log.Error("Неожиданное количество пакетов (" + packetQueue.Count + ") для формата AMR аудио от устройства " + connParams.ip); result = false; }
            }
            
            return result;
        } 
        #endregion ------------------------------------------------------

        #region Описатель ---------------------------------------------------
        /// <summary>
        /// Описатель класса
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(RTPFrame_AMR));
        #endregion ----------------------------------------------------------
    }
}
