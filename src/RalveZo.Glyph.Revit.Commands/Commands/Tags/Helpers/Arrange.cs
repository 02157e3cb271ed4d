/*
 * Lays out Revit independent tags in a view in two ways. ArrangeTagsAroundCropBox splits tags into
 * left and right groups through TagLeader, builds evenly spaced slots along the crop box, gives
 * each tag its nearest free slot, swaps the centers of tags whose leader lines overlap, and then
 * writes the positions back to the tags. ArrangeTagsWithSimilarCoord groups tags by their host's
 * facing orientation, derives a spacing from the tag size and the angle between that orientation
 * and the view, and asks TagLeader to reposition tags whose heads lie closer than that spacing.
 * Both measure the tag size by creating and then deleting a temporary tag, so the Revit API
 * requires them to run inside an open transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Math = RalveZo.Common.Math.Math;
using GMath = System.Math;

namespace RalveZo.Glyph.Revit.Commands.Tags.Helpers
{
    public class Arrange
    {
        /// <summary>
        /// Every element in tags is cast to IndependentTag by the foreach, so any other element
        /// type throws an InvalidCastException. The size measured from the first tag is used for
        /// every tag.
        /// </summary>
        public static void ArrangeTagsAroundCropBox(View view, IList<Element> tags)
        {
            // check if it's necessary
            if (tags.Count == 0)
            {
                return;
            }
            // Slots are laid out from the crop box, so without an active crop box there is nothing
            // to arrange against.
            if (!view.CropBoxActive)
            {
                return;
            }

            List<TagLeader> leftTags = new List<TagLeader>();
            List<TagLeader> rightTags = new List<TagLeader>();
            // Creates and deletes a temporary tag in the document, so an open transaction is
            // needed here.
            GetTagDimensions(tags.First(), view, out var tagWidth, out var tagHeight);
            double tagH = tagHeight;
            double tagW = tagWidth;

            // build the list of tags on each side
            foreach (IndependentTag tag in tags)
            {
                TagLeader tg = new TagLeader(tag as IndependentTag, view.Document, tagH, tagW);
                if (tg.Side == ViewSides.Left)
                {
                    leftTags.Add(tg);
                }
                else
                {
                    rightTags.Add(tg);
                }
            }

            // sart point to placement
            var leftPoints = CreateTagPositionPoints(view, leftTags, ViewSides.Left);
            // Each side gets exactly as many slots as it has tags, so PlaceAndSort can give every
            // tag a slot.
            var rightPoints = CreateTagPositionPoints(view, rightTags, ViewSides.Right);

            leftTags = leftTags.OrderByDescending(x => x.LeaderEnd.X).ToList();
            // OrderBy is a stable sort, so the final order is by leader end Y ascending, and tags
            // with equal Y stay ordered by X descending from the previous line.
            leftTags = leftTags.OrderBy(x => x.LeaderEnd.Y).ToList();
            PlaceAndSort(leftPoints, leftTags);

            rightTags = rightTags.OrderByDescending(x => x.LeaderEnd.X).ToList();
            rightTags = rightTags.OrderBy(x => x.LeaderEnd.Y).ToList();
            PlaceAndSort(rightPoints, rightTags);
        }

        /// <summary>
        /// Tags are handled in list order and each one claims the nearest slot still free, so
        /// earlier tags get first choice. Slots are consumed from the list passed in.
        /// </summary>
        private static void PlaceAndSort(List<XYZ> positionPoints, List<TagLeader> tags)
        {

            // place tags
            foreach (TagLeader tg in tags)
            {
                if (positionPoints.Count != 0)
                {
                    XYZ nearestPoint = FindNearestPoint(positionPoints, tg.TagCenter);
                    tg.TagCenter = nearestPoint;
                    // Removing the claimed slot stops a later tag from landing on the same point.
                    positionPoints.Remove(nearestPoint);
                }
            }

            // uncross tags
            UnCross(tags);
            // A swap in the first pass can create a new overlap with another tag, so a second pass
            // re-checks every pair after the first pass's swaps.
            UnCross(tags);

            foreach (TagLeader tg in tags)
            {
                // Only this step writes the computed centers back to the tags; the steps above
                // change TagLeader values alone.
                tg.UpdateTagPosition();
            }

        }

        /// <summary>
        /// Arrange tags together if they are similar and are in a row
        /// </summary>
        /// <param name="view"></param>
        /// <param name="tags"></param>
        /// <param name="tgOrient"></param>
        /// <param name="ldCondition"></param>
        public static void ArrangeTagsWithSimilarCoord(View view, IList<Element> tags, TagOrientation tgOrient, LeaderEndCondition ldCondition)
        {
            // check if it's necessary
            if (tags.Count == 0)
            {
                return;
            }

            // The size is taken from the first element even if it is not an IndependentTag, in
            // which case both values stay 0.
            GetTagDimensions(tags.First(), view, out var tagWidth, out var tagHeight);
            double tagH = tagHeight;
            double tagW = tagWidth;

            List<TagLeader> TagLeaders = new List<TagLeader>();

            // build the list of tags on each side
            foreach (Element tag in tags)
            {
                if (tag is IndependentTag)
                {
                    // Elements that are not IndependentTag are skipped here.
                    TagLeader tg = new TagLeader(tag as IndependentTag, view.Document);
                    TagLeaders.Add(tg);
                }
            }

            // Only tags whose tagged element is a FamilyInstance end up in a group, which is why
            // the cast to FamilyInstance below does not yield null.
            Dictionary<double, List<TagLeader>> OrderedDictionaryTags = OrderTagsByHostFacingDirection(TagLeaders, view);
            XYZ viewRight = view.RightDirection;
            // Extra gap, in model units, added to every spacing computed below.
            double offSet = 0.6;


            foreach (double orientation in OrderedDictionaryTags.Keys)
            {
                // The first tag of the group stands in for the whole group, since every tag in it
                // shares the same rounded facing Y.
                FamilyInstance firsttaggedelt = OrderedDictionaryTags[orientation].First().taggedElement as FamilyInstance;
                XYZ TaggedFacingOrient = firsttaggedelt.FacingOrientation;
                List<TagLeader> tagLeaders = OrderedDictionaryTags[orientation];
                List<XYZ> tagHeadPoints = new List<XYZ>();
                for (int i = 0; i < tagLeaders.Count; i++)
                {
                    // Head positions are captured before any tag moves, so the distance checks
                    // below always use the original positions.
                    tagHeadPoints.Add(tagLeaders[i].tagHeadPosition);
                }

                // Rotates the Facing Orientation 90 Degrees
                double cosTheta = GMath.Cos(1.5708);
                // 1.5708 rad is about 90 degrees, so the formula below maps (x, y) to roughly (-y,
                // x); a facing of (0, 1) becomes about (-1, 0).
                double sinTheta = GMath.Sin(1.5708);
                XYZ equiDirectionVect = new XYZ(cosTheta * TaggedFacingOrient.X - sinTheta * TaggedFacingOrient.Y,
                                                sinTheta * TaggedFacingOrient.X + cosTheta * TaggedFacingOrient.Y, 0);

                // If Near 0 Degrees Flip
                if ((GMath.Round(equiDirectionVect.X, 2) == 0 && GMath.Round(equiDirectionVect.Y, 2) < 0)
                    || (GMath.Round(equiDirectionVect.X, 2) != 0 && GMath.Round(equiDirectionVect.X, 2) < 0))
                {
                    // Normalizes the direction so X is positive, or Y is positive when X rounds to
                    // 0; the (-1, 0) from the example becomes (1, 0).
                    equiDirectionVect = equiDirectionVect.Negate();
                }

                // Get the Angle of the New Facing Orientation in Relation to the Vew
                double angleToView = Math.Rads2Angle(viewRight.AngleTo(equiDirectionVect));
                // Rounded to whole degrees so the range tests below compare integers.
                double angleToViewRounded = (GMath.Round(angleToView));

                // Deals with aangles 90 Degrees
                double direcPointDist = 0.0;

                // Passed to TagLeader.UpdateTagPosition; it is set to true for the near-90-degree
                // case and for the sine-based case.
                bool breakLoop = false;
                bool vectorsAreParell = false;

                // Near perpendicular to the view's right direction, tags stack vertically, so the
                // spacing is one tag height plus the gap.
                if ((angleToViewRounded >= 85 && angleToViewRounded <= 95))
                {
                    // Close But Not Exactly 90 Degrees
                    direcPointDist = tagH + offSet;
                    breakLoop = true;
                }
                else if ((angleToViewRounded >= 0 && angleToViewRounded <= 6) || (angleToViewRounded >= 175 && angleToViewRounded <= 185))
                {
                    // Close But Not Exactly 0 to 180 Degrees
                    direcPointDist = tagW + offSet;
                }
                else
                {
                    XYZ OtherViewRight = null;

                    // Gets a Vector Offset by either Tag Height or Width and thre dot products of that vector with the right direction determine the possible angles
                    if (tgOrient == TagOrientation.Horizontal)
                    {
                        // Threshold vector: with view right (1, 0), tagW 2 and tagH 1 it is (3,
                        // 1), about 18.4 degrees from view right, the slope of the tag's own
                        // diagonal.
                        OtherViewRight = new XYZ(viewRight.X + tagW,
                                    viewRight.Y + tagH, 0);
                    }
                    else
                    {
                        // For vertical tags both offsets use tagH, so the threshold vector is (1 +
                        // tagH, tagH).
                        OtherViewRight = new XYZ(viewRight.X + tagH,
                                    viewRight.Y + tagH, 0);
                    }
                    double angleToViewRightOfsset = Math.Rads2Angle(viewRight.AngleTo(OtherViewRight));

                    // Steeper than the threshold, the spacing comes from the tag dimension divided
                    // by the sine of the angle; otherwise from the other dimension divided by the
                    // cosine.
                    if (angleToViewRounded >= angleToViewRightOfsset)
                    {
                        // Tag Orientation is Horizontal
                        if (tgOrient == TagOrientation.Horizontal)
                        {
                            // The /2 and *2 cancel, so this is tagH / sin(angle) + 0.6; for 30
                            // degrees and tagH 1 it gives 1 / 0.5 + 0.6 = 2.6.
                            direcPointDist = tagH / 2 / GMath.Sin(Math.Angle2Rads(angleToViewRounded)) * 2 + offSet;
                        }
                        // Tag Orientation is Vertical
                        else
                        {
                            direcPointDist = tagW / 2 / GMath.Sin(Math.Angle2Rads(angleToViewRounded)) * 2 + offSet;
                        }


                        breakLoop = true;
                    }
                    else
                    {
                        // Tag Orientation is Horizontal
                        if (tgOrient == TagOrientation.Horizontal)
                        {
                            // Equals tagW / cos(angle) + 0.6; for 10 degrees and tagW 2 it gives
                            // about 2.03 + 0.6 = 2.63.
                            direcPointDist = tagW / 2 / GMath.Cos(Math.Angle2Rads(angleToViewRounded)) * 2 + offSet;
                        }
                        // Tag Orientation is Vertical
                        else
                        {
                            direcPointDist = tagH / 2 / GMath.Cos(Math.Angle2Rads(angleToViewRounded)) * 2 + offSet;
                        }

                    }

                    Transform offSetTransform = Transform.CreateTranslation((equiDirectionVect.Normalize()) * (direcPointDist));
                    XYZ TransformedOrientationPoint = offSetTransform.OfPoint(tagHeadPoints[0]);
                    // The translation uses a unit vector scaled by direcPointDist, so this
                    // measured distance equals the computed spacing up to rounding.
                    direcPointDist = TransformedOrientationPoint.DistanceTo(tagHeadPoints[0]);

                    vectorsAreParell = true;

                }

                // for each tag
                for (int i = 0; i < tagLeaders.Count; i++)
                {
                    TagLeader tag1 = tagLeaders[i];
                    if (ldCondition == LeaderEndCondition.Free)
                    {
                        // With a Free end condition, each tag's leader end is first moved to the
                        // center of its host's view bounding box.
                        UpdateLeaderEndToCenter(tag1, ldCondition, view);
                    }
                    // Search forward within list for possible close tags
                    for (int j = 0; j < tagLeaders.Count; j++)
                    {
                        // Only tags later in the sorted group are considered, and the first one
                        // within the spacing is paired with tag1; later matches are ignored by the
                        // break.
                        if (j > i && tagHeadPoints[i].DistanceTo(tagHeadPoints[j]) < direcPointDist)
                        {
                            tag1.UpdateTagPosition(tag1, tagLeaders[j], breakLoop, tagH, tagW, tgOrient, ldCondition, view, equiDirectionVect, direcPointDist, vectorsAreParell);
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the tags to Free condition and set to the center of tagged element
        /// </summary>
        /// <param name="tagLeader"></param>
        /// <param name="ldCondition"></param>
        /// <param name="view"></param>
        public static void UpdateLeaderEndToCenter(TagLeader tagLeader, LeaderEndCondition ldCondition, View view)
        {
            // Uses the TagLeader's tag and tagged element, and the bounding box is taken in the
            // given view.
            IndependentTag independentTag = tagLeader._tag;

            // Check if independent tag
            if (independentTag.CanLeaderEndConditionBeAssigned(ldCondition))
            {
                independentTag.LeaderEndCondition = ldCondition;

                // Check if collected independent tag is valid
                if (independentTag.CanLeaderEndConditionBeAssigned(ldCondition))
                {
                    independentTag.LeaderEndCondition = ldCondition;
                    if (ldCondition == LeaderEndCondition.Free)
                    {
                        Element tagHost = tagLeader.taggedElement;
                        BoundingBoxXYZ bbox = tagHost.get_BoundingBox(view);
                        // Midpoint of the host's bounding box in this view, used as the leader
                        // end.
                        XYZ Midpoint = (bbox.Max + bbox.Min) / 2;

                        if (Midpoint != null)
                        {
                            // The leader end is attached to the first tagged reference only.
                            independentTag.SetLeaderEnd(independentTag.GetTaggedReferences().FirstOrDefault(), Midpoint);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Updates the tags to Free condition and set to the center of tagged element
        /// </summary>
        /// <param name="tags"></param>
        /// <param name="ldCondition"></param>
        public static void UpdateLeaderEndToCenter(List<Element> tags, LeaderEndCondition ldCondition)
        {
            // The as-cast turns non-tag elements into null, and those are skipped in the loop.
            IEnumerable<IndependentTag> independentTags = tags.Select(x => x as IndependentTag);

            // Check if independent tag
            foreach (IndependentTag independentTag in independentTags)
            {
                // Check if collected independent tag is valid
                if (independentTag != null && independentTag.CanLeaderEndConditionBeAssigned(ldCondition))
                {
                    independentTag.LeaderEndCondition = ldCondition;
                    if (ldCondition == LeaderEndCondition.Free)
                    {
                        Document doc = independentTag.Document;
                        // The host is resolved from the first tagged reference; the
                        // null-conditional operators cover a missing reference.
                        Element tagHost = doc.GetElement(independentTag.GetTaggedReferences()?.FirstOrDefault()?.ElementId);

                        if (tagHost != null && tagHost is FamilyInstance)
                        {
                            // With a null view this is the host's model bounding box, unlike the
                            // view-based overload above.
                            BoundingBoxXYZ bbox = tagHost.get_BoundingBox(null);
                            XYZ Midpoint = (bbox.Max + bbox.Min) / 2;

                            if (Midpoint != null)
                            {
                                independentTag.SetLeaderEnd(independentTag.GetTaggedReferences().FirstOrDefault(), Midpoint);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Groups tags by their host's facing Y, rounded to 3 decimals, so facings (1, 0, 0) and
        /// (-1, 0, 0) both land under key 0. Tags whose host is not a FamilyInstance are left out.
        /// </summary>
        private static Dictionary<double, List<TagLeader>> OrderTagsByHostFacingDirection(List<TagLeader> tags, View view)
        {
            Dictionary<double, List<TagLeader>> OrientationTag = new Dictionary<double, List<TagLeader>>();

            foreach (TagLeader tagLeader in tags)
            {
                if (tagLeader.taggedElement as FamilyInstance is FamilyInstance fm2)
                {
                    // Rounding to 3 decimals lets nearly equal facings share a dictionary key
                    // despite floating-point noise.
                    XYZ flippedDirection = new XYZ(GMath.Round(fm2.FacingOrientation.X, 3), GMath.Round(fm2.FacingOrientation.Y, 3), GMath.Round(fm2.FacingOrientation.Z, 3));
                    if (OrientationTag.ContainsKey(flippedDirection.Y))
                    {
                        List<TagLeader> tempTagList = new List<TagLeader>();
                        tempTagList = OrientationTag[flippedDirection.Y];
                        tempTagList.Add(tagLeader);
                        OrientationTag[flippedDirection.Y] = tempTagList;
                    }
                    else
                    {
                        List<TagLeader> tempTagList = new List<TagLeader>();
                        tempTagList.Add(tagLeader);
                        OrientationTag.Add(flippedDirection.Y, tempTagList);
                    }
                }
            }

            for (int i = 0; i < OrientationTag.Count; i++)
            {
                double key = OrientationTag.Keys.ElementAt(i);
                List<TagLeader> value = OrientationTag[key];
                var newValue = new List<TagLeader>();
                // Key 0 means hosts face along X, so the tags are ordered by head Y; every other
                // group is ordered by head X.
                if (key == 0)
                {
                    // Sorts Tags of mutual orientation Y sort to X Axis
                    newValue = value.OrderBy(tg => tg.tagHeadPosition.Y).ToList();
                }
                else
                {
                    // Sorts Tags mutual orientation X sort to Y Axis
                    newValue = value.OrderBy(tg => tg.tagHeadPosition.X).ToList();
                }
                OrientationTag[key] = newValue;
            }

            return OrientationTag;

        }

        /// <summary>
        /// Every ordered pair is tested, so each unordered pair is visited twice. When any base or
        /// end line of one tag overlaps any line of the other, the two tags exchange centers.
        /// </summary>
        private static void UnCross(List<TagLeader> tags)
        {
            foreach (var mainTag in tags)
            {
                foreach (var otherTag in tags)
                {
                    if (mainTag != otherTag)
                    {
                        var baseIntersecBase = mainTag.BaseLine.Intersect(otherTag.BaseLine);
                        var baseIntersecEnd = mainTag.BaseLine.Intersect(otherTag.EndLine);
                        var endIntersecBase = mainTag.EndLine.Intersect(otherTag.BaseLine);
                        var endIntersecEnd = mainTag.EndLine.Intersect(otherTag.EndLine);

                        if (baseIntersecBase == SetComparisonResult.Overlap
                            || baseIntersecEnd == SetComparisonResult.Overlap
                            || endIntersecBase == SetComparisonResult.Overlap
                            || endIntersecEnd == SetComparisonResult.Overlap)
                        {
                            var tmp = mainTag.TagCenter;
                            mainTag.TagCenter = otherTag.TagCenter;
                            otherTag.TagCenter = tmp;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Results are measured in the crop box's coordinate system; both stay 0 for anything other
        /// than an IndependentTag.
        /// </summary>
        private static void GetTagDimensions(Element tag, View view, out double tagWidth, out double tagHeight)
        {
            tagWidth = 0;
            tagHeight = 0;

            // Get the tag dimensions from its BBox using the outside reference elements to help measure its width
            // and height. This assumes a flat tag and that the ActiveView is perpendicular to the tags
            if (tag is IndependentTag)
            {
                // Create a temporary visual tag on top of of its host element
                IndependentTag independentTag = tag as IndependentTag;
                // The tagged element is resolved from the first tagged reference and gives the
                // point where the temporary tag is placed.
                Element taggedElement = tag.Document.GetElement(independentTag.GetTaggedReferences()?.FirstOrDefault()?.ElementId);

                // Get HostElement Location
                XYZ loc = null;
                if (taggedElement.Location is LocationPoint)
                {
                    LocationPoint lp = taggedElement.Location as LocationPoint;
                    loc = lp.Point;
                }
                else if (taggedElement.Location is LocationCurve)
                {
                    LocationCurve lc = taggedElement.Location as LocationCurve;
                    // Parameter 0.5 with normalized=false is a raw curve parameter, not the
                    // midpoint by length.
                    loc = lc.Curve.Evaluate(0.5, false);
                }
                else
                {
                    // Without a point or curve location, the centroid of the last Solid found in
                    // the geometry is used.
                    GeometryElement elementGeo = taggedElement.get_Geometry(new Options());
                    foreach (GeometryObject GeoObj in elementGeo)
                    {
                        if (GeoObj as Solid is Solid sol)
                            loc = sol.ComputeCentroid();
                    }
                }

                Reference taggedReference = new Reference(taggedElement);
                IndependentTag tempIndepTag = null;
                if (taggedReference != null)
                {
                    try
                    {
                        // The temporary tag uses the real tag's type, has no leader and is
                        // horizontal, so its bounding box reflects only the tag head.
                        tempIndepTag = IndependentTag.Create(view.Document, tag.GetTypeId(), view.Id,
                       taggedReference, false, Autodesk.Revit.DB.TagOrientation.Horizontal, loc);
                    }
                    catch (Exception s)
                    {
                        Console.WriteLine(s);
                        // The exception is written to the console and then rethrown, so the caller
                        // still sees the failure.
                        throw;
                    }

                }
                else
                {
                    tempIndepTag = tag as IndependentTag;
                }

                // Get the dimensions of the temporary tag in the model space, and compute its width and height
                // in the current view
                BoundingBoxXYZ modelBBox = tempIndepTag.get_BoundingBox(view);
                BoundingBoxXYZ viewBBox = view.CropBox;
                // Both corners are taken into crop box coordinates, so Y spans the height and X
                // spans the width as seen in the view.
                tagHeight = viewBBox.Transform.Inverse.OfPoint(modelBBox.Max).Y - viewBBox.Transform.Inverse.OfPoint(modelBBox.Min).Y;
                tagWidth = viewBBox.Transform.Inverse.OfPoint(modelBBox.Max).X - viewBBox.Transform.Inverse.OfPoint(modelBBox.Min).X;

                // Clean up model space
                view.Document.Delete(tempIndepTag.Id);
            }
        }

        /// <summary>
        /// Find the nearest point from a list of XYZ
        /// </summary>
        /// <param name="points"></param>
        /// <param name="basePoint"></param>
        /// <returns></returns>
        private static XYZ FindNearestPoint(List<XYZ> points, XYZ basePoint)
        {
            XYZ resultPoint = points.FirstOrDefault();

            // Both distances start at the first point, so an empty list is not handled here;
            // PlaceAndSort checks the count first.
            double dist1 = basePoint.DistanceTo(resultPoint);
            double dist = basePoint.DistanceTo(resultPoint);
            foreach (XYZ point in points)
            {
                dist = basePoint.DistanceTo(point);
                // The strict comparison keeps the earlier point when two points are equally near.
                if (dist < dist1)
                {
                    resultPoint = point;
                    dist1 = basePoint.DistanceTo(point);
                }

            }
            return resultPoint;
        }
        /// <summary>
        /// Slots are spaced evenly over the crop box height, one per tag, using the crop box Min
        /// and Max as given without applying its Transform.
        /// </summary>
        private static List<XYZ> CreateTagPositionPoints(View activeView, List<TagLeader> tagLeaders, ViewSides side)
        {
            List<XYZ> tagPositions = new List<XYZ>();
            var cb = activeView.CropBox;
            if (tagLeaders.Count != 0)
            {
                double height = tagLeaders.Max(x => x.TagHeight);
                double width = tagLeaders.Max(x => x.TagWidth);

                double offSet = height * 1.2;
                var minPoint = cb.Min;
                var maxPoint = cb.Max;
                // The spacing is the crop height divided by the tag count; a height of 20 with 4
                // tags gives 5.
                offSet = (maxPoint.Y - minPoint.Y) / tagLeaders.Count;
                int count = (int)GMath.Round((maxPoint.Y - minPoint.Y) / offSet);

                XYZ p0 = new XYZ(maxPoint.X, maxPoint.Y, 0);
                XYZ p2 = new XYZ(minPoint.X, minPoint.Y, 0);

                for (int c = 0; c < tagLeaders.Count; c++)
                {
                    // Left slots start at the Min corner and go up (min Y, +5, +10, +15); right
                    // slots start at the Max corner and go down.
                    if (side == ViewSides.Left)
                        tagPositions.Add(p2 + new XYZ(0, offSet * c, 0));
                    else
                        tagPositions.Add(p0 - new XYZ(0, offSet * c, 0));
                }
            }

            return tagPositions;
        }
    }
}
