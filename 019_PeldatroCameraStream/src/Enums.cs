namespace Peldatro.CameraStream
{
    /// <summary>
    /// Lifecycle states of a device stream.
    /// </summary>
    public enum DeviceStreamState
    {
        /// <summary>
        /// Идет запуск стрима
        /// </summary>
        Starting=0,
        /// <summary>
        /// Стрим запущен
        /// </summary>
        Started,
        /// <summary>
        /// Стрим остановлен,запуск стрима открыт
        /// </summary>
        Stoped,
        /// <summary>
        /// У данного стрима не определено СТИК
        /// Сейчас это происходит если там выбраны исходящие адреса у того и у другого
        /// </summary>
        Undefined,

        /// <summary>
        /// Настройки стрима изменились
        /// С таким статусом стрим не создается
        /// </summary>
        Changed
    }

    /// <summary>
    /// Short-based so it fits the serialized frame records; detailed video kinds start at 0xa.
    /// </summary>
    public enum FrameType : short
    {
        Unknown = 0, Video = 1, Audio = 2,
        
        Video_I = 0xa,
        
        Video_P = 0xb,
        
        Video_B = 0xc,
        
        Video_S = 0xd,
        
        Video_Head = 0x14,
        
        VideoDecoder_Reset = 0x15,

        Audio_Meta = 0x16
    }
}
