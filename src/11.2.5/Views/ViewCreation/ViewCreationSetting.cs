using System.Collections.Generic;
using RalveZo.Common.Enums.Revit;
using RalveZo.Glyph.Core.Enums;
using RalveZo.Glyph.Core.Models;
using RalveZo.Glyph.Core.Settings.NamingScheme;
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using RalveZo.Newtonsoft.Json;

namespace RalveZo.Glyph.Core.CommandSettings.Views
{
    [JsonObject]
    public class ViewCreationSetting
    {
        const double DefaultViewCropOffsetElevations = 0;

        const double DefaultViewCropOffset = 1;

        public ViewType ViewType { get; set; }

        public string ViewFamilyTypeId { get; set; }

        public bool MakeView { get; set; }

        public ViewCreationMode CreationModeSelected { get; set; }

        public string ParentViewIdSelected { get; set; }

        public NamingScheme ViewNaming { get; set; }

        public string ViewTemplate { get; set; }

        public double ViewCropOffset { get; set; }

        public RoomElevationHeight RoomElevationHeight { get; set; }

        public ElevationMarkerOption ElevationMarkerOption { get; set; }

        public ElevationDirection DirectionSelected { get; set; }
        
        public string RevitScheduleTemplateSelectedUniqueId { get; set; }

        public GlyphFilterSet ParameterSetter { get; set; }
        public List<RoomScheduleFilter> RoomScheduleFilters { get; set; }

        [JsonConstructor]
        ViewCreationSetting()
        {
        }

        public ViewCreationSetting(ViewType viewType)
        {
            ViewType = viewType;

            if (viewType == ViewType.Elevation)
            {
                ViewCropOffset = DefaultViewCropOffsetElevations;
            }
            else
            {
                ViewCropOffset = DefaultViewCropOffset;
            }
        }
    }
}
