using System.Collections.Generic;
using RalveZo.Glyph.Model.Task;
using RalveZo.Glyph.Revit.PremadeItems;

namespace RalveZo.Glyph.Model.PremadeItems
{
    /// <summary>
    /// The task list a document gets the first time Glyph opens it: the premade tasks and bundles.
    /// </summary>
    public static class GlyphTaskDocumentBuilder
    {
        public static GlyphItemList BuildDefaultDocumentItems() => new GlyphItemList
        {
            Tasks = new List<GlyphTask>
            {
                new CreateViewsByLevelsTask(),
                new CreateViewsByRoomsTask(),
                new CreateViewsByScopeBoxesTask(),
                new CreateViewsByCategoryTask(),
                new CreateLegendsByCategoryTask(),
                new CreateSheetsByLevelTask(),
                new CreateSheetsByRoomTask(),
                new CreateSheetsByScopeBoxTask(),
                new CreateSheetsByCategoryTask(),
                new ImportSheetsByExcelTask(),
                new PlaceSheetsViewsBySheetTask(),
                new DimensionViewsByCategoryTask(),
                new DimensionViewsBySheetTask(),
                new TagSheetsByCategoryTaskTask(),
                new TagViewsByCategoryTaskTask()
            },
            Bundles = new List<GlyphBundle>
            {
                new AnnotateFloorPlansBundle(),
                new EnlargedPlansBundle(),
                new CurtainWallElevationsBundle()
            }
        };
    }
}
