/*
 * Loads an .xlsx workbook from disk and lists its worksheets, so callers open a file with
 * GetWorkbookFromFile and pass the result to GetWorksheetsFromWorkbook.
 */
using System.Collections.Generic;
using System.IO;
using NPOI.XSSF.UserModel;
using RalveZo.Common.Utils;

namespace RalveZo.Common.IO
{
    public static class IO
    {
        public static IList<XSSFSheet> GetWorksheetsFromWorkbook(XSSFWorkbook workbook)
        {
            IList<XSSFSheet> worksheets = new List<XSSFSheet>();

            for (int i = 0; i < workbook.NumberOfSheets; i++)
            {
                // Only XSSFSheet instances are kept, in workbook order, so the list can hold fewer
                // entries than NumberOfSheets.
                if (workbook.GetSheetAt(i) is XSSFSheet worksheet)
                {
                    worksheets.Add(worksheet);
                }
            }

            return worksheets;
        }
        public static XSSFWorkbook GetWorkbookFromFile(string filepath)
        {
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            using (var stream = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                return new XSSFWorkbook(stream, false);
            }
        }
    }
}
