using System;
using VideoSource;
using Peldatro.Camera;

namespace b900Cam.API
{
    /// <summary> Пустышка для ptz.</summary>
    public class PTZEmpty : IAMPTZ
    {
        #region Implementation of IAMPTZ

        /// <summary> Управление поворотом камеры вверх.</summary>
        /// <param name="speed">Скорость поворота камеры (1... 8).</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE Up(int speed)  { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Управление поворотом камеры вниз.</summary>
        /// <param name="speed">Скорость поворота камеры (1... 8).</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE Down(int speed) { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Управление поворотом камеры влево.</summary>
        /// <param name="speed">Скорость поворота камеры (1... 8).</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE Left(int speed) { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Управление поворотом камеры вправо.</summary>
        /// <param name="speed">Скорость поворота камеры (1... 8).</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE Right(int speed) { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановка поворота.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE Stop() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановка поворота вверх.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopUp() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановка поворота вниз.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopDown() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановка поворота влево.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopLeft() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановка поворота вправо.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopRight() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Отдалить объектив.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE ZoomPlus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Приблизить объектив.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE ZoomMinus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Прикрыть апертуру объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE IrisPlus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Открыть апертуру объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE IrisMinus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Увеличить фокусное расстояние объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE FocusPlus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Уменьшить фокусное расстояние объективе.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE FocusMinus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановить отдаление объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopZoomPlus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановить приближение объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopZoomMinus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановить закрытие апертуры объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopIrisPlus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Закончить открывание апертуры объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopIrisMinus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановить увеличение фокусного расстояния объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopFocusPlus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Остановить уменьшение фокусного расстояния объектива.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE StopFocusMinus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Включить дворник.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE BrushOn() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Выключить дворник.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE BrushOff() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Включить свет.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE LampOn() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Выключить свет.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE LampOff() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Автоматическая фокусировка.</summary>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE AutoFocus() { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Вызвать предустановленный кадр.</summary>
        /// <param name="id">Идентификатор предустановленного посада.</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE FixedPreset(int id) { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Удалить предустановленный кадр.</summary>
        /// <param name="id">Идентификатор предустановленного посада.</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE RemovePreset(int id) { return HHERR_CODE.HHERR_NONE; }

        /// <summary> Перейти к предустановленному кадру.</summary>
        /// <param name="id">Идентификатор предустановленного посада.</param>
        /// <returns>Код возврата.</returns>
        public HHERR_CODE GoToPreset(int id) { return HHERR_CODE.HHERR_NONE; }
        #endregion

        #region Implementation of IDisposable

        /// <summary> Освобождает все ресурсы ипользуемые данным классом.</summary>
        public void Dispose()
        {
       
        }
        #endregion
    }
}
