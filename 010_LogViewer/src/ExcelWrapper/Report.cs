/*
 * Drives Excel through late-bound COM to fill a report from a template. Open must come first: it
 * starts Excel and opens the template's first sheet. The cell and row methods then edit that
 * sheet, and Close saves the book under the report file name and shuts Excel down. Every COM call
 * goes through Call, so any failure reaches the caller as ExcelCallException.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace Peldatro.ExcelWrapper
{
    /// <summary>
    /// Отчёт Excel по шаблону: Open открывает шаблон, ячейки заполняются на первом листе,
    /// Close сохраняет книгу в файл отчёта и закрывает Excel.
    /// </summary>
    public class Report
    {
        /// <summary>
        /// File format code handed to SaveAs when the report is written.
        /// </summary>
        private const int xlExcel8 = 56;

        private string fileName;
        private string templateName;
        private dynamic excel;
        private dynamic workbook;
        private dynamic sheet;

        public Report(string fileName, string templateName)
        {
            this.fileName = fileName;
            this.templateName = templateName;
        }

        /// <summary>
        /// FileNotFoundException - нет шаблона; ExcelCallException - Excel не запустился или не открыл шаблон.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(templateName))
                throw new FileNotFoundException(templateName, templateName);
            Call(() =>
            {
                excel = Activator.CreateInstance(Type.GetTypeFromProgID(Constants.ExcelProgID));
                // Alerts are off so that SaveAs and Close do not stop on Excel's prompts.
                excel.DisplayAlerts = false;
                workbook = excel.Workbooks.Open(templateName);
                // Excel's Worksheets collection is 1-based, so index 1 is the first sheet.
                sheet = workbook.Worksheets[1];
            });
        }

        public void SetCellValue(string cell, string value)
        {
            // Value2 writes the raw value, without Excel's currency or date conversion.
            Call(() => sheet.Range[cell].Value2 = value);
        }

        /// <summary>Вставляет строки ("7:7") перед указанными.</summary>
        public void InsertRow(string rows)
        {
            Call(() => sheet.Rows[rows].Insert());
        }

        public void DeleteRow(string rows)
        {
            Call(() => sheet.Rows[rows].Delete());
        }

        public void SetCellBColor(Color color, string range)
        {
            // Excel takes an OLE color, so the System.Drawing color is converted first.
            Call(() => sheet.Range[range].Interior.Color = ColorTranslator.ToOle(color));
        }

        public void Close()
        {
            try
            {
                Call(() =>
                {
                    workbook.SaveAs(fileName, xlExcel8);
                    workbook.Close(false);
                });
            }
            finally
            {
                // This runs even when saving failed, so Excel is still quit and released. Errors
                // here are swallowed, so a save failure, if any, is the one that propagates.
                if (excel != null)
                {
                    try
                    {
                        excel.Quit();
                        Marshal.ReleaseComObject(excel);
                    }
                    catch (Exception)
                    {
                    }
                    // Clearing the fields means a second Close skips the quit, because excel is
                    // then null.
                    excel = workbook = sheet = null;
                }
            }
        }

        private static void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Every COM failure, whatever its type, is rethrown as ExcelCallException with the
                // original as inner exception.
                throw new ExcelCallException(ex);
            }
        }
    }
}
