using System;

namespace Peldatro.ExcelWrapper
{
    /// <summary>
    /// Сведения об установленном Microsoft Excel (COM-сервер "Excel.Application").
    /// </summary>
    public static class Constants
    {
        public const string ExcelProgID = "Excel.Application";

        public static bool IsExcelInstalled
        {
            get
            {
                try
                {
                    return Type.GetTypeFromProgID(ExcelProgID) != null;
                }
                catch (Exception)
                {
                    // no COM registry (not Windows)
                    return false;
                }
            }
        }
    }
}
