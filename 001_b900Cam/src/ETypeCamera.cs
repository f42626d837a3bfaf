namespace b900Cam
{
    /// <summary>
    /// тип камеры
    /// </summary>
    enum ETypeCamera
    {
        /// <summary>
        /// SDK камера
        /// </summary>
        CameraSDK = 0,
        /// <summary>
        /// API камера
        /// </summary>
        CameraAPI = 1,
        /// <summary>
        /// API камера с StreamSDK 
        /// </summary>
        CameraAPIStreamSDK = 2,
        /// <summary>
        /// камера с ZenroRel
        /// </summary>
        CameraZenroRel = 3
    }
}
