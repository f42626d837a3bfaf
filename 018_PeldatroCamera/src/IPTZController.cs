/*
 * Declares the contract for PTZ management above direct motor commands: going to presets,
 * including presets bound to buttons, starting and stopping tours, listing presets and tours, and
 * creating, saving and deleting washer configurations, with most calls taking the IAMCamera they
 * act on.
 */
using System.Collections.Generic;
using System.Data;
using VideoSource;
namespace Peldatro.Camera
{
    public interface IPTZController
    {
        void GetData(DataSet inDS, IAMCamera cam);
        void SetData(DataSet info, IAMCamera cam);
        string WasherTableName { get; }
		void GoToPresetFromButton(IAMCamera cam,int ButtonNum);

        void AutorunTour(IAMCamera cam);

        /// <summary>
        /// Создает опции для моечной щетки и возвращает из ID
        /// </summary>
        /// <param name="washerOptions">ссылка на опции моечной щетки</param>
        /// <returns>ID моечной щетки</returns>
        string CreateWasherActionID(WasherConfiguration washerOptions);

        List<int> GetAvalibleButtonForCamera(IAMCamera cam);
        string dbPath { get; set; }
        List<PresetDescription> GetPresetNameList(IAMCamera cam);
        List<TourDescription> GetTourNameList(IAMCamera cam);
        void GoToDefaultPreset(IAMCamera cam);
        void GoToPreset(IAMCamera cam, int PresetNum);
        /// <summary>
        /// Deleting and saving take only a WasherConfiguration and no camera argument, unlike the
        /// getters and creators around them.
        /// </summary>
        void DellWasherOptions(WasherConfiguration opt);
        void SaveWasherOptions(WasherConfiguration opt);
        WasherConfiguration GetWasherConfiguration(IAMCamera cam);
        WasherConfigurationOptions GetWasherConfigurationOptions(IAMCamera cam);
		void StartDefaultTour(IAMCamera cam);
        void StartTour(IAMCamera cam, int tourNum);
        void StopTour(IAMCamera cam);
        bool TourIsAvaliable(IAMCamera cam, int NumT);
        WasherConfiguration CreateNewWasherOptions(IAMCamera cam);
        /// <summary>
        /// This overload receives the preset number and the washer and brush timings as plain
        /// integers, while the one-argument overload takes only the camera.
        /// </summary>
        WasherConfiguration CreateNewWasherOptions(IAMCamera cam,int NumP, int WasherDelay, int WasherDuration, int WasherQuanto, int WasherInterval, int BrushDelay, int BrushDuration);
    }
}
