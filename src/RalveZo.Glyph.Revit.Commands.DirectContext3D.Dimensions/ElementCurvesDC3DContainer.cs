using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace RalveZo.Glyph.Revit.Commands.DirectContext3D.Dimensions
{
    /// <summary>
    /// The plan curves of the elements that a by-line dimension may cross (grids as the view shows them, others by their location),
    /// and the last drawn line with the elements it crosses.
    /// </summary>
    public class ElementCurvesDC3DContainer
    {
        private readonly List<(Element Element, Curve Curve)> _elementCurves;

        /// <summary>The drawn line and the elements it crosses; both null when it crosses none.</summary>
        public static (Line, IEnumerable<Element>) LineAndElementsCrossingLine { get; private set; }

        public ElementCurvesDC3DContainer(View view, Category category, List<Element> elements)
        {
            LineAndElementsCrossingLine = (null, null);
            _elementCurves = elements.Select(e => (e, e is Grid grid
                    ? grid.GetCurvesInView(DatumExtentType.ViewSpecific, view).FirstOrDefault()
                    : (e.Location as LocationCurve)?.Curve))
                .Where(c => c.Item2 != null).ToList();
        }

        public void UpdateLine(XYZ start, XYZ end)
        {
            LineAndElementsCrossingLine = (null, null);
            if (start.DistanceTo(end) < 1e-3) return;
            var line = Line.CreateBound(start, end);
            var crossed = _elementCurves.Where(c => Flatten(c.Curve, start.Z) is Curve flat && line.Intersect(flat) == SetComparisonResult.Overlap)
                .Select(c => c.Element).ToList();
            if (crossed.Any()) LineAndElementsCrossingLine = (line, crossed);
        }

        private static Curve Flatten(Curve curve, double z)
        {
            XYZ a = curve.GetEndPoint(0), b = curve.GetEndPoint(1);
            var flatA = new XYZ(a.X, a.Y, z);
            var flatB = new XYZ(b.X, b.Y, z);
            return flatA.DistanceTo(flatB) < 1e-3 ? null : Line.CreateBound(flatA, flatB);
        }
    }
}
