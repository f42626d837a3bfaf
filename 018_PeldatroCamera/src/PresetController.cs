using System;
using DBManager;
using Peldatro.ApplicationEnviroment;
using System.Windows.Forms;

namespace Peldatro.Camera
{
   /// <summary>
    /// Описатель Tour
    /// </summary>
    public class TourDescription
    {
        /// <summary>
        /// Наименование Tour
        /// </summary>
        public string Name { get { return name; } set { name = value; } }            
        /// <summary>
        /// Номер Tour в базе
        /// </summary>
        public int NumT { get { return numt; } set { numt = value; } }
        /// <summary>
        /// По умолчанию
        /// </summary>
        public bool ByDefault { get { return byDefault; } set { byDefault = value; } }
        /// <summary>
        /// Наименование Tour
        /// </summary>
        private string name = "";
        /// <summary>
        /// Defaults to 0 until set.
        /// </summary>
        private int numt;
        /// <summary>
        /// Defaults to false until set.
        /// </summary>
        private bool byDefault;

        /// <summary>
        /// Shown by list and combo box controls.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// Описатель Preset
    /// </summary>
    public class PresetDescription : ICloneable
    {
        /// <summary>
        /// Наименование Preset
        /// </summary>
        public string Name { get { return name; } set { name = value; } }
        /// <summary>
        /// Номер Preset в базе
        /// </summary>
        public int NumP { get { return nump; } set { nump = value; } }
        /// <summary>
        /// Наименование Preset
        /// </summary>
        private string name = "";
        /// <summary>
        /// Defaults to 0 until set.
        /// </summary>
        private int nump;

        /// <summary>
        /// конструктор
        /// </summary>
        /// <param name="nump">номер Preset в базе</param>
        /// <param name="name">имя Preset</param>
        public PresetDescription(int nump, string name)
        {
            this.nump = nump;
            this.name = name;
        }

        /// <summary>
        /// Нужно для корректного отображения в окне, где Preset из Tour, а также в comboBox
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return Name;
        }

        #region ICloneable Members

        /// <summary>
        /// Clone
        /// </summary>
        public object Clone()
        {
            // A string is immutable, so sharing name between copies is harmless.
            return new PresetDescription(nump, name);
        }

        #endregion
    }
}
