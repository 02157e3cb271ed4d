/*
 * Checks the tag category helpers against a RevitModel document. A wall or door category maps to
 * its tag category and back, levels have no tag category, and the document holds exactly one door
 * tag type.
 */
using Autodesk.Revit.DB;
using RalveZo.Revit.Annotations;
using Xunit;

namespace RalveZo.Glyph.Tests
{
    public class RevitUtilTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a new model.
        /// </summary>
        private readonly RevitModel _model = new RevitModel();

        [Fact]
        public void TagCategoriesPairWithTheirModelCategories()
        {
            var doc = _model.Document;
            Assert.Equal(BuiltInCategory.OST_WallTags, TagUtil.GetTagCategoryFromCategory(doc, BuiltInCategory.OST_Walls));
            Assert.Equal(BuiltInCategory.OST_Doors, TagUtil.GetCategoryFromTagCategory(doc, BuiltInCategory.OST_DoorTags));
            Assert.Equal(BuiltInCategory.OST_PipeCurves, TagUtil.GetCategoryFromTagCategory(doc, BuiltInCategory.OST_PipeTags));
            Assert.Equal(BuiltInCategory.INVALID, TagUtil.GetTagCategoryFromCategory(doc, BuiltInCategory.OST_Levels));
            Assert.Equal("Door Tag", Assert.Single(TagUtil.GetAllTagTypesByBuiltInCategory(doc, BuiltInCategory.OST_DoorTags)).Name);
        }
    }
}
