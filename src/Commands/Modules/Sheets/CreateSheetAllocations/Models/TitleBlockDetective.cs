/*
 * Looks up a title block type by its integer id in the injected document and returns its overall
 * width and height plus its four border widths, or null when the element isn't a FamilySymbol or
 * has no bounding box.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.DependencyInjection;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Sheets;
using RalveZo.Glyph.Revit.Commands.Sheets.Helpers;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    public class TitleBlockDetective
    {
        [InjectDependency]
        private Document doc;

        public SheetSizeData Execute(int titleBlockTypeId)
        {
            FamilySymbol symbol = doc.GetElement(titleBlockTypeId.ToElementId()) as FamilySymbol;
            if (symbol == null)
                return null;

            SheetUtil.GetTitleBlockBorderWidths(symbol, out var rightWidth, out var topWidth, out var leftWidth, out var bottomWidth);

            // Passing null asks for the model bounding box instead of one tied to a particular
            // view.
            var bb = ((Element)symbol).get_BoundingBox(null);
            if (bb == null)
                return null;
            return new SheetSizeData(bb.GetWidth(), bb.GetHeight(), rightWidth, topWidth, leftWidth, bottomWidth);
        }
    }
}
