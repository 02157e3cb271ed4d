/*
 * Holds the settings for creating one kind of view: type, family type, naming, template, crop
 * offsets, elevation and schedule options, and sorting. The public constructor picks the default
 * crop offset from the view type. The four per-side crop offsets start at -1, meaning unset, and
 * GetCropOffsetTupleClockWise resolves them against the single ViewCropOffset.
 */
using System.Collections.Generic;
using RalveZo.Common.Enums.Revit;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using Newtonsoft.Json;

namespace RalveZo.Glyph.Model.CommandSettings.Views
{
    [JsonObject]
    public class ViewCreationSetting
    {
        /// <summary>
        /// Crop offset given to elevation settings by the public constructor.
        /// </summary>
        const double DefaultViewCropOffsetElevations = 0;

        /// <summary>
        /// Crop offset given to every non-elevation view type.
        /// </summary>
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
        /// <summary>
        /// -1 marks this side as unset; GetCropOffsetTupleClockWise treats any negative value the
        /// same way.
        /// </summary>
        public double ViewCropOffsetNorth { get; set; } = -1;
        public double ViewCropOffsetEast { get; set; } = -1;
        public double ViewCropOffsetSouth { get; set; } = -1;
        public double ViewCropOffsetWest { get; set; } = -1;
        public string RevitScheduleTemplateSelectedName { get; set; }
        public bool AvoidDuplicateViews { get; set; }
        public bool IsOrientationEnabled { get; set; }
        public ViewOrientationEnum SelectedViewOrientation { get; set; }
        public double ElevationMarkerOffset { get; set; }
        public bool IsSortingOutputEnabled { get; set; }
        public ViewSortingOption SelectedViewSortingOption { get; set; }
        public string SelectedSortingParameterName { get; set; }
        public GlyphAssemblyScheduleSet AssemblyScheduleSet { get; set; }

        /// <summary>
        /// The crop offsets clockwise from the top (north, east, south, west); a side left unset (-1) takes the single ViewCropOffset.
        /// </summary>
        public (double top, double right, double bottom, double left) GetCropOffsetTupleClockWise()
        {
            // Example: with ViewCropOffset 1, north 0.5 and the other sides -1, the result is
            // (0.5, 1, 1, 1). A side set to 0 stays 0, because only negatives fall back.
            double Side(double offset) => offset < 0 ? ViewCropOffset : offset;
            return (Side(ViewCropOffsetNorth), Side(ViewCropOffsetEast), Side(ViewCropOffsetSouth), Side(ViewCropOffsetWest));
        }

        /// <summary>
        /// Private constructor that Json.NET uses through the attribute; ViewCropOffset is then 0
        /// if the JSON lacks it, not the per-type default.
        /// </summary>
        [JsonConstructor]
        ViewCreationSetting()
        {
        }

        public ViewCreationSetting(ViewType viewType)
        {
            ViewType = viewType;

            // Only ViewType.Elevation gets the elevation default; sections, plans and all other
            // types get 1.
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
