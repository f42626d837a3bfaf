namespace b900Cam.Support
{
    /// <summary>
    /// Стандартные параметры записи для камеры.
    /// </summary>
    public sealed class RecordOptionsStandart
    {
        /// <summary>
        /// Значение по умолчанию для времени записи одного файла пакета.
        /// </summary>
        public int PackageTimeDefault { get; private set; }

        /// <summary>
        /// Значение по умолчанию для размера одного файла пакета.
        /// </summary>
        public int PackageSizeDefault { get; private set; }


        /// <summary>
        /// Минимальное значение параметра "Время записи одного файла пакета".
        /// </summary>
        public int PackageTimeMin { get; private set; }

        /// <summary>
        /// Maximum for the "time of one package file" value.
        /// </summary>
        public int PackageTimeMax { get; private set; }

        /// <summary>
        /// Минимальное значение параметра "Размер одного файла пакета".
        /// </summary>
        public int PackageSizeMin { get; private set; }

        /// <summary>
        /// Максимальное значние параметра "Размер одного файла пакета".
        /// </summary>
        public int PackageSizeMax { get; private set; }


        /// <summary>
        /// Параметр "Время записи одного файла пакета" поддерживается?
        /// </summary>
        public bool PackageTimeSupported { get; private set; }

        /// <summary>
        /// Параметр "Размер одного файла пакета" поддерживается?
        /// </summary>
        public bool PackageSizeSupported { get; private set; }


        /// <summary>
        /// Задать значения по умолчанию. 
        /// </summary>
        private void SetDefaultValue(int packageTime, int packageSize)
        {
            this.PackageTimeDefault = packageTime;
            this.PackageSizeDefault = packageSize;
        }

        /// <summary>
        /// Задать доступные значения для параметров.
        /// </summary>
        private void SetAvailableValue(int packageTimeMin, int packageTimeMax, int packageSizeMin, int packageSizeMax)
        {
            this.PackageTimeMin = packageTimeMin;
            this.PackageTimeMax = packageTimeMax;

            this.PackageSizeMin = packageSizeMin;
            this.PackageSizeMax = packageSizeMax;
        }

        /// <summary>
        /// Задать поддержку параметров записи.
        /// </summary>
        private void SetSupportedValue(bool packageTime, bool packageSize)
        {
            this.PackageTimeSupported = packageTime;
            this.PackageSizeSupported = packageSize;
        }

        /// <summary>
        /// Стандартные параметры записи для камеры.
        /// </summary>
        /// <param name="camModel">Тип камеры.</param>
        public static RecordOptionsStandart Distribute(string camModel, b900FirmwareVersion firmwareVersion = null)
        {            
            // The model and firmware arguments are not read. Every camera gets the same time range
            // 1..300, size range 1..160 and defaults 10 and 5.
            RecordOptionsStandart options = new RecordOptionsStandart();

            options.SetSupportedValue(true, true);
            options.SetAvailableValue(1, 300, 1, 160);
            options.SetDefaultValue(10, 5);

            return options;
        }
    }
}
