using System;
using System.IO;
using Newtonsoft.Json;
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

        /// <summary>The poster every error path reports through; the commands set it up with the session's details.</summary>
        public RevitAnalyticsPoster AppAnalytics { get; set; }
        public LicenseGlyphStatus LicenseStatus { get; set; }
        public RevitDisplayUnit RevitGlyphUnit { get; set; } = RevitDisplayUnit.Imperial;
        public string Language { get; set; } = "English_USA";
        public string AppVersion { get; set; }
        public bool CloseButtonClicked { get; set; }
        public bool IsRibbonUI { get; set; }
        public bool IsCopilotUI { get; set; }
        public bool IsCopilotDisabled { get; set; }

        /// <summary>The version of the licence agreement this build ships with.</summary>
        public const string EULAVersion = "1.0";

        public bool AreAnalyticsValuesSet { get; set; }
        /// <summary>The user has answered whether Glyph may send analytics.</summary>
        public bool AreAnalyticsAccepted { get; set; }
        /// <summary>The user lets Glyph send analytics.</summary>
        public bool AreAnalyticsEnabled { get; set; }
        /// <summary>The company turns analytics off for all its users (environment variable GLYPH_COMPANY_ANALYTICS_DISABLED=true).</summary>
        public bool AreCompanyAnalyticsDisabled { get; set; } =
            string.Equals(Environment.GetEnvironmentVariable("GLYPH_COMPANY_ANALYTICS_DISABLED"), "true", StringComparison.OrdinalIgnoreCase);
        public bool IsTheEULAAccepted { get; set; }
        public bool IsUpdateEULAAvailable { get; set; }

        /// <summary>The user's saved answers, in Preferences.json of the data directory.</summary>
        private class Preferences
        {
            public bool? AnalyticsEnabled { get; set; }
            public string AcceptedEULAVersion { get; set; }
        }

        private static string PreferencesPath => Path.Combine(DataDirectory, "Preferences.json");

        /// <summary>The saved answers; a file that cannot be read is read as no file.</summary>
        private static Preferences ReadPreferences()
        {
            try
            {
                return JsonConvert.DeserializeObject<Preferences>(File.ReadAllText(PreferencesPath)) ?? new Preferences();
            }
            catch (Exception)
            {
                return new Preferences();
            }
        }

        private static void SavePreferences(Preferences preferences)
        {
            EnsureDirectoriesExist();
            File.WriteAllText(PreferencesPath, JsonConvert.SerializeObject(preferences));
        }

        public static bool AreGlyphAnalyticsAccepted() => ReadPreferences().AnalyticsEnabled.HasValue;
        public static bool AreGlyphAnalyticsEnabled() => ReadPreferences().AnalyticsEnabled == true;
        public static bool HasEULABeenAcceptedOrSeen() => !string.IsNullOrEmpty(ReadPreferences().AcceptedEULAVersion);
        public static bool HasTheEULABeenUpdated() => ReadPreferences().AcceptedEULAVersion != EULAVersion;

        /// <summary>Saves the user's analytics answer ("true" or "false").</summary>
        public void AcceptAnalytics(string analyticsEnabled)
        {
            var preferences = ReadPreferences();
            preferences.AnalyticsEnabled = bool.TryParse(analyticsEnabled, out var enabled) && enabled;
            SavePreferences(preferences);
            AreAnalyticsAccepted = true;
            AreAnalyticsEnabled = preferences.AnalyticsEnabled.Value && !AreCompanyAnalyticsDisabled;
        }

        /// <summary>Saves that the user accepted this version of the licence agreement, with their analytics answer.</summary>
        public void AcceptAndSaveEULAVersionAndAnalytics(string analyticsEnabled)
        {
            AcceptAnalytics(analyticsEnabled);
            var preferences = ReadPreferences();
            preferences.AcceptedEULAVersion = EULAVersion;
            SavePreferences(preferences);
            IsTheEULAAccepted = true;
            IsUpdateEULAAvailable = false;
        }
    }
}
