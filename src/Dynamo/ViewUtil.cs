/*
 * Helpers for Revit views, view types, sheets and schedules, each a static method with no shared
 * state that either queries the document through filtered element collectors with parameter rules
 * or works on a view passed in. GetUniqueViewName first passes the candidate through
 * SanitizeViewName to strip prohibited characters, then tries numbered suffixes against the
 * caller's list of names. GetViewByName, GetFirstViewWhosNameContains and GetViewTypeIdByName
 * return the first matching id in collector order, or null when nothing matches. DeleteViews,
 * RotateView and SetScheduleFilterValue change the document: DeleteViews opens its own
 * transaction, while the other two open none and run inside whatever transaction the caller has.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using RalveZo.Common.Math;
using RalveZo.Revit.Elements;
using RalveZo.Revit.Extensions;
using RalveZo.Revit.Geometry.Extensions;
using RalveZo.Revit.Views;

namespace RalveZo.Revit.Views
{
    public static class ViewUtil
    {
        #region UniqueViewNamesUtils

        /// <summary>
        ///     Removes characters that are not allowed in view names.
        ///     Reports whether any such characters were found.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        private static string SanitizeViewName(string name, out bool hadProhibitedCharacters)
        {
            // The flag starts false and is only ever raised below, so null or empty input comes
            // back unchanged with the flag false.
            hadProhibitedCharacters = false;
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            // Each entry is removed wherever it occurs, e.g. "Level: 1/A" becomes "Level 1A" with
            // the flag set.
            var prohibitedCharacters = new[] { "\\", "/", ":", "{", "}", "[", "]", "|", ";", "<", ">", "?", "~" };
            // This first pass only decides the flag; the actual removal happens in the second
            // loop.
            foreach (var ch in prohibitedCharacters)
            {
                if (name.Contains(ch))
                {
                    hadProhibitedCharacters = true;
                    break;
                }
            }

            var sanitized = name;
            foreach (var ch in prohibitedCharacters)
            {
                sanitized = sanitized.Replace(ch, "");
            }

            // Trimming after removal also drops spaces that surrounded removed characters, e.g. "
            // [A] " becomes "A".
            sanitized = sanitized.Trim();
            // A name left empty, such as "//" or one made only of spaces, falls back to "View" and
            // raises the flag even when no prohibited character was present.
            if (string.IsNullOrWhiteSpace(sanitized))
            {
                sanitized = "View";
                hadProhibitedCharacters = true;
            }

            return sanitized;
        }

        /// <summary>
        ///     The candidate name without prohibited characters; where an existing view has it, numbered " (2)", " (3)", ... until none has it.
        /// </summary>
        public static string GetUniqueViewName(string candidate, List<string> existingNames, out bool hadProhibitedCharacters)
        {
            // Sanitizing first means uniqueness is checked on the cleaned name, not the raw
            // candidate.
            var name = SanitizeViewName(candidate, out hadProhibitedCharacters);
            var unique = name;
            // List.Contains is exact and case-sensitive, and existingNames must not be null. With
            // existing "A" and "A (2)", candidate "A" tries "A", then "A (2)", and returns "A
            // (3)"; the suffix is always built on the cleaned base, never stacked.
            for (var number = 2; existingNames.Contains(unique); number++)
            {
                unique = $"{name} ({number})";
            }

            return unique;
        }


        /// <summary>
        ///     Removes the " Copy - " suffix that Revit appends to the names of duplicated views.
        /// </summary>
        /// <param name="name">Name of a duplicated view</param>
        /// <returns>
        ///     The name without the " Copy - " suffix
        /// </returns>
        public static string RemoveUniqueViewName(string name)
        {
            // name must not be null. Everything from the first " Copy - " onward is cut, so "Plan
            // Copy - 2" gives "Plan" and any text after the marker is lost too.
            if (!name.Contains(" Copy - "))
            {
                return name;
            }

            var indexOf = name.IndexOf(" Copy - ");
            return indexOf != -1 ? name.Remove(indexOf) : name;
        }

        #endregion

        #region View Type ID from Name
        /// <summary>
        /// Get ID from "Type Name" index
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="stringToSearch"></param>
        /// <returns></returns>
        public static ElementId GetViewTypeIdByName(Document doc, string stringToSearch)
        {
            // Matches view family types whose type name contains the search text, so a short text
            // can hit several types; the first in collector order wins, and null comes back when
            // none match.
            var paramId = new ElementId(BuiltInParameter.SYMBOL_NAME_PARAM);
            FilterableValueProvider fvp = new ParameterValueProvider(paramId);
            FilterStringRuleEvaluator fsr = new FilterStringContains();
            FilterRule fr = new FilterStringRule(fvp, fsr, stringToSearch);
            ElementFilter filter = new ElementParameterFilter(fr);

            FilteredElementCollector viewFamilyTypeCollector = new FilteredElementCollector(doc);
            var ids = viewFamilyTypeCollector.OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType)).WherePasses(filter).ToElementIds();
            return ids.FirstOrDefault();
        }


        /// <summary>
        /// Maps a ViewType to the family name string, then returns the first view family type whose
        /// VIEW_FAMILY parameter equals it; any ViewType outside the eight cases returns null
        /// before a query is run.
        /// </summary>
        public static ElementId GetViewTypeIdByType(Document doc, ViewType vt)
        {
            // Translate Revit internal ViewType to the appropriate string
            string stringViewType;
            switch (vt)
            {
                case ViewType.FloorPlan:
                    stringViewType = "Floor Plan";
                    break;
                case ViewType.CeilingPlan:
                    stringViewType = "Ceiling Plan";
                    break;
                case ViewType.Elevation:
                    stringViewType = "Elevation";
                    break;
                case ViewType.Section:
                    stringViewType = "Section";
                    break;
                case ViewType.ThreeD:
                    stringViewType = "3D View";
                    break;
                case ViewType.Detail:
                    stringViewType = "Detail View";
                    break;
                case ViewType.AreaPlan:
                    stringViewType = "Area Plan";
                    break;
                case ViewType.EngineeringPlan:
                    stringViewType = "Structural Plan";
                    break;
                default:
                    return null;
            }

            // Exact match on the family name, unlike the contains rule on type names in
            // GetViewTypeIdByName.
            var paramId = new ElementId(BuiltInParameter.VIEW_FAMILY);
            FilterableValueProvider fvp = new ParameterValueProvider(paramId);
            FilterRule fr = new FilterStringRule(fvp, new FilterStringEquals(), stringViewType);
            ElementFilter filter = new ElementParameterFilter(fr);

            return doc.NewCollector()
                .OfClass(typeof(Autodesk.Revit.DB.ViewFamilyType))
                .WherePasses(filter)
                .FirstElementId();
        }

        #endregion

        
        /// <summary>
        /// Keeps views whose type name contains the given text, case-sensitively. Every element in
        /// viewsToFilter must be a View, because the foreach casts each one and throws on anything
        /// else.
        /// </summary>
        private static List<Autodesk.Revit.DB.View> FilterViewsByTypeName(ICollection<Element> viewsToFilter, string stringTypeNameShouldContain, Document doc) {
            var filteredviews = new List<Autodesk.Revit.DB.View>();

            foreach (Autodesk.Revit.DB.View view in viewsToFilter) { // get views to filter
                var typeId = view.GetTypeId();
                // A view with no type reports the invalid id -1, which would give no element to
                // read a name from.
                if (typeId.GetElementIdInteger() == -1) { // Skip views without a type
                    continue;
                }

                var vt2 = doc.GetElement(typeId);
                var vt2Comparer = vt2.Name;

                if (vt2Comparer.Contains(stringTypeNameShouldContain))
                    filteredviews.Add(view);
            }
            return filteredviews;
        }


        /// <summary>
        /// Cut plane height is the level's project elevation plus the view range's cut plane
        /// offset, then shifted to be measured from the project base point's Z. E.g. level at 10,
        /// offset 4 and base point Z 2 give 12. The plan must have a GenLevel or reading its
        /// elevation throws.
        /// </summary>
        public static double GetPlanCutPlaneElevation(ViewPlan plan) {
            var viewRange = plan.GetViewRange();

            var level = plan.GenLevel;
            var dElevation = level.ProjectElevation;

            var dOffset = viewRange.GetOffset(PlanViewPlane.CutPlane);
            var dCutPlaneElevation = dElevation + dOffset;
            var basePoint = SiteUtil.GetProjectBasePointXYZ(plan.Document);

            dCutPlaneElevation -= basePoint.Z;
            return dCutPlaneElevation;
        }


        /// <summary>
        ///     Get the view with the name provided
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="viewName"></param>
        /// <returns></returns>
        public static ElementId GetViewByName(Document doc, string viewName) {
            // Exact match on the view name; templates are views too, so a template with that name
            // can be returned. The first id in collector order is returned, or null when none
            // match.
            var paramId = new ElementId(BuiltInParameter.VIEW_NAME);
            FilterableValueProvider fvp = new ParameterValueProvider(paramId);
            FilterStringRuleEvaluator fsr = new FilterStringEquals();
            FilterRule fr = new FilterStringRule(fvp, fsr, viewName);
            ElementFilter filter = new ElementParameterFilter(fr);

            var fecOfViews = new FilteredElementCollector(doc);
            var id = fecOfViews.OfClass(typeof(Autodesk.Revit.DB.View)).WherePasses(filter).ToElementIds().FirstOrDefault();
            return id;
        }


        /// <summary>
        ///     Get the first view whos name CONTAINS the string provided
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="stringViewNameShouldContain"></param>
        /// <returns></returns>
        public static ElementId GetFirstViewWhosNameContains(Document doc, string stringViewNameShouldContain) {
            // Contains match, so "Level 1" also finds "Level 10"; which comes back depends on
            // collector order.
            var paramId = new ElementId(BuiltInParameter.VIEW_NAME);
            FilterableValueProvider fvp = new ParameterValueProvider(paramId);
            FilterStringRuleEvaluator fsr = new FilterStringContains();
            FilterRule fr = new FilterStringRule(fvp, fsr, stringViewNameShouldContain);
            ElementFilter filter = new ElementParameterFilter(fr);

            var fecOfViews = new FilteredElementCollector(doc);
            return fecOfViews.OfClass(typeof(Autodesk.Revit.DB.View)).WherePasses(filter).ToElementIds().FirstOrDefault();
        }


        /// <summary>
        ///     Find a sheet a view is associate with
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        public static ElementId GetSheetFromView(View view) {
            var doc = view.Document;
            // A legend can be placed on more than one sheet, so there is no single sheet to report
            // and null is returned.
            if (view.ViewType == ViewType.Legend) {
                return null;
            }

            // The view's sheet number parameter is what links it to a sheet; a missing parameter,
            // a null value and an empty value each return null.
            var parameterView = view.get_Parameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER);

            if (parameterView == null) {

                return null;
            }

            var viewSheetNumber = parameterView.AsString();
            if (viewSheetNumber == null || viewSheetNumber == "") {
                return null;
            }

            var collector = new FilteredElementCollector(doc);
            var sheetIds = collector
                .OfCategory(BuiltInCategory.OST_Sheets)
                .OfClass(typeof(ViewSheet))
                .ToElementIds();


            // Scans every sheet and returns the first drawing sheet whose number equals the view's
            // exactly; any difference in case or spacing means no match and null.
            foreach (var sheetId in sheetIds) {
                var sheet = doc.GetElement(sheetId) as ViewSheet;
                if (sheet == null ||
                    sheet.ViewType != ViewType.DrawingSheet
                    || sheet.SheetNumber != viewSheetNumber)
                    continue;
                return sheetId;
            }

            return null;
        }





        #region Delete Irrelevant Views

        /// <summary>
        ///     Delete views and make sure that Uidoc has an open view.
        /// </summary>
        /// <param name="uidoc"></param>
        /// <param name="viewsToDelete"></param>
        public static void DeleteViews(UIDocument uidoc, List<ElementId> viewsToDelete) {
            var doc = uidoc.Document;
            // A replacement active view is chosen only when the current one is among the
            // deletions, and this switch happens before the transaction starts.
            if (viewsToDelete.Contains(uidoc.ActiveView.Id)) {
                // The active or first non-template 3D view is preferred as the replacement, as
                // long as it is not itself being deleted.
                var view = Get3dView(doc);
                if (view != null && !viewsToDelete.Contains(view.Id))
                    uidoc.ActiveView = view;
                else {
                    // Fallback takes the first view in collector order that is not being deleted,
                    // not a template and not a browser, undefined or internal view. If none
                    // qualifies, the active view is left as it is and the deletion still goes
                    // ahead.
                    var fecOfVIEWS = new FilteredElementCollector(doc);
                    var viewIds = fecOfVIEWS.OfClass(typeof(Autodesk.Revit.DB.View)).ToElementIds();
                    foreach (var v in viewIds) {
                        var vie = doc.GetElement(v) as Autodesk.Revit.DB.View;
                        if (vie == null || viewsToDelete.Contains(vie.Id) || vie.IsTemplate
                            || vie.ViewType == ViewType.ProjectBrowser
                            || vie.ViewType == ViewType.SystemBrowser
                            || vie.ViewType == ViewType.Undefined
                            || vie.ViewType == ViewType.Internal)
                            continue;
                        uidoc.ActiveView = vie;
                        break;
                    }
                }
            }

            // One transaction covers every deletion; ToList hands Delete a new list rather than
            // the caller's.
            var t1 = new Transaction(doc).SetErrorHandling();
            t1.Start("Delete Views");
            doc.Delete(viewsToDelete.ToList());
            t1.Commit();
        }
        #endregion

        #region Get Active View in Revit
        /// <summary>
        /// Returns the active view when it is 3D, otherwise the first non-template View3D in
        /// collector order, or null when the document has none.
        /// </summary>
        public static View3D Get3dView(Document doc) {
            var res = doc.ActiveView as View3D;
            if (res != null)
                return res;

            var fecOfACTIVEVIEW = new FilteredElementCollector(doc);
            res = fecOfACTIVEVIEW
                .OfClass(typeof(View3D))
                .Cast<View3D>()
                .FirstOrDefault(x => !x.IsTemplate);

            return res;
        }


        /// <summary>
        ///     Get the view within the uidocument whose ElementID matches the active view.
        /// </summary>
        /// <param name="uidoc">Active UIDocument</param>
        /// <returns>The UIView if found, or Null if not found.</returns>
        public static UIView GetActiveUiView(UIDocument uidoc) {
            // Looks for the open UIView whose view id equals the document's active view, returning
            // null when none match; the document must have an active view or reading its Id
            // throws.
            var doc = uidoc.Document;
            var viewActive = doc.ActiveView;
            var openViews = uidoc.GetOpenUIViews();
            UIView uv = null;
            foreach (var temp in openViews)
                if (temp.ViewId.Equals(viewActive.Id)) {
                    uv = temp;
                    break;
                }

            return uv;
        }
        #endregion


        public static View RotateView(View viewToRotate, double angle) {
            var doc = viewToRotate.Document;
            // The crop box element is rotated rather than the view itself, which turns the visible
            // region; the crop box element must exist or reading its Id throws.
            var cropBox = ViewCropUtil.GetCropBoxForView(viewToRotate);
            var cropboxElement = doc.GetElement(cropBox);
            var boundingBox = viewToRotate.CropBox;
            // The pivot is the midpoint of the CropBox Min and Max, e.g. Min (0,0,0) and Max
            // (10,6,2) give (5,3,1), and the axis through it is vertical.
            var rotationPoint = 0.5 * (boundingBox.Max + boundingBox.Min);
            var axis = Line.CreateBound(rotationPoint, rotationPoint + XYZ.BasisZ);
            // RotateElement takes the angle in radians and changes the document, so the caller
            // must have a transaction open; the same view object is returned.
            ElementTransformUtils.RotateElement(doc, cropboxElement.Id, axis, angle);
            return viewToRotate;
        }


        /// <summary>
        /// Extension on a crop loop that finds its dominant edge direction. Each edge's angle from
        /// X about Z is reduced modulo Angle2Rads(90), rounded to 8 places so nearly equal values
        /// compare equal, and lowered by Angle2Rads(90) when above Angle2Rads(45). Edges with equal
        /// reduced values are collected into one group, with angles and linelist filled in step so
        /// index i of each describes the same group.
        /// </summary>
        public static double FindAngleToRotate(this CurveLoop cropLoop) {
            IList<double> angles = new List<double>();
            IList<IList<Curve>> linelist = new List<IList<Curve>>();

            foreach (var curve in cropLoop) {
                var vec = curve.Direction();
                var angle = XYZ.BasisX.AngleOnPlaneTo(vec, XYZ.BasisZ);
                var val1 = System.Math.Round(angle % RalveZo.Common.Math.Math.Angle2Rads(90), 8);
                if (val1 > RalveZo.Common.Math.Math.Angle2Rads(45))
                    val1 = System.Math.Round(val1 - RalveZo.Common.Math.Math.Angle2Rads(90), 8);
                if (angles.Contains(val1)) {
                    var index = angles.IndexOf(val1);
                    linelist[index].Add(curve);
                } else {
                    angles.Add(val1);
                    linelist.Add(new List<Curve>() { curve});
                }
            }

            // Groups are ranked by total edge length and the longest wins; OrderBy is stable, so
            // on a tie the group found later in the loop wins. E.g. groups totalling 30 and 12
            // return the first group's angle. An empty loop makes Last throw.
            var bigcurve = linelist.OrderBy(list => list.Sum(line => line.Length)).Last();
            // IndexOf finds the chosen list by reference, giving its position in angles.
            var runIndex = linelist.IndexOf(bigcurve);

            var angleToRotate = angles[runIndex];

            return angleToRotate;
        }


        /// <summary>
        ///     Get All the Detail Lines within a view FILTER ID by component=1
        /// </summary>
        /// <param name="doc">Document</param>
        /// <param name="view">View to search for Detail Lines</param>
        /// <returns>A List of DetailLine</returns>
        public static List<DetailLine> GetDetailLinesInView(Document doc, View view) {
            // Collects curve elements owned by the given view whose COMPONENT_COUNT parameter
            // equals 1, then keeps only those that are DetailLine objects; other curve element
            // kinds are dropped, and an empty list comes back when none match.
            var paramId = new ElementId(BuiltInParameter.COMPONENT_COUNT);
            FilterableValueProvider pvpComponentCount = new ParameterValueProvider(paramId);

            FilterRule fr = new FilterIntegerRule(pvpComponentCount, new FilterNumericEquals(), 1);
            ElementFilter filter = new ElementParameterFilter(fr);

            var fecOfDETAILLINES = new FilteredElementCollector(doc, view.Id);
            var detailLines = fecOfDETAILLINES
                .OfClass(typeof(CurveElement))
                .WherePasses(filter)
                .ToElements();

            var converted = new List<DetailLine>();

            foreach (var detailLine in detailLines) {
                var dl = detailLine as DetailLine;
                if (dl != null)
                    converted.Add(dl);
            }

            return converted;
        }

        /// <summary>
        ///     Get the cropbox from a view.
        /// </summary>
        /// <param name="view"></param>
        /// <returns></returns>
        [Obsolete("Use ViewCropUtil.GetCropBoxForView() method.")]
        public static ElementId GetCropBoxFor(View view) {
            // Finds elements whose owner view is this view and returns the first id that is not
            // the view itself, or null when there is none.
            FilterableValueProvider pvpTypeId = new ParameterValueProvider(new ElementId(BuiltInParameter.OWNER_VIEW_ID));
            var fnrWhoseValueEqualsElementIdRule = new FilterElementIdRule(pvpTypeId, new FilterNumericEquals(), view.Id);
            ElementParameterFilter epfWhoseOwnerViewEqualsValueGivenAbove = new ElementParameterFilter(fnrWhoseValueEqualsElementIdRule);

            return new Autodesk.Revit.DB.FilteredElementCollector(view.Document).WherePasses(epfWhoseOwnerViewEqualsValueGivenAbove).ToElementIds().FirstOrDefault(a => a.GetElementIdInteger() != view.Id.GetElementIdInteger());
        }


        public static bool IsViewDimensionable(View v) {
            // True only for area, ceiling, elevation, floor, section and engineering plans; any
            // other type, such as 3D or drafting, gives false.
            return v.ViewType == ViewType.AreaPlan
                   || v.ViewType == ViewType.CeilingPlan
                   || v.ViewType == ViewType.Elevation
                   || v.ViewType == ViewType.FloorPlan
                   || v.ViewType == ViewType.Section
                   || v.ViewType == ViewType.EngineeringPlan;
        }



        /// <summary>
        ///     Gets a List of ScheduleFields defined within a schedule
        /// </summary>
        /// <param name="scheduleDefinition"></param>
        /// <returns>List</returns>
        public static List<ScheduleField> GetScheduleFields(ScheduleDefinition scheduleDefinition) {
            var scheduleFields = new List<ScheduleField>();

            // Fields are read by index from 0 to count-1, so the list keeps the definition's field
            // order; a definition with no fields gives an empty list.
            for (var i = 0; i < scheduleDefinition.GetFieldCount(); i++) scheduleFields.Add(scheduleDefinition.GetField(i));

            return scheduleFields;
        }


        /// <summary>
        ///     Takes a ScheduleFilter and pulls out an immutable value. Use SetScheduleFilterValue() to set the value.
        /// </summary>
        /// <param name="scheduleFilter"></param>
        /// <returns></returns>
        public static string GetScheduleFilterValue(ScheduleFilter scheduleFilter) {
            // Value kinds are checked in a fixed order: double, element id, integer, string.
            // Numbers are formatted with ToString in the current culture. A filter with none of
            // these kinds gives "NULL" when it holds a null value, otherwise "Empty".
            if (scheduleFilter.IsDoubleValue)
                return scheduleFilter.GetDoubleValue().ToString();
            if (scheduleFilter.IsElementIdValue)
                return scheduleFilter.GetElementIdValue().ToString();
            if (scheduleFilter.IsIntegerValue)
                return scheduleFilter.GetIntegerValue().ToString();
            if (scheduleFilter.IsStringValue)
                return scheduleFilter.GetStringValue();
            return scheduleFilter.IsNullValue ? "NULL" : "Empty";
        }


        /// <summary>
        /// Parses value to the filter's current kind and calls SetFilter, which stores the changed
        /// filter in the definition at filterPosition. Convert parses with the current culture,
        /// throws FormatException on non-numeric text and OverflowException past the Int32 range,
        /// and turns a null string into 0. An element id is parsed as an integer and then converted
        /// with ToElementId. A filter of any other kind is left unchanged, and a transaction must
        /// be open because the document changes.
        /// </summary>
        public static void SetScheduleFilterValue(ScheduleDefinition scheduleDefinition, int filterPosition, ScheduleFilter scheduleFilter, string value) {
            if (scheduleFilter.IsDoubleValue) {
                var newValue = Convert.ToDouble(value);
                scheduleFilter.SetValue(newValue);
                scheduleDefinition.SetFilter(filterPosition, scheduleFilter);
            } else if (scheduleFilter.IsElementIdValue) {
                var newValue = Convert.ToInt32(value);
                scheduleFilter.SetValue(newValue.ToElementId());
                scheduleDefinition.SetFilter(filterPosition, scheduleFilter);
            } else if (scheduleFilter.IsIntegerValue) {
                var newValue = Convert.ToInt32(value);
                scheduleFilter.SetValue(newValue);
                scheduleDefinition.SetFilter(filterPosition, scheduleFilter);
            } else if (scheduleFilter.IsStringValue) {
                scheduleFilter.SetValue(value);
                scheduleDefinition.SetFilter(filterPosition, scheduleFilter);
            }
        }
    }
}
