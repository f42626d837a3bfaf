/*
 * Implements IPTZController as a no-op: every command returns at once without touching a camera,
 * and every query answers with null, false, an empty list or an options object full of false and
 * zero. Callers that may get this controller must therefore cope with null washer configurations,
 * null names, and empty preset, tour and button lists. No state is kept, so calls may come in any
 * order.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Data;

namespace Peldatro.Camera
{
    public class PTZControllerDummy : IPTZController
    {
        #region"Fields"
        #endregion

        #region IPTZController Members
        public void AutorunTour(Peldatro.Camera.IAMCamera cam)
        {
        }

        public WasherConfiguration CreateNewWasherOptions(IAMCamera cam)
        {
            // Both overloads return null instead of a configuration, whatever arguments they get,
            // so the result must be checked before use.
            return null;
        }

        public WasherConfiguration CreateNewWasherOptions(IAMCamera cam, int NumP, int WasherDelay, int WasherDuration, int WasherQuanto, int WasherInterval, int BrushDelay, int BrushDuration)
        {
            return null;
        }

        public string CreateWasherActionID(WasherConfiguration washerOptions)
        {
            return null;
        }

        /// <summary>
        /// The getter always yields null and the setter discards the value, so a path assigned here
        /// is never read back.
        /// </summary>
        public string dbPath
        {
            get
            {
                return null;
            }
            set
            {
                
            }
        }

        public void DellWasherOptions(WasherConfiguration opt)
        {
        }

        /// <summary>
        /// A fresh empty list is returned on each call, so callers can iterate or add to it without
        /// a null check.
        /// </summary>
        public List<int> GetAvalibleButtonForCamera(IAMCamera cam)
        {
            return new List<int>();
        }

        public void GetData(DataSet inDS, IAMCamera cam)
        {
        }

        public List<PresetDescription> GetPresetNameList(IAMCamera cam)
        {
            return new List<PresetDescription>();
        }

        public List<TourDescription> GetTourNameList(IAMCamera cam)
        {
            return new List<TourDescription>();
        }

        public WasherConfiguration GetWasherConfiguration(IAMCamera cam)
        {
            return null;
        }

        public void GoToDefaultPreset(Peldatro.Camera.IAMCamera cam)
        {
        }

        public void GoToPreset(Peldatro.Camera.IAMCamera cam, int PresetNum)
        {
            
        }

        public void GoToPresetFromButton(IAMCamera cam, int ButtonNum)
        {
        }

        public void SaveWasherOptions(WasherConfiguration opt)
        {

        }

        public void SetData(DataSet info, IAMCamera cam)
        {

        }

        public void StartDefaultTour(IAMCamera cam)
        {

        }

        public void StartTour(Peldatro.Camera.IAMCamera cam, int tourNum)
        {
            
        }

        public void StopTour(IAMCamera cam)
        {

        }

        /// <summary>
        /// Reports every tour number as unavailable.
        /// </summary>
        public bool TourIsAvaliable(IAMCamera cam, int NumT)
        {
            return false;
        }

        public string WasherTableName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Passes 35 arguments in seven groups, each one false followed by four zeros; what each
        /// position means is defined by the WasherConfigurationOptions constructor.
        /// </summary>
        public WasherConfigurationOptions GetWasherConfigurationOptions(IAMCamera cam)
        {
            return new WasherConfigurationOptions(false, 0, 0, 0, 0,
                                                  false, 0, 0, 0, 0,
                                                  false, 0, 0, 0, 0,
                                                  false, 0, 0, 0, 0,
                                                  false, 0, 0, 0, 0,
                                                  false, 0, 0, 0, 0,
                                                  false, 0, 0, 0, 0);
        }
        #endregion
    }
}
