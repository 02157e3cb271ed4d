/*
 * Carries the data that dimensioning commands pass around: each view with its element groups and
 * their category settings, wrappers that tie an element to an optional link instance, and
 * DimElement records holding the one piece of geometry (curve, edge, face, point or line) that a
 * dimension refers to. DimElement's static helpers flatten location lines to Z = 0, trim curves,
 * collect the elements a line crosses sorted by distance from its start, pick the vertical edges
 * at the ends of a horizontal edge, and bucket casework by level. The curtain wall subclass reads
 * its grid lines, panels and mullions in its constructor, splits the mullions into vertical and
 * horizontal ones, and then keeps one mullion per column and per row.
 */
using Autodesk.Revit.DB;
using RalveZo.Common.Extensions;
using RalveZo.Glyph.Model.CommandSettings.Dimensions;
using RalveZo.Revit.Geometry.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Revit.Commands.Dimensions.Helpers
{
    /// <summary>
    /// Pairs a view with the element groups to dimension in it; the list starts empty and is filled
    /// through AddDimensionData.
    /// </summary>
    public class ViewDimensionData
    {
        public View View { get; set; }
        public List<DimensionElementData> DimensionData { get; set; }

        public ViewDimensionData(View view)
        {
            View = view;
            DimensionData = new List<DimensionElementData>();
        }

        public void AddDimensionData(DimensionElementData data)
        {
            DimensionData.Add(data);
        }
    }

    /// <summary>
    /// The constructor used decides IsGrouped: the two-argument one leaves the group name and group
    /// settings null, the four-argument one sets IsGrouped to true.
    /// </summary>
    public class DimensionElementData
    {
        public List<ModelElement> Elements { get; set; }
        public DimensionCategorySetting Settings { get; set; }
        public bool IsGrouped { get; set; } = false;
        public string GroupName { get; set; } = null;
        public GroupDimensionCategorySetting GroupSettings { get; set; } = null;

        public DimensionElementData(List<ModelElement> elements, DimensionCategorySetting settings)
        {
            Elements = elements;
            Settings = settings;
            IsGrouped = false;
            GroupName = null;
            GroupSettings = null;
        }

        public DimensionElementData(List<ModelElement> elements, DimensionCategorySetting settings, string groupName, GroupDimensionCategorySetting groupSettings)
        {
            Elements = elements;
            Settings = settings;
            IsGrouped = true;
            GroupName = groupName;
            GroupSettings = groupSettings;
        }
    }

    /// <summary>
    /// An element plus the link instance it came from; the single-argument constructor leaves
    /// RevitLinkInstance null, so IsLinkedElement is false for host elements. Geometry of a linked
    /// element is in the link's coordinates, which is why callers transform its curves and points.
    /// </summary>
    public class ModelElement
    {
        public Element Element { get; set; }
        public RevitLinkInstance RevitLinkInstance { get; set; }
        public bool IsLinkedElement => RevitLinkInstance != null;

        public ModelElement(RevitLinkInstance revitLinkInstance, Element element)
        {
            Element = element;
            RevitLinkInstance = revitLinkInstance;
        }

        public ModelElement(Element element)
        {
            Element = element;
        }
    }

    /// <summary>
    /// Each constructor fills only the geometry it is given and leaves the other geometry
    /// properties null, so consumers must check which one is set.
    /// </summary>
    public class DimElement
    {
        public ModelElement ModelElement { get; set; }
        public Curve ElementCurve { get; set; }
        public Line LineWithEndPointReferences { get; set; }
        public Point PointWithReference { get; set; }
        public XYZ ElementPoint { get; set; }
        public Element HostedElement { get; set; }
        public double DistanceToStartPoint { get; set; }
        public Edge Edge { get; set; }
        public Face Face { get; set; }
        public FamilyInstanceReferenceType FamilyInstanceReferenceType { get; set; }
        public string CustomReferencePlaneName { get; set; }

        /// <summary>
        /// With moveLineToZ0 false, ElementCurve stays null and FindIntersectedElementsInLine will
        /// skip this element.
        /// </summary>
        public DimElement(ModelElement el, bool moveLineToZ0)
        {
            ModelElement = el;
            if (moveLineToZ0)
            {
                ElementCurve = MoveLocLineToZzero(el);
            }
        }

        public DimElement(ModelElement el, Curve elementCurve)
        {
            ModelElement = el;
            ElementCurve = elementCurve;
        }

        public DimElement(ModelElement el, Edge edge)
        {
            ModelElement = el;
            Edge = edge;
        }

        public DimElement(ModelElement el, Edge edge, Curve elementCurve)
        {
            ModelElement = el;
            Edge = edge;
            ElementCurve = elementCurve;
        }

        public DimElement(ModelElement el, XYZ elementPoint)
        {
            ModelElement = el;
            ElementPoint = elementPoint;
        }

        public DimElement(ModelElement el, Point pointWithReference)
        {
            ModelElement = el;
            PointWithReference = pointWithReference;
        }

        public DimElement(ModelElement el, Line lineWithReferences)
        {
            ModelElement = el;
            LineWithEndPointReferences = lineWithReferences;
        }

        public DimElement(ModelElement el, Face face)
        {
            ModelElement = el;
            Face = face;
        }

        public DimElement(ModelElement el)
        {
            ModelElement = el;
        }

        /// <summary>
        /// Equality goes by the underlying element's UniqueId, so two DimElements for different
        /// edges or faces of the same wall compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as DimElement;
            return other != null && ModelElement.Element.UniqueId == other.ModelElement.Element.UniqueId;
        }

        /// <summary>
        /// Returns null when the element has no LocationCurve; otherwise a copy in host coordinates
        /// that runs toward +X or +Y and, where possible, lies at Z = 0.
        /// </summary>
        public Curve MoveLocLineToZzero(ModelElement modelElement)
        {
            var oriCurve = (modelElement.Element.Location as LocationCurve)?.Curve;
            if (oriCurve == null) return null;
            if (modelElement.IsLinkedElement)
            {
                oriCurve = CommandHelpers.TransformCurveToCurrentDocumentCoordinates(modelElement.RevitLinkInstance, oriCurve);
            }
            
            var curveDirection = oriCurve.Direction();
            // Reverses lines that are close to an axis but point the negative way, detected by a
            // minus sign in the text of the other component. Example: direction (-1, 0.02, 0) has
            // Y rounding to 0.0 and X printing with "-", so the curve is reversed to run along +X.
            if ((Math.Round(curveDirection.X, 1) == 0.0 && curveDirection.Y.ToString().Contains('-')) ||
                (Math.Round(curveDirection.Y, 1) == 0.0 && curveDirection.X.ToString().Contains('-')))
            {
                oriCurve = oriCurve.CreateReversed();
            }

            // Only curves whose start Z rounds to a non-zero value are moved: e.g. a start Z of
            // 0.04 rounds to 0.0 and is left alone. Non-line curves are translated down by their
            // start Z; lines are rebuilt from their XY endpoints, but if the flattened length
            // would be under the short-curve tolerance (a nearly vertical line), the line is kept
            // as it was.
            if (Math.Round(oriCurve.GetEndPoint(0).Z, 1) != 0.0)
            {
                var newStartPoint = new XYZ(oriCurve.GetEndPoint(0).X, oriCurve.GetEndPoint(0).Y, 0);
                var newEndPoint = new XYZ(oriCurve.GetEndPoint(1).X, oriCurve.GetEndPoint(1).Y, 0);
                if (!(oriCurve is Line))
                    oriCurve = oriCurve.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, -oriCurve.GetEndPoint(0).Z)));
                else if (newStartPoint.DistanceTo(newEndPoint) > modelElement.Element.Document.Application.ShortCurveTolerance)
                    oriCurve = Line.CreateBound(newStartPoint, newEndPoint);
            }
            
            return oriCurve;
        }

        /// <summary>
        /// Curves shorter than 1.5 are returned unchanged. Otherwise each end moves inward by
        /// distance along the curve direction and a bound Line is built, so a curve of length 3
        /// with the default 0.5 becomes a line of length 2; if the result would be below the
        /// short-curve tolerance, the original curve is returned.
        /// </summary>
        public static Curve ShortenCurveOnBothEnds(Document doc, Curve curve, double distance = 0.5)
        {
            if (curve.Length < 1.5) return curve;
            var startPoint = curve.GetEndPoint(0);
            var endPoint = curve.GetEndPoint(1);
            var newStartPoint =
                RalveZo.Revit.Geometry.XYZUtil.MovePointByVectorAndDistance(startPoint, curve.Direction(), distance);
            var newEndPoint = RalveZo.Revit.Geometry.XYZUtil.MovePointByVectorAndDistance(endPoint, curve.Direction().Negate(), distance);
            return newStartPoint.DistanceTo(newEndPoint) > doc.Application.ShortCurveTolerance ? Line.CreateBound(newStartPoint, newEndPoint) : curve;
        }

        /// <summary>
        /// Sets DistanceToStartPoint on the passed-in elements themselves, so the results share
        /// those objects with the caller's list.
        /// </summary>
        public static List<DimElement> FindIntersectedElementsInLine(Line l, IList<DimElement> allElements)
        {
            var intersectedElements = new List<DimElement>();
            var processedElements = new HashSet<string>();
            
            // The Where filter is evaluated lazily during the loop, so a UniqueId added to
            // processedElements makes later entries for the same element be skipped.
            foreach (var element in allElements.Where(e => e.ElementCurve != null && !processedElements.Contains(e.ModelElement.Element.UniqueId)))
            {
                try
                {
                    var intersectionResultArray = new IntersectionResultArray();
                    var setComparisonResult = l.Intersect(element.ElementCurve, out intersectionResultArray);
                    // Any result other than Disjoint counts as a hit; when no intersection point
                    // comes back, the curve's midpoint (normalized parameter 0.5) stands in for
                    // it. Distances are rounded to 4 decimals.
                    if (setComparisonResult != SetComparisonResult.Disjoint)
                    {
                        if (intersectionResultArray != null && !intersectionResultArray.IsEmpty)
                        {
                            var point = intersectionResultArray[0].XYZPoint;
                            element.DistanceToStartPoint = Math.Round(l.GetEndPoint(0).DistanceTo(point), 4);
                        }
                        else
                        {
                            var point = element.ElementCurve.Evaluate(0.5, true);
                            element.DistanceToStartPoint = Math.Round(l.GetEndPoint(0).DistanceTo(point), 4);
                        }
                        intersectedElements.Add(element);
                        processedElements.Add(element.ModelElement.Element.UniqueId);
                    }
                }
                catch (Exception)
                {
                    // Fallback distance-based intersection
                    try
                    {
                        // If Intersect throws, the element still counts when its curve midpoint
                        // lies within 0.1 of the line; errors here drop the element silently.
                        var point = element.ElementCurve.Evaluate(0.5, true);
                        var distance = l.Distance(point);
                        if (distance < 0.1)
                        {
                            element.DistanceToStartPoint = Math.Round(l.GetEndPoint(0).DistanceTo(point), 4);
                            intersectedElements.Add(element);
                            processedElements.Add(element.ModelElement.Element.UniqueId);
                        }
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
            
            // Sorted ascending, so the element nearest the line's start point comes first.
            intersectedElements = intersectedElements.OrderBy(x => x.DistanceToStartPoint).ToList();
            return intersectedElements;
        }

        /// <summary>
        /// Matches each end of the horizontal edge to the first vertical edge whose start point has
        /// the same X and Y rounded to 2 decimals. Ends with no match are dropped, so the result
        /// holds zero to two elements.
        /// </summary>
        public static List<DimElement> FindVerticalEdgesFromHorizontalEdge(ModelElement modElement, Edge horizontalEdge, IList<Edge> verticalEdges)
        {
            var edges = new List<Edge>();
            var crv = horizontalEdge.AsCurve();
            edges.Add(verticalEdges.FirstOrDefault(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2) == Math.Round(crv.GetEndPoint(0).X, 2) && Math.Round(x.AsCurve().GetEndPoint(0).Y, 2) == Math.Round(crv.GetEndPoint(0).Y, 2)));
            edges.Add(verticalEdges.FirstOrDefault(x => Math.Round(x.AsCurve().GetEndPoint(0).X, 2) == Math.Round(crv.GetEndPoint(1).X, 2) && Math.Round(x.AsCurve().GetEndPoint(0).Y, 2) == Math.Round(crv.GetEndPoint(1).Y, 2)));

            var newWallEdges = new List<DimElement>();
            foreach (var edge in edges)
            {
                if( edge != null) newWallEdges.Add(new DimElement(modElement, edge));
            }
            return newWallEdges;
        }

        /// <summary>
        /// Keeps only family instances facing roughly along or against the view direction and
        /// having a location point, and returns one list per level.
        /// </summary>
        public static List<List<DimElement>> CreateAndGroupCaseworkDimElements(View view, IList<ModelElement> elements)
        {
            List<List<DimElement>> dimElements = new List<List<DimElement>>();
            List<DimElement> caseworks = new List<DimElement>();
            foreach (var element in elements) 
            {
                var familyInstance = element.Element as FamilyInstance;
                if (familyInstance != null)
                {
                    // The angle is rounded to 0.1 rad before it is turned into degrees, so only
                    // multiples of about 5.73° occur. A raw angle below about 0.05 rad gives 0°,
                    // one from about 3.05 rad up to π gives 3.1 rad, or 177.6°; every other
                    // rounded value falls outside both ranges.
                    var caseworkangle = Math.Round(familyInstance.FacingOrientation.AngleTo(view.ViewDirection), 1) * 180 / Math.PI;
                    if (caseworkangle >= 177 && caseworkangle <= 183 || caseworkangle >= -1 && caseworkangle <= 0.5)
                    {
                        LocationPoint casewoorkPoint = familyInstance.Location as LocationPoint;
                        if (casewoorkPoint != null && casewoorkPoint.Point != null)
                        {
                            XYZ point = casewoorkPoint.Point;
                            // Linked casework points are moved into the view document's
                            // coordinates, with the helper given the link document title and
                            // instance id joined by "@".
                            if (element.IsLinkedElement)
                            {
                                point = CommandHelpers.TransformPointToCurrentDocumentCoordinates(
                                    point,
                                    view.Document,
                                    $"{element.RevitLinkInstance.GetLinkDocument().Title}@{element.RevitLinkInstance.Id}"
                                );
                            }

                            caseworks.Add(new DimElement(element, point));
                        }
                    }
                }
            }

            // Buckets by the integer value of each element's level id, so casework on one level
            // ends up in one list.
            var caseworksByLevel = new Dictionary<int, List<DimElement>>();
            foreach (var case1 in caseworks)
            {
                var id = RalveZo.Revit.Elements.FamilyElementUtil.GetElementIdInteger(case1.ModelElement.Element.LevelId);
                if (caseworksByLevel.ContainsKey(id))
                {
                    var elements2 = caseworksByLevel[id];
                    elements2.Add(case1);
                    caseworksByLevel[id] = elements2;
                }
                else
                {
                    var op = new List<DimElement>();
                    op.Add(case1);
                    caseworksByLevel.Add(id, op);
                }
            }

            foreach (var id in caseworksByLevel.Keys)
            {
                dimElements.Add(caseworksByLevel[id]);
            }

            return dimElements;
        }
    }

    /// <summary>
    /// Curtain wall geometry for dimensioning: the location curve raised by the base offset, its
    /// top curve, grid lines, panels and mullions.
    /// </summary>
    public class CurtainWallDimElement : DimElement
    {
        public Curve WallTopCurve { get; set; }
        public CurtainGrid CurtainGrid;

        private double WLength { get; set; }

        public double WHeight { get; set; }

        private double WWidth { get; set; }

        public List<MullionDimElement> AllMullions { get; set; } = new List<MullionDimElement>();
        public List<MullionDimElement> AllVerticalMullions { get; set; } = new List<MullionDimElement>();
        public List<MullionDimElement> AllHorizontalMullions { get; set; } = new List<MullionDimElement>();
        public List<MullionDimElement> FinalVerticalMullions { get; set; } = new List<MullionDimElement>();
        public List<MullionDimElement> FinalHorizontalMullions { get; set; } = new List<MullionDimElement>();

        public List<Panel> CurtainWallPanels { get; set; } = new List<Panel>();
        public List<CurtainGridLine> HorizontalCurtainGridLines { get; set; } = new List<CurtainGridLine>();
        public List<CurtainGridLine> VerticalCurtainGridLines { get; set; } = new List<CurtainGridLine>();

        /// <summary>
        /// Order matters: ElementCurve must be raised before mullions are classified, since
        /// horizontal mullions are compared with its direction, and the mullion lists must be
        /// filled before FiguredTopAndRightMullions reads them.
        /// </summary>
        public CurtainWallDimElement(Wall wall, Curve wallCurve) : base(new ModelElement(wall), wallCurve)
        {
            CurtainGrid = wall.CurtainGrid;
            var doc = wall.Document;
            var baseConstraintOffset = wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).AsDouble();

            var bbox = wall.get_BoundingBox(null);
            // Height comes from the bounding box, so WallTopCurve lies the full box height above
            // the offset location curve.
            WHeight = bbox.Max.Z - bbox.Min.Z;
            WWidth = wall.WallType.Width;

            ElementCurve =
                ElementCurve.CreateTransformed(Transform.CreateTranslation(baseConstraintOffset * XYZ.BasisZ));
            WLength = ElementCurve.Length;
            WallTopCurve = ElementCurve.CreateTransformed(Transform.CreateTranslation(WHeight * XYZ.BasisZ));

            // Elements are cast with "as", so an id that resolves to another type adds a null
            // entry.
            HorizontalCurtainGridLines.AddRange(CurtainGrid.GetUGridLineIds()
                .Select(x => doc.GetElement(x) as CurtainGridLine));
            VerticalCurtainGridLines.AddRange(CurtainGrid.GetVGridLineIds()
                .Select(x => doc.GetElement(x) as CurtainGridLine));

            CurtainWallPanels.AddRange(CurtainGrid.GetPanelIds().Select(x => doc.GetElement(x) as Panel));

            AllMullions.AddRange(CurtainGrid.GetMullionIds().Select(x => doc.GetElement(x) as Mullion)
                .Select(j => new MullionDimElement(j)));
            GetHorizontalAndVerticalMullions();

            FiguredTopAndRightMullions();
        }

        /// <summary>
        /// Vertical means parallel to Z and horizontal means parallel to the wall curve; null
        /// entries, mullions without a curve and mullions in any other direction are left out of
        /// both lists.
        /// </summary>
        private void GetHorizontalAndVerticalMullions()
        {
            foreach (var mullion in AllMullions)
            {
                if (mullion == null || mullion.MullionCurve == null) continue;
                if (mullion.MullionCurve.Direction().IsParallel(XYZ.BasisZ))
                {
                    AllVerticalMullions.Add(mullion);
                }
                else if (mullion.MullionCurve.Direction().IsParallel(ElementCurve.Direction()))
                {
                    AllHorizontalMullions.Add(mullion);
                }
            }
        }

        /// <summary>
        /// Vertical mullions are grouped by their position along the wall, Y when the wall runs
        /// along Y and X otherwise, rounded to 1 decimal, and the one with the highest location Z
        /// is kept per group. Example: column segments at Z 0, 10 and 20 keep the one at 20.
        /// </summary>
        private void FiguredTopAndRightMullions()
        {
            var groupedMullions = new List<IGrouping<double, MullionDimElement>>();
            if (ElementCurve.Direction().IsParallel(XYZ.BasisY))
            {
                groupedMullions = AllVerticalMullions.GroupBy(x => Math.Round(x.MullionPoint.Y, 1)).ToList();
            }
            else
            {
                groupedMullions = AllVerticalMullions.GroupBy(x => Math.Round(x.MullionPoint.X, 1)).ToList();
            }

            foreach (var mullionGroupPair in groupedMullions)
            {
                var mullions = mullionGroupPair.ToObservableCollection()
                    .ToList();
                var maxDistance = mullions.Select(j => j.MullionPoint.Z).Max();
                FinalVerticalMullions.Add(mullions.FirstOrDefault(x => x.MullionPoint.Z.Equals(maxDistance)));
            }

            // Horizontal mullions are grouped by Z rounded to 1 decimal, and each row keeps the
            // mullion farthest from the start of the wall curve.
            var groupedMullions2 = AllHorizontalMullions.GroupBy(x => Math.Round(x.MullionPoint.Z, 1)).ToList();
            foreach (var mullionGroupPair2 in groupedMullions2)
            {
                var mullions = mullionGroupPair2.ToObservableCollection()
                    .ToList();
                var maxDistance = mullions.Select(x => x.MullionPoint.DistanceTo(ElementCurve.GetEndPoint(0))).Max();
                FinalHorizontalMullions.Add(
                    mullions.FirstOrDefault(x => x.MullionPoint.DistanceTo(ElementCurve.GetEndPoint(0))
                        .Equals(maxDistance)));
            }
        }
    }

    /// <summary>
    /// Records a mullion's location curve and the point of its LocationPoint.
    /// </summary>
    public class MullionDimElement
    {
        public Mullion Mullion { get; set; }
        public XYZ MullionPoint { get; set; }
        public Curve MullionCurve { get; set; }

        public MullionDimElement(Mullion mullion)
        {
            Mullion = mullion;
            MullionCurve = mullion.LocationCurve;
            var locationPoint = mullion.Location as LocationPoint;
            MullionPoint = locationPoint.Point;
        }
    }

    /// <summary>
    /// Wall reference used by dimensioning, with flags choosing between edge references and a
    /// stored location reference; both constructors set ElementCurve to the flattened location
    /// line.
    /// </summary>
    public class WallDimElement : DimElement
    {
        public bool UseEdgeReference { get; set; }
        public Model.Enums.WallLocationReference StoredReference { get; set; }
        public bool UseStoredReference { get; set; }

        /// <summary>
        /// The wall is wrapped as a host element, so no link transform is applied while flattening.
        /// </summary>
        public WallDimElement(Wall wall) : base(new ModelElement(wall))
        {
            var modEl = new ModelElement(wall);
            ElementCurve = MoveLocLineToZzero(modEl);
        }

        public WallDimElement(ModelElement modelElement) : base(modelElement)
        {
            ElementCurve = MoveLocLineToZzero(modelElement);
        }
    }
}
