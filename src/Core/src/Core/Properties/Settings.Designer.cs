namespace RalveZo.Glyph.Core.Properties;


[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.8.0.0")]
internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
{
    static Settings()
    {
        defaultInstance = (Settings)global::System.Configuration.SettingsBase.Synchronized(new Settings());
    }

    public static Settings Default
    {
        get
        {
            return defaultInstance;
        }
    }
}
