using System;
using System.Runtime.Serialization;
using Peldatro.DifferentPublishExceptions;

namespace Peldatro.BDSeries
{
    /// <summary>
    /// Ошибка, возникающая при установке параметров 
    /// "Цифрового Панорамирования, Наклона и Масштабирования" FishEye-объектива 
    /// </summary>
    [Serializable()]
    public class SetDewarpFishEyeImageException : DifferentPublishException
    {
        #region constructors
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов ширину картинки,
        /// высоту картинки, панорамирование, наклон и масштаб
        /// </summary>
        /// <param name="destinationWidth">Ширина картинки</param>
        /// <param name="destinationHeight">Высота картинки</param>
        /// <param name="pan">Панорамирование</param>
        /// <param name="tilt">Наклон</param>
        /// <param name="zoom">Масштаб</param>
        public SetDewarpFishEyeImageException(int destinationWidth, int destinationHeight, int pan, int tilt, float zoom)
            : base(String.Format(Exceptions.ErrorMessages.SetDewarpFishEyeImageException, 
                destinationWidth, destinationHeight, pan, tilt, zoom))
        {
            // The arguments fill slots in order: width {0}, height {1}, pan {2}, tilt {3}, zoom
            // {4}. For example, 640, 480, 90, 45, 1.5 fill those five slots. zoom is formatted
            // with the current culture, so 1.5 can appear as 1,5. The message names no device.
            base.publishVariant = PublishVariants.alwaysWriteToLog;
        }
        /// <summary>
        /// Стандартный конструктор, принимает в качестве аргументов ширину картинки,
        /// высоту картинки, панорамирование, наклон, масштаб  и внутреннее исключение
        /// </summary>
        /// <param name="destinationWidth">Ширина картинки</param>
        /// <param name="destinationHeight">Высота картинки</param>
        /// <param name="pan">Панорамирование</param>
        /// <param name="tilt">Наклон</param>
        /// <param name="zoom">Масштаб</param>
        /// <param name="inner">Внутреннее исключение</param>
        public SetDewarpFishEyeImageException(int destinationWidth, int destinationHeight, int pan, int tilt, float zoom, Exception inner)
            : base(String.Format(Exceptions.ErrorMessages.SetDewarpFishEyeImageException, 
                    destinationWidth, destinationHeight, pan, tilt, zoom), inner) 
        { 
            // Same slot order and culture-dependent zoom formatting as the constructor above, with
            // inner kept as the cause.
            base.publishVariant = PublishVariants.alwaysWriteToLog; 
        }
        /// <summary>
        /// Конструктор, используемый для сериализации исключения
        /// </summary>
        /// <param name="info">Объект, содержащий сериализованную информацию об исключении</param>
        /// <param name="context">Объект, содержащий контекстную информацию об источнике или целевом объекте</param>
        protected SetDewarpFishEyeImageException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }
        #endregion
    }
}
