using System;
using System.IO;
using RalveZo.Glyph.Analytics;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Enums.Licensing;

namespace RalveZo.Glyph.Model
{
    /// <summary>
    /// The state of the Glyph app in this Revit session: units, language, which window is up, the user's consents.
    /// </summary>
    public class GlyphState
    {
        public static GlyphState Instance { get; } = new GlyphState();

        /// <summary>
        /// Where Glyph keeps its files; the environment variable GLYPH_DATA_DIRECTORY moves it.
        /// </summary>
        public static string DataDirectory =>
            Environment.GetEnvironmentVariable("GLYPH_DATA_DIRECTORY") is { Length: > 0 } dir
                ? dir
                : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RalveZo", "Glyph");

        public static string AnnotationCollisionDirectory => Path.Combine(DataDirectory, "AnnotationCollision");

        public static void EnsureDirectoriesExist()
        {
            Directory.CreateDirectory(DataDirectory);
            Directory.CreateDirectory(AnnotationCollisionDirectory);
        }

        /// <summary>
        /// The poster every error path reports through. Until a command sets it up with the session's details it has no
        /// measurement id and sends nothing, so reporting an error at startup never raises a second one.
        /// </summary>
        public RevitAnalyticsPoster AppAnalytics { get; set; } = new RevitAnalyticsPoster(null, null, "Glyph", null, null, null, null, null, null, null);
        public LicenseGlyphStatus LicenseStatus { get; set; }
        public RevitDisplayUnit RevitGlyphUnit { get; set; } = RevitDisplayUnit.Imperial;
        public string Language { get; set; } = "English_USA";
        public string AppVersion { get; set; }
        public bool CloseButtonClicked { get; set; }
        public bool IsRibbonUI { get; set; }
        public bool IsCopilotUI { get; set; }
        public bool IsCopilotDisabled { get; set; }
    }
}
