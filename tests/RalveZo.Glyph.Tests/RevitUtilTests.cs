using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Revit.Annotations;
using RalveZo.Revit.Comparers;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Geometry;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Rooms;
using Xunit;

namespace RalveZo.Glyph.Tests
{
    public class RevitUtilTests
    {
        private readonly RevitModel _model = new RevitModel();

        [Fact]
        public void RoomBoundariesComeBackAsClosedLoopsAndOffsetOutwards()
        {
            var room = Assert.Single(RoomUtil.GetAllPlacedBoundRooms(_model.Document));
            var loop = Assert.Single(RoomUtil.GetRoomBoundaries(room));
            Assert.False(loop.IsOpen());

            // the walls are 8 in thick, so the finish face sits 4 in inside the wall lines
            var inner = 20 - 8.0 / 12;
            Assert.Equal(2 * (inner + (10 - 8.0 / 12)), loop.GetExactLength(), 6);

            var outer = RoomUtil.GetRoomOuterBoundary(room, 1.0);
            Assert.Equal(loop.GetExactLength() + 8, outer.GetExactLength(), 6);
        }

        [Fact]
        public void BoundingBoxOfElementsSpansThemAll()
        {
            var box = BoundingBoxUtil.MakeBoundingBoxFromElements(null, _model.Walls.Cast<Element>().ToList());
            var half = 4.0 / 12;
            Assert.True(box.Min.IsAlmostEqualTo(new XYZ(-half, -half, 0)));
            Assert.True(box.Max.IsAlmostEqualTo(new XYZ(20 + half, 10 + half, 10)));
            Assert.Equal(new XYZ(10, 5, 5).ToString(), BoundingBoxUtil.GetBoundingBoxCenter(box).ToString());

            var solid = box.ToSolid();
            Assert.Equal(6, solid.Faces.Size);
            Assert.Equal(box.GetWidth() * box.GetHeight() * box.GetZHeight(), solid.Volume, 6);
        }

        [Fact]
        public void WallHeightIsDimensionedBetweenItsBottomAndTopFaces()
        {
            var wall = _model.Walls[0];
            ViewSection section;
            using (var t = new Transaction(_model.Document, "Section"))
            {
                t.Start();
                var box = new BoundingBoxXYZ { Min = new XYZ(-15, -1, -5), Max = new XYZ(15, 15, 5) };
                var placement = Transform.Identity;
                placement.Origin = new XYZ(10, -5, 0);
                placement.BasisX = XYZ.BasisX; placement.BasisY = XYZ.BasisZ; placement.BasisZ = -XYZ.BasisY;
                box.Transform = placement;
                section = ViewSection.CreateSection(_model.Document, _model.TypeOf(ViewFamily.Section), box);
                t.Commit();
            }

            var dimType = DimensionUtil.GetAllDimensionTypes(_model.Document).First();
            var dim = DimensionCreation.DimensionWallHeight(wall, section, dimType, 2.0);

            Assert.Equal(wall.UnconnectedHeight, dim.Value.Value, 6);
            Assert.Equal(section.Id, dim.OwnerViewId);
            Assert.Equal(dimType.Id, dim.GetTypeId());
            Assert.Equal(20.0, wall.Length(), 6);
        }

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

        [Fact]
        public void PointComparersTreatNearPointsAsOneAndSortAlongADirection()
        {
            var points = new List<XYZ> { new XYZ(1, 1, 0), new XYZ(1 + 1e-10, 1, 0), new XYZ(3, 0, 0), new XYZ(-2, 5, 0) };
            Assert.Equal(3, points.Distinct(new XYZEqualityComparer()).Count());

            var sorted = points.Distinct(new XYZEqualityComparer()).OrderBy(p => p, new SortInDirectionXYZ(XYZ.BasisX)).ToList();
            Assert.Equal(new[] { -2.0, 1.0, 3.0 }, sorted.Select(p => p.X));
        }
    }
}
