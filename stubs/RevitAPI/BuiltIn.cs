// Stand-in for Revit's API (RevitAPI.dll): the built-in categories and parameters the add-in names.
// Category values are Revit's own where the add-in compares them with literals; the rest are distinct stand-in values.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Lists a small part of Revit's built-in categories and parameters and gives categories
    /// English names and annotation or internal grouping from fixed tables.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Walls = -2000011,
        OST_Windows = -2000014,
        OST_Doors = -2000023,
        OST_Floors = -2000032,
        OST_Roofs = -2000035,
        OST_Ceilings = -2000038,
        OST_Lines = -2000051,
        OST_Furniture = -2000080,
        OST_Columns = -2000100,
        OST_Stairs = -2000120,
        OST_Topography = -2001340,
        OST_StairsRailing = -2000126,
        OST_Railings = -2000127,
        OST_GenericAnnotation = -2000150,
        OST_GenericModel = -2000151,
        OST_Rooms = -2000160,
        OST_CurtainWallPanels = -2000170,
        OST_CurtainWallMullions = -2000171,
        OST_CurtainGrids = -2000321,
        OST_Grids = -2000220,
        OST_Levels = -2000240,
        OST_Dimensions = -2000260,
        OST_Assemblies = -2000267,
        OST_Views = -2000279,
        OST_TitleBlocks = -2000280,
        OST_TextNotes = -2000300,
        OST_SectionBox = -2000301,
        OST_CurtaSystem = -2000340,
        OST_WindowTags = -2000450,
        OST_DoorTags = -2000460,
        OST_RoomTags = -2000480,
        OST_Viewports = -2000510,
        OST_Elev = -2000535,
        OST_Viewers = -2000538,
        OST_ScheduleGraphics = -2000570,
        OST_Schedules = -2000573,
        OST_LegendComponents = -2000575,
        OST_Phases = -2000820,
        OST_BrokenSectionAnnotation = -2000990,
        OST_Casework = -2001000,
        OST_ElectricalEquipment = -2001040,
        OST_ElectricalFixtures = -2001060,
        OST_LightingFixtures = -2001120,
        OST_MechanicalEquipment = -2001140,
        OST_PlumbingFixtures = -2001160,
        OST_MedicalEquipment = -2001268,
        OST_ProjectBasePoint = -2001271,
        OST_StructuralFoundation = -2001300,
        OST_StructuralFraming = -2001320,
        OST_StructuralColumns = -2001330,
        OST_SpecialityEquipment = -2001350,
        OST_RvtLinks = -2001352,
        OST_Sheets = -2003100,
        OST_MEPSpaces = -2003600,
        OST_MultiCategoryTags = -2005050,
        OST_WallTags = -2005301,
        OST_VolumeOfInterest = -2006000,
        OST_DuctCurves = -2008000,
        OST_DuctTags = -2008003,
        OST_DuctTerminal = -2008013,
        OST_FlexDuctCurves = -2008020,
        OST_FlexDuctTags = -2008021,
        OST_Wire = -2008039,
        OST_PipeCurves = -2008044,
        OST_PipeTags = -2008046,
        OST_FlexPipeCurves = -2008050,
        OST_FlexPipeTags = -2008051,
        OST_PipeInsulations = -2008122,
        OST_DuctInsulations = -2008123,
        OST_CableTray = -2008130,
        OST_FabricationHangers = -2008193,
        OST_FabricationPipework = -2008208,
        OST_Rebar = -2009000,
    }

    internal static class BuiltInCategoryNames
    {
        private static readonly HashSet<BuiltInCategory> Annotation = new HashSet<BuiltInCategory> { BuiltInCategory.OST_GenericAnnotation, BuiltInCategory.OST_Dimensions, BuiltInCategory.OST_TextNotes, BuiltInCategory.OST_WindowTags, BuiltInCategory.OST_DoorTags, BuiltInCategory.OST_RoomTags, BuiltInCategory.OST_Viewports, BuiltInCategory.OST_Elev, BuiltInCategory.OST_TitleBlocks, BuiltInCategory.OST_WallTags, BuiltInCategory.OST_MultiCategoryTags, BuiltInCategory.OST_DuctTags, BuiltInCategory.OST_PipeTags, BuiltInCategory.OST_FlexDuctTags, BuiltInCategory.OST_FlexPipeTags, BuiltInCategory.OST_Grids, BuiltInCategory.OST_Levels, BuiltInCategory.OST_ScheduleGraphics, BuiltInCategory.OST_LegendComponents, BuiltInCategory.OST_Viewers, BuiltInCategory.OST_BrokenSectionAnnotation, BuiltInCategory.OST_Lines };
        private static readonly HashSet<BuiltInCategory> Internal = new HashSet<BuiltInCategory> { BuiltInCategory.OST_Views, BuiltInCategory.OST_Sheets, BuiltInCategory.OST_Schedules, BuiltInCategory.OST_SectionBox, BuiltInCategory.OST_Phases, BuiltInCategory.OST_ProjectBasePoint, BuiltInCategory.OST_RvtLinks, BuiltInCategory.OST_VolumeOfInterest };
        /// <summary>
        /// Revit takes this from each category's CategoryType; here only the categories in the
        /// fixed set count as annotation.
        /// </summary>
        internal static bool IsAnnotation(BuiltInCategory c) => Annotation.Contains(c);
        internal static bool IsInternal(BuiltInCategory c) => Internal.Contains(c);
        /// <summary>
        /// Names are always English here, whatever Application.Language is, and a category missing
        /// from the switch gives its enum member name, while Revit gives a display name in the
        /// language it runs in.
        /// </summary>
        internal static string Name(BuiltInCategory c)
        {
            switch (c)
            {
                case BuiltInCategory.OST_Assemblies: return "Assemblies";
                case BuiltInCategory.OST_BrokenSectionAnnotation: return "Broken Section Annotation";
                case BuiltInCategory.OST_CableTray: return "Cable Tray";
                case BuiltInCategory.OST_Casework: return "Casework";
                case BuiltInCategory.OST_Ceilings: return "Ceilings";
                case BuiltInCategory.OST_Columns: return "Columns";
                case BuiltInCategory.OST_CurtaSystem: return "Curtain Systems";
                case BuiltInCategory.OST_CurtainGrids: return "Curtain Panel Grids";
                case BuiltInCategory.OST_CurtainWallMullions: return "Curtain Wall Mullions";
                case BuiltInCategory.OST_CurtainWallPanels: return "Curtain Wall Panels";
                case BuiltInCategory.OST_Dimensions: return "Dimensions";
                case BuiltInCategory.OST_DoorTags: return "Door Tags";
                case BuiltInCategory.OST_Doors: return "Doors";
                case BuiltInCategory.OST_DuctCurves: return "Ducts";
                case BuiltInCategory.OST_DuctInsulations: return "Duct Insulations";
                case BuiltInCategory.OST_DuctTags: return "Duct Tags";
                case BuiltInCategory.OST_DuctTerminal: return "Air Terminals";
                case BuiltInCategory.OST_ElectricalEquipment: return "Electrical Equipment";
                case BuiltInCategory.OST_ElectricalFixtures: return "Electrical Fixtures";
                case BuiltInCategory.OST_Elev: return "Elevations";
                case BuiltInCategory.OST_FabricationHangers: return "Fabrication Hangers";
                case BuiltInCategory.OST_FabricationPipework: return "Fabrication Pipework";
                case BuiltInCategory.OST_FlexDuctCurves: return "Flex Ducts";
                case BuiltInCategory.OST_FlexDuctTags: return "Flex Duct Tags";
                case BuiltInCategory.OST_FlexPipeCurves: return "Flex Pipes";
                case BuiltInCategory.OST_FlexPipeTags: return "Flex Pipe Tags";
                case BuiltInCategory.OST_Floors: return "Floors";
                case BuiltInCategory.OST_Furniture: return "Furniture";
                case BuiltInCategory.OST_GenericAnnotation: return "Generic Annotation";
                case BuiltInCategory.OST_GenericModel: return "Generic Models";
                case BuiltInCategory.OST_Grids: return "Grids";
                case BuiltInCategory.OST_LegendComponents: return "Legend Components";
                case BuiltInCategory.OST_Levels: return "Levels";
                case BuiltInCategory.OST_LightingFixtures: return "Lighting Fixtures";
                case BuiltInCategory.OST_Lines: return "Lines";
                case BuiltInCategory.OST_MEPSpaces: return "Spaces";
                case BuiltInCategory.OST_MechanicalEquipment: return "Mechanical Equipment";
                case BuiltInCategory.OST_MedicalEquipment: return "Medical Equipment";
                case BuiltInCategory.OST_MultiCategoryTags: return "Multi Category Tags";
                case BuiltInCategory.OST_Phases: return "Phases";
                case BuiltInCategory.OST_PipeCurves: return "Pipes";
                case BuiltInCategory.OST_PipeInsulations: return "Pipe Insulations";
                case BuiltInCategory.OST_PipeTags: return "Pipe Tags";
                case BuiltInCategory.OST_PlumbingFixtures: return "Plumbing Fixtures";
                case BuiltInCategory.OST_ProjectBasePoint: return "Project Base Point";
                case BuiltInCategory.OST_Railings: return "Top Rails";
                case BuiltInCategory.OST_Rebar: return "Rebar";
                case BuiltInCategory.OST_Roofs: return "Roofs";
                case BuiltInCategory.OST_RoomTags: return "Room Tags";
                case BuiltInCategory.OST_Rooms: return "Rooms";
                case BuiltInCategory.OST_RvtLinks: return "RVT Links";
                case BuiltInCategory.OST_ScheduleGraphics: return "Schedule Graphics";
                case BuiltInCategory.OST_Schedules: return "Schedules";
                case BuiltInCategory.OST_SectionBox: return "Section Box";
                case BuiltInCategory.OST_Sheets: return "Sheets";
                case BuiltInCategory.OST_SpecialityEquipment: return "Specialty Equipment";
                case BuiltInCategory.OST_Stairs: return "Stairs";
                case BuiltInCategory.OST_Topography: return "Topography";
                case BuiltInCategory.OST_StairsRailing: return "Railings";
                case BuiltInCategory.OST_StructuralColumns: return "Structural Columns";
                case BuiltInCategory.OST_StructuralFoundation: return "Structural Foundation";
                case BuiltInCategory.OST_StructuralFraming: return "Structural Framing";
                case BuiltInCategory.OST_TextNotes: return "Text Notes";
                case BuiltInCategory.OST_TitleBlocks: return "Title Blocks";
                case BuiltInCategory.OST_Viewers: return "Views";
                case BuiltInCategory.OST_Viewports: return "Viewports";
                case BuiltInCategory.OST_Views: return "Views";
                case BuiltInCategory.OST_VolumeOfInterest: return "Scope Boxes";
                case BuiltInCategory.OST_WallTags: return "Wall Tags";
                case BuiltInCategory.OST_Walls: return "Walls";
                case BuiltInCategory.OST_WindowTags: return "Window Tags";
                case BuiltInCategory.OST_Windows: return "Windows";
                case BuiltInCategory.OST_Wire: return "Wires";
                default: return c.ToString();
            }
        }
    }

    /// <summary>
    /// Lists only the parameters named here, a small part of Revit's enumeration.
    /// </summary>
    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_MARK = -1001000,
        ASSEMBLY_NAME = -1001001,
        CEILING_HEIGHTABOVELEVEL_PARAM = -1001002,
        COMPONENT_COUNT = -1001003,
        CURVE_ELEM_LENGTH = -1001004,
        DATUM_TEXT = -1001005,
        DOOR_WIDTH = -1001006,
        FAMILY_LEVEL_PARAM = -1001007,
        FAMILY_TOP_LEVEL_OFFSET_PARAM = -1001008,
        FLOOR_ATTR_THICKNESS_PARAM = -1001009,
        FLOOR_HEIGHTABOVELEVEL_PARAM = -1001010,
        HOST_ID_PARAM = -1001011,
        ID_PARAM = -1001012,
        IS_VISIBLE_PARAM = -1001013,
        LEGEND_COMPONENT = -1001014,
        LEGEND_COMPONENT_VIEW = -1001015,
        LEVEL_UP_TO_LEVEL = -1001016,
        OWNER_VIEW_ID = -1001017,
        PHASE_CREATED = -1001018,
        PHASE_DEMOLISHED = -1001019,
        ROOM_AREA = -1001020,
        ROOM_IS_PLACED = -1001021,
        ROOM_NAME = -1001022,
        ROOM_NUMBER = -1001023,
        SHEET_NAME = -1001024,
        SHEET_NUMBER = -1001025,
        STAIRS_BASE_LEVEL_PARAM = -1001026,
        SYMBOL_ID_PARAM = -1001027,
        SYMBOL_NAME_PARAM = -1001028,
        TEXT_SIZE = -1001029,
        VIEWER_ANNOTATION_CROP_ACTIVE = -1001030,
        VIEWER_BOUND_OFFSET_FAR = -1001031,
        VIEWER_COLOR_FILL_SCHEMA_ID = -1001032,
        VIEWER_CROP_REGION_VISIBLE = -1001033,
        VIEWER_SHEET_NUMBER = -1001034,
        VIEWER_SHOW_PARAMETERS = -1001035,
        VIEWER_VOLUME_OF_INTEREST_CROP = -1001036,
        VIEWPORT_ALLOWS_ADDITIONAL_PLACEMENTS = -1001037,
        VIEWPORT_ATTR_LABEL_TAG = -1001038,
        VIEWPORT_ATTR_SHOW_EXTENSION_LINE = -1001039,
        VIEWPORT_ATTR_SHOW_LABEL = -1001040,
        VIEWPORT_DETAIL_NUMBER = -1001041,
        VIEWPORT_SHEET_NUMBER = -1001042,
        VIEW_DESCRIPTION = -1001043,
        VIEW_DETAIL_LEVEL = -1001044,
        VIEW_DISCIPLINE = -1001045,
        VIEW_FAMILY = -1001046,
        VIEW_NAME = -1001047,
        VIEW_PHASE = -1001048,
        VIEW_SCALE = -1001049,
        VIEW_SCALE_PULLDOWN_METRIC = -1001050,
        VIEW_TEMPLATE_FOR_SCHEDULE = -1001051,
        VIEW_TYPE = -1001052,
        VOLUME_OF_INTEREST_NAME = -1001053,
        WALL_ATTR_WIDTH_PARAM = -1001054,
        WALL_BASE_OFFSET = -1001055,
        WALL_HEIGHT_TYPE = -1001056,
        WALL_TOP_OFFSET = -1001057,
        WALL_USER_HEIGHT_PARAM = -1001058,
        ELEM_TYPE_PARAM = -1001059,
    }
}
