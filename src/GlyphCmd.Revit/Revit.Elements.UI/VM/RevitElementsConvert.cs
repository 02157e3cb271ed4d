/*
 * Exposes Revit categories as integer keys that are computed once, when the static class is first
 * used. Most keys are the integer value of a BuiltInCategory member. The keys for view family
 * types and viewport types have no category behind them and come from string hash codes instead.
 */
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Convert.UI
{
    public static class EnumToIntConverter
    {
        #region Properties, Indexers

        /// <summary>
        /// Each initializer calls the stateless Convert method, so the textual order in which
        /// static initializers run does not affect the results.
        /// </summary>
        public static int LevelCategoryEnum { get; } = Convert(BuiltInCategory.OST_Levels);
        public static int ScopeBoxCategoryEnum { get; } = Convert(BuiltInCategory.OST_VolumeOfInterest);
        public static int RoomCategoryEnum { get; } = Convert(BuiltInCategory.OST_Rooms);
        public static int PhaseCategoryEnum { get; } = Convert(BuiltInCategory.OST_Phases);
        public static int DimensionCategoryEnum { get; } = Convert(BuiltInCategory.OST_Dimensions);
        public static int ViewCategoryEnum { get; } = Convert(BuiltInCategory.OST_Views);
        public static int SchedulesCategoryEnum { get; } = Convert(BuiltInCategory.OST_Schedules);
        public static int SheetCategoryEnum { get; } = Convert(BuiltInCategory.OST_Sheets);
        public static int TitleBlockCategoryEnum { get; } = Convert(BuiltInCategory.OST_TitleBlocks);
        public static int WallsCategoryEnum { get; } = Convert(BuiltInCategory.OST_Walls);
        public static int DoorsCategoryEnum { get; } = Convert(BuiltInCategory.OST_Doors);
        /// <summary>
        /// A string hash code is fixed only within one running process, so this key and the next
        /// should not be saved or compared across sessions.
        /// </summary>
        public static int ViewFamilyTypeEnum { get; } = typeof(ViewFamilyType).Name.GetHashCode();
        public static int ViewportTypeEnum { get; } = "VIEWPORT".GetHashCode();
        public static int GridsCategoryEnum { get; } = Convert(BuiltInCategory.OST_Grids);
        public static int FloorsCategoryEnum { get; } = Convert(BuiltInCategory.OST_Floors);
        public static int DuctsCategoryEnum { get; } = Convert(BuiltInCategory.OST_DuctCurves);
        public static int CeilingsCategoryEnum { get; } = Convert(BuiltInCategory.OST_Ceilings);
        public static int StructuralFoundationCategoryEnum { get; } = Convert(BuiltInCategory.OST_StructuralFoundation);
        public static int CaseworkCategoryEnum { get; } = Convert(BuiltInCategory.OST_Casework);
        public static int LightingFixtureCategoryEnum { get; } = Convert(BuiltInCategory.OST_LightingFixtures);
        public static int ElectricalEquipmentCategoryEnum { get; } = Convert(BuiltInCategory.OST_ElectricalEquipment);
        public static int ElectricalFixtureCategoryEnum { get; } = Convert(BuiltInCategory.OST_ElectricalFixtures);
        public static int PlumbingFixtureCategoryEnum { get; } = Convert(BuiltInCategory.OST_PlumbingFixtures);
        public static int RailingCategoryEnum { get; } = Convert(BuiltInCategory.OST_Railings);
        public static int WindowCategoryEnum { get; } = Convert(BuiltInCategory.OST_Windows);
        #endregion Properties, Indexers


        //From Enum To Int
        public static int Convert(BuiltInCategory builtInCategory)
        {
            int idInt = (int)builtInCategory;
            return idInt;
        }
    }
}
