/*
 * Collects the ViewCreationSetting entries of a view-creation task. The list lives in a private
 * property marked JsonProperty so Json.NET saves it, while AllViewCreationSettings exposes the
 * same list to code and is left out of JSON. Each Create method adds one default setting for a
 * view type, named with a localized suffix, and returns this so calls chain. For example, new
 * ViewCreationSettings().CreateFloorPlanViewSetting(t, true).CreateSectionViewSetting(t, false)
 * holds a Plan setting and then a Section setting, in that order. AddSetting appends a setting
 * built elsewhere.
 */
using System.Collections.Generic;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.LanguageConverter;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using Newtonsoft.Json;

namespace RalveZo.Glyph.Model.CommandSettings.Views
{
    [JsonObject]
    public class ViewCreationSettings : IGlyphTaskSettings
    {
        /// <summary>
        /// Returns the stored list itself, so adding or removing through it changes what gets
        /// saved.
        /// </summary>
        [JsonIgnore]
        public List<ViewCreationSetting> AllViewCreationSettings => creationSettings;

        /// <summary>
        /// Private but marked JsonProperty, so Json.NET still reads and writes it.
        /// </summary>
        [JsonProperty]
        List<ViewCreationSetting> creationSettings { get; set; } = new List<ViewCreationSetting>();

        #region constructor

        [JsonConstructor]
        public ViewCreationSettings()
        {
        }

        #endregion

        #region create individual settings

        /// <summary>
        /// Floor plans map to ViewType.Plan.
        /// </summary>
        public ViewCreationSettings CreateFloorPlanViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.Plan, LanguageConverter.LanguageConverter.FloorPlanString());
        }

        public ViewCreationSettings CreateCeilingPlanViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.ReflectedCeilingPlan, LanguageConverter.LanguageConverter.CeilingPlanString());
        }

        public ViewCreationSettings CreateStructuralPlanViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.StructuralPlan, LanguageConverter.LanguageConverter.StructuralPlanString());
        }

        public ViewCreationSettings CreateAreaPlanViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.AreaPlan, LanguageConverter.LanguageConverter.AreaPlanString());
        }

        public ViewCreationSettings CreateElevationViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.Elevation, LanguageConverter.LanguageConverter.ElevationString());
        }

        public ViewCreationSettings CreateSectionViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.Section, LanguageConverter.LanguageConverter.SectionString());
        }

        public ViewCreationSettings CreateDetailViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.Detail, LanguageConverter.LanguageConverter.DetailViewString());
        }

        public ViewCreationSettings Create3DViewSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.ThreeD, LanguageConverter.LanguageConverter.ThreeDViewString());
        }

        /// <summary>
        /// Room schedules map to ViewType.Schedule.
        /// </summary>
        public ViewCreationSettings CreateRoomScheduleSetting(TaskObject taskObject, bool defaultMakeView)
        {
            return CreateViewSetting(defaultMakeView, taskObject, ViewType.Schedule, LanguageConverter.LanguageConverter.ScheduleString());
        }

        #endregion


        /// <summary>
        /// The crop default comes from ViewCreationSetting(viewType), the name from
        /// NamingScheme.MakeDefaultNaming with the suffix, and ViewTemplate is set to the string
        /// "-1". All other fields keep their defaults.
        /// </summary>
        private ViewCreationSettings CreateViewSetting(bool makeView, TaskObject taskObject, ViewType viewType, string viewNameSuffix)
        {
            var viewCreationSetting = new ViewCreationSetting(viewType)
            {
                MakeView = makeView,
                ViewNaming = NamingScheme.MakeDefaultNaming(taskObject, viewNameSuffix),
                ViewTemplate = "-1"
            };

            // No check for an existing entry of the same type, so calling a Create method twice
            // adds two settings.
            creationSettings.Add(viewCreationSetting);

            return this;
        }

        /// <summary>
        /// Appends the given setting as is, without checking for duplicates, and returns this for
        /// chaining.
        /// </summary>
        public ViewCreationSettings AddSetting(ViewCreationSetting settingToAdd)
        {
            creationSettings.Add(settingToAdd);

            return this;
        }
    }
}
