using System;

namespace b900Cam
{
    /// <summary>
    /// Желаемые настройки изображения по умолчанию
    /// </summary>
    [Serializable]
    public class b900ImageOptions : VideoSource.ImageOptions
    {
        private byte acutance;

        private byte red;

        private byte green;

        private byte blue;

        private byte gamma;

        private bool flip;

        private bool mirror;

        /// <summary>
        /// The mains frequency value. It is stored as given, with no range check.
        /// </summary>
        private int powerFreq;

        /// <summary>
        /// Инициализирует новый экземпляр класса B900ImageOptions
        /// </summary>
        public b900ImageOptions()
            : base()
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса B900ImageOptions
        /// </summary>
        /// <param name="Brightness">Яркость</param>
        /// <param name="Hue">Цветовой тон</param>
        /// <param name="Saturation">Насыщенность цветов</param>
        /// <param name="Contrast">Контрастность</param>
        public b900ImageOptions(byte Brightness, byte Hue, byte Saturation, byte Contrast)
            : base(Brightness, Hue, Saturation, Contrast)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса B900ImageOptions
        /// </summary>
        /// <param name="Brightness">Яркость</param>
        /// <param name="Hue">Цветовой тон</param>
        /// <param name="Saturation">Насыщенность цветов</param>
        /// <param name="Contrast">Контрастность</param>
        /// <param name="Acutance">Резкость (Акутанс)</param>
        /// <param name="Red">Красный</param>
        /// <param name="Blue">Синий</param>
        /// <param name="Gamma">Гамма</param>
        /// <param name="Flip">Перевернуть изображение</param>
        /// <param name="Mirror">Зеркальное отображение</param>
        public b900ImageOptions(byte Brightness, byte Hue, byte Saturation, byte Contrast, byte Acutance, byte Red, byte Blue, byte Gamma, bool Flip, bool Mirror, int PowerFreq)
            : base(Brightness, Hue, Saturation, Contrast)
        {
            acutance = Acutance;
            red = Red;
            blue = Blue;
            gamma = Gamma;
            this.flip = Flip;
            mirror = Mirror;
            powerFreq = PowerFreq;
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса B900ImageOptions
        /// </summary>
        /// <param name="Brightness">Яркость</param>
        /// <param name="Hue">Цветовой тон</param>
        /// <param name="Saturation">Насыщенность цветов</param>
        /// <param name="Contrast">Контрастность</param>
        /// <param name="Acutance">Резкость (Акутанс)</param>
        /// <param name="Red">Красный</param>
        /// <param name="Green">Зеленый</param>
        /// <param name="Blue">Синий</param>
        /// <param name="Gamma">Гамма</param>
        /// <param name="Flip">Перевернуть изображение</param>
        /// <param name="Mirror">Зеркальное отображение</param>
        public b900ImageOptions(byte Brightness, byte Hue, byte Saturation, byte Contrast, byte Acutance, byte Red, byte Green, byte Blue, byte Gamma, bool Flip, bool Mirror, int PowerFreq)
            : base(Brightness, Hue, Saturation, Contrast)
        {
            acutance = Acutance;
            red = Red;
            green = Green;
            blue = Blue;
            gamma = Gamma;
            this.flip = Flip;
            mirror = Mirror;
            powerFreq = PowerFreq;
        }

        /// <summary>
        /// Резкость (Акутанс)
        /// </summary>
        public byte Acutance
        {
            get
            {
                return acutance;
            }
            set
            {
                acutance = value;
            }
        }

        /// <summary>
        /// Красный
        /// </summary>
        public byte Red
        {
            get
            {
                return red;
            }
            set
            {
                red = value;
            }
        }

        /// <summary>
        /// Зеленый
        /// </summary>
        public byte Green
        {
            get
            {
                return green;
            }
            set
            {
                green = value;
            }
        }

        /// <summary>
        /// Синий
        /// </summary>
        public byte Blue
        {
            get
            {
                return blue;
            }
            set
            {
                blue = value;
            }
        }

        /// <summary>
        /// Гамма
        /// </summary>
        public byte Gamma
        {
            get
            {
                return gamma;
            }
            set
            {
                gamma = value;
            }
        }

        /// <summary>
        /// Перевернуть изображение
        /// </summary>
        public bool Flip
        {
            get
            {
                return flip;
            }
            set
            {
                flip = value;
            }
        }

        /// <summary>
        /// Зеркальное отображение
        /// </summary>
        public bool Mirror
        {
            get
            {
                return mirror;
            }
            set
            {
                mirror = value;
            }
        }

        /// <summary>
        /// Частота питающей сети
        /// </summary>
        public int PowerFreq
        {
            get
            {
                return powerFreq;
            }
            set
            {
                powerFreq = value;
            }
        }

        /// <summary>
        /// Копирует в новый объект с обратной привязкой
        /// </summary>
        /// <returns>Возвращает объект класса B900ImageOptions</returns>
        public override object Clone()
        {
            return new b900ImageOptions()
            {
                acutance = acutance,
                blue = blue,
                Brightness = this.Brightness,
                Contrast = this.Contrast,
                gamma = gamma,
                Hue = this.Hue,
                red = red,
                green = green,
                Saturation = this.Saturation,
                flip = flip,
                mirror = mirror,
                powerFreq = powerFreq
            };
        }
    }
}
