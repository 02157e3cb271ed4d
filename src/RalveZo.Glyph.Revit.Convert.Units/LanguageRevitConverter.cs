using Autodesk.Revit.ApplicationServices;

namespace RalveZo.Glyph.Revit.Convert.Units
{
    public static class LanguageRevitConverter
    {
        /// <summary>
        /// Revit's language by its name ("English_USA", "German", ...), the form GlyphState keeps it in.
        /// </summary>
        public static string ConvertRevitLanguageToGlyphLanguage(LanguageType language) => language.ToString();
    }
}
