using System;
using System.Collections.Generic;

namespace RalveZo.Glyph.Analytics.Helper
{
    public class AnalyticsHelper
    {
        /// <summary>
        /// Shortens an error text to at most 98 characters and appends ":L&lt;n&gt;" when a line
        /// number is found. For a 150-character value with ":L123", 98 - 5 - 1 = 92 characters are
        /// kept, giving 92 + " " + ":L123" = 98.
        /// </summary>
        public static string TrimErrorAndGetLine(string value)
        {
            // A null value throws on the first Replace, and the catch returns null. A failure
            // partway through returns the value with the replacements made so far.
            try
            {
                // Remove common namespace prefixes and Revit command prefixes
                value = value.Replace("RalveZo.Glyph.", "");
                value = value.Replace("Revit.Commands.Sheets", "");
                value = value.Replace("Autodesk.Revit.DB.", "");
                // These patterns leave out the prefix removed above, so they only match after
                // those replacements. Keep them below them.
                value = value.Replace("Revit.Commands.Views.CreateLegendsByCategoryCommand.Execute(Document doc, IGlyphTaskSettings", ":wwer:");
                value = value.Replace("Revit.Commands.Views.CreateViewsByCategoryCommand.Execute(Document doc, IGlyphTaskSettings", ":avvt:");
                value = value.Replace("Revit.Commands.Views.CreateViewsByLevelCommand.Execute(Document doc, IGlyphTaskSettings", ":ba124:");
                value = value.Replace("Revit.Commands.Views.CreateViewsByRoomCommand.Execute(Document doc, IGlyphTaskSettings", ":12ynml:");
                value = value.Replace("Revit.Commands.Views.CreateViewsByScopeBoxCommand.Execute(Document doc, IGlyphTaskSettings", ":73ban:");
                value = value.Replace("Revit.Commands.Sheets.SheetCreationCommand.Execute(Document doc, IGlyphTaskSettings", ":93kc:");
                value = value.Replace("Revit.Commands.Sheets.SheetPackCommand.Execute(Document doc, IGlyphTaskSettings", ":loll:");
                value = value.Replace("Revit.Commands.Sheets.SheetImportCommand.Execute(Document doc, IGlyphTaskSettings", ":1jnv:");
                value = value.Replace("Revit.Commands.Tags.TagViewsByCategoryCommand.Execute(Document doc, IGlyphTaskSettings", ":basd9:");
                value = value.Replace("Revit.Commands.Dimensions.DimensionViewsByCategoryCommand.Execute(Document doc, IGlyphTaskSettings taskSettings, List`1 glyphElementUnits, Action`1 updat", ":oeiu:");
                
                // Replace common exception types with shortened versions
                value = value.Replace("Referencia a objeto no establecida como instancia de un objeto", "nullObject");
                // English and Spanish runtime messages map to the same token, so reports group the
                // same error whatever the user's locale.
                value = value.Replace("Object reference not set to an instance of an object", "nullObject");
                value = value.Replace("The given key was not present in the dictionary", "keyNotFound");
                value = value.Replace("System.ThrowHelper.ThrowKeyNotFoundExce", "keyNotFound");
                value = value.Replace("Index was out of range. Must be non-negative and less than the size of the collection", "indexout");
                value = value.Replace("El índice estaba fuera del intervalo. Debe ser un valor no negativo e inferior al tamaño de", "indexout");
                value = value.Replace("The referenced object is not valid, possibly because it has been deleted from the database, o", "objnonvalid");
                
                // Extract line number from stack trace before trimming
                string lineNumber = ExtractLineNumberFromStackTrace(value);
                
                // Trim to 98 characters
                if (value.Length > 98)
                {
                    // If we have a line number, try to include it in the trimmed value
                    if (!string.IsNullOrEmpty(lineNumber))
                    {
                        // A line number longer than 86 characters leaves maxLength at 10 or less.
                        // The value is then cut to 98 without it.
                        int maxLength = 98 - lineNumber.Length - 1; // -1 for space
                        if (maxLength > 10)
                        {
                            return value.Substring(0, maxLength) + " " + lineNumber;
                        }
                    }
                    return value.Substring(0, 98);
                }
                else
                {
                    // If we have a line number and there's space, append it
                    if (!string.IsNullOrEmpty(lineNumber))
                    {
                        // Here value is at most 98 characters. For 95 characters plus ":L123",
                        // combined is 101, so value is cut to 92 below.
                        string combined = value + " " + lineNumber;
                        if (combined.Length <= 98)
                        {
                            return combined;
                        }
                        // If combined is too long, trim the original value to make room
                        int maxLength = 98 - lineNumber.Length - 1;
                        // If there is no room, the value is returned unchanged without the line
                        // number.
                        if (maxLength > 10)
                        {
                            return value.Substring(0, maxLength) + " " + lineNumber;
                        }
                    }
                }
            }
            catch(Exception)
            {
                // If any error occurs, return the value as it stands
            }

            // Reached for short values without a line number and after any exception.
            return value;
        }
        
        /// <summary>
        /// Extracts line number from stack trace (e.g., "line 123" or ":line 123")
        /// </summary>
        /// <param name="stackTrace">The stack trace string</param>
        /// <returns>Line number string (e.g., ":L123") or null if not found</returns>
        private static string ExtractLineNumberFromStackTrace(string stackTrace)
        {
            // Patterns run from most to least specific. Regex.Match returns the first occurrence,
            // which in a .NET stack trace is the frame that threw. The result looks like ":L178".
            try
            {
                if (string.IsNullOrEmpty(stackTrace))
                    return null;
                
                // Try to match patterns like "line 123" or ":line 123"
                var lineMatch = System.Text.RegularExpressions.Regex.Match(stackTrace, @":line\s+(\d+)");
                if (lineMatch.Success)
                {
                    return ":L" + lineMatch.Groups[1].Value;
                }
                
                // Also try to match ".cs:line 123" pattern
                var csLineMatch = System.Text.RegularExpressions.Regex.Match(stackTrace, @"at\s+[^)]+\)\s+in\s+[^:]+:line\s+(\d+)");
                if (csLineMatch.Success)
                {
                    return ":L" + csLineMatch.Groups[1].Value;
                }
                
                // Alternative: match just "line 123" anywhere in the stack trace
                var lineMatch2 = System.Text.RegularExpressions.Regex.Match(stackTrace, @"(?:line|Line)[\s:]+(\d+)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                // Also accepts a colon as separator, as in "Line: 42".
                if (lineMatch2.Success)
                {
                    return ":L" + lineMatch2.Groups[1].Value;
                }
                
                // Try to match .cs file with line number (e.g., "UIWindowCreateSpaceParametersVM.cs:178")
                var csFilePattern = System.Text.RegularExpressions.Regex.Match(stackTrace, @"\.cs:(\d+)");
                // Last resort for a bare "File.cs:178" with no "line" word.
                if (csFilePattern.Success)
                {
                    return ":L" + csFilePattern.Groups[1].Value;
                }
            }
            catch (Exception)
            {
                // If parsing fails, return null
            }
            
            return null;
        }
    }
}
