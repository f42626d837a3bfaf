using Peldatro.BSeries.CamSettings;

namespace b900Cam
{
    /// <summary>
    /// Класс для локального хранения конфигурации параметров видеодатчиков
    /// </summary>
    public class ChannelSensorConfig
    {
        /// <summary>
        /// These four-element defaults stay in place for whichever format the constructor does not
        /// receive.
        /// </summary>
        private SENSOR_CONFIG[] channelConfig = new SENSOR_CONFIG[4];
        private SENSOR_CONFIG_NEW[] channelConfigNew = new SENSOR_CONFIG_NEW[4];
        private bool isNewConfig;
        /// <summary>
        /// One entry per channel of the array passed in to the constructor.
        /// </summary>
        private bool[] configChangedStatus = new bool[4];

        /// <summary>
        /// Количество каналов с видеодатчиками
        /// </summary>
        public int ChannelCount
        {
            get
            {
                if (!IsNewConfig)
                    return channelConfig.Length;
                else return channelConfigNew.Length;
            }
        }

        /// <summary>
        /// Используется не просто конфигурация видеодатчика, а NEW конфигурация
        /// </summary>
        public bool IsNewConfig
        {
            get
            {
                return isNewConfig;
            }
        }

        /// <summary>
        /// Конфигурация видеодатчика изменялась?
        /// </summary>
        public bool[] ConfigChangedStatus
        {
            get
            {
                // This is the internal array itself, not a copy. Each entry reflects only the most
                // recent SetChannelConfig call for that channel.
                return configChangedStatus;
            }
        }

        /// <summary>
        /// Конструктор 
        /// </summary>
        /// <param name="config">конфигурация видеодатчика, которая будет использоваться
        /// для работы классом</param>
        public ChannelSensorConfig(SENSOR_CONFIG[] config)
        {
            // The caller's array is kept by reference, so later changes made through
            // SetChannelConfig are also seen by the caller.
            channelConfig = config;
            configChangedStatus = new bool[config.Length];
            isNewConfig = false;
        }

        /// <summary>
        /// Конструктор 
        /// </summary>
        /// <param name="config">конфигурация видеодатчика, которая будет использоваться
        /// для работы классом</param>
        public ChannelSensorConfig(SENSOR_CONFIG_NEW[] config)
        {
            channelConfigNew = config;
            configChangedStatus = new bool[config.Length];
            isNewConfig = true;
        }

        /// <summary>
        /// Возвращает старую конфигурацию видеодатчика
        /// </summary>
        /// <param name="channel">Номер видеодатчика</param>
        /// <returns>Конфигурация видеодатчика</returns>
        public SENSOR_CONFIG GetChannelConfig(uint channel)
        {
            // An out-of-range channel returns a default instance instead of throwing.
            if (channel < channelConfig.Length)
                return channelConfig[channel];
            else return new SENSOR_CONFIG();
        }

        /// <summary>
        /// Задает новые параметры видеодатчика, проверяя, изменились ли они относительно
        /// исходных
        /// </summary>
        /// <param name="channel">Номер видеодатчика</param>
        /// <param name="conf">Конфигурация видеодатчика</param>
        public void SetChannelConfig(uint channel, SENSOR_CONFIG conf)
        {
            // The bound is checked against the array of the format in use.
            if (channel < ChannelCount)
            {
                if (isNewConfig)
                {
                    // The comparison is made in the old format, so the stored NEW entry is
                    // converted before it is compared with conf.
                    if (conf != SENSOR_CONFIG_NEW.ConvertToSensorConfig(channelConfigNew[channel]))
                    {
                        configChangedStatus[channel] = true;
                        // The stored NEW entry is updated in place from conf, not replaced.
                        channelConfigNew[channel].FillFromSensorConfig(conf);
                    }
                    else configChangedStatus[channel] = false;
                }
                else
                {
                    if (conf != channelConfig[channel])
                    {
                        configChangedStatus[channel] = true;
                        channelConfig[channel] = conf;
                    }
                    else configChangedStatus[channel] = false;

                }
            }
        }

        /// <summary>
        /// Возвращает NEW конфигурацию видеодатчика
        /// </summary>
        /// <param name="channel">Номер видеодатчика</param>
        /// <returns>NEW конфигурация видеодатчика</returns>
        public SENSOR_CONFIG_NEW GetChannelConfigNew(uint channel)
        {
            if (channel < channelConfigNew.Length)
                return channelConfigNew[channel];
            else return new SENSOR_CONFIG_NEW();
        }

    }
}
