using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Revit.Commands.Dimensions;
using Xunit;

namespace RalveZo.Glyph.Tests
{
    public class AnnotationTests
    {
        private static ViewPlan Plan(RevitModel model)
        {
            using (var t = new Transaction(model.Document, "Plan"))
            {
                t.Start();
                var plan = ViewPlan.Create(model.Document, model.TypeOf(ViewFamily.FloorPlan), model.Level.Id);
                t.Commit();
                RevitState.Document = model.Document;
                return plan;
            }
        }

        private static DimensionCategorySetting Walls(WallLocationReference reference, params DimensionOption[] options) =>
            new DimensionCategorySetting((int)BuiltInCategory.OST_Walls, new List<int> { (int)reference }, DimStringTieCondition.NoTie, reference,
                DimensionGroupOption.None, options.ToList(), 0, 0, 2, null, false, false, false, null, false, null);

        private static List<Dimension> Run(RevitModel model, View view, params BaseDimensionCategorySetting[] settings)
        {
            var units = new DimensionViewsByCategoryCommand().Execute(new DimensionViewByCategorySettings { DimensionCategoryOrGroupSettings = settings.ToList() },
                new List<GlyphElementUnit> { new GlyphElementUnit { InputUniqueIds = new List<string> { view.UniqueId } } }, null);
            return units.SelectMany(u => u.OutputUniqueIds).Select(model.Document.GetElement).Cast<Dimension>().ToList();
        }

        [Fact]
        public void WallsInAPlanAreDimensionedAcrossEachDirection()
        {
            var model = new RevitModel();
            var dimensions = Run(model, Plan(model), Walls(WallLocationReference.PlanCenterline));
            Assert.Equal(new double?[] { 10, 20 }, dimensions.Select(d => d.Value).OrderBy(v => v));
        }

        [Fact]
        public void DoorsAreDimensionedOnTheirCentresFromTheClosestGrid()
        {
            var model = new RevitModel();
            var plan = Plan(model);
            using (var t = new Transaction(model.Document, "Doors and a grid"))
            {
                t.Start();
                Grid.Create(model.Document, Line.CreateBound(new XYZ(0, -5, 0), new XYZ(0, 15, 0)));
                var door = new FilteredElementCollector(model.Document).OfClass(typeof(FamilySymbol)).OfCategory(BuiltInCategory.OST_Doors).Cast<FamilySymbol>().First();
                foreach (var x in new[] { 5.0, 12.0 })
                    model.Document.Create.NewFamilyInstance(new XYZ(x, 0, 0), door, model.Walls[0], model.Level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                t.Commit();
            }
            var doors = new DimensionCategorySetting((int)BuiltInCategory.OST_Doors, new List<int> { (int)FamilyInstanceReferenceType.CenterLeftRight },
                DimStringTieCondition.ClosestGridEnd, WallLocationReference.PlanCenterline, DimensionGroupOption.None, null, 0, 0, 2, null, false, false, true, null, false, null);

            var dimension = Run(model, plan, doors).Single();

            Assert.Equal(new double?[] { 5, 7 }, dimension.Segments.Cast<DimensionSegment>().Select(s => s.Value));
        }
    }
}
