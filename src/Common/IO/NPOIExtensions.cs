/*
 * Converts an NPOI cell to a plain object according to its cell type: numbers come back as double,
 * text as string, booleans as bool and error cells as their error code.
 */
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using System;

namespace RalveZo.Common.IO
{
    public static class NPOIExtensions
    {
        public static object GetCellValue(this XSSFCell cell)
        {
            object value = null;

            switch (cell.CellType)
            {
                case CellType.Unknown:
                    {
                        value = cell.GetRawValue();
                        break;
                    }
                case CellType.Numeric:
                    {
                        value = cell.NumericCellValue;
                        break;
                    }
                case CellType.String:
                    {
                        value = cell.StringCellValue;
                        break;
                    }
                case CellType.Formula:
                    {
                        // A formula such as SUM(A1:A3) is returned as that text; the formula is
                        // not evaluated.
                        value = cell.CellFormula;
                        break;
                    }
                case CellType.Blank:
                    {
                        value = cell.StringCellValue;
                        break;
                    }
                case CellType.Boolean:
                    {
                        value = cell.BooleanCellValue;
                        break;
                    }
                case CellType.Error:
                    {
                        value = cell.ErrorCellValue;
                        break;
                    }
                default:
                    {
                        // Any cell type not listed above yields an empty string rather than null.
                        value = "";
                        break;
                    }
            }

            return value;

        }

    }
}
