// Stand-in for Revit's API (RevitAPI.dll): views, sheets, viewports, annotations and the creation document.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public enum ViewType
    {
        Undefined = 0, FloorPlan = 1, EngineeringPlan = 115, AreaPlan = 116, CeilingPlan = 2, Elevation = 3, Section = 117, Detail = 118,
        ThreeD = 4, Schedule = 5, DrawingSheet = 6, ProjectBrowser = 7, Report = 8, DraftingView = 10, Legend = 11, SystemBrowser = 12,
        CostReport = 13, LoadsReport = 14, PresureLossReport = 15, ColumnSchedule = 16, PanelSchedule = 17, Walkthrough = 124, Rendering = 125,
        SystemsAnalysisReport = 126, Internal = 214
    }

    public enum ViewDuplicateOption { Duplicate, AsDependent, WithDetailing }
    public enum ViewDiscipline { Architectural = 1, Structural = 2, Mechanical = 4, Electrical = 8, Plumbing = 16, Coordination = 4095 }
    public enum DisplayStyle { Undefined, Wireframe, HLR, Shading, ShadingWithEdges, Rendering, Realistic, FlatColors, RealisticWithEdges }
    public enum TemporaryViewMode { TemporaryHideIsolate, RevealHiddenElements, WorksharingDisplay, TemporaryViewProperties }

    public class View : Element
    {
        protected View(BuiltInCategory category, ViewType viewType) : base(category) { ViewType = viewType; }
        internal View(ViewType viewType) : this(BuiltInCategory.OST_Views, viewType) { }

        protected override void OnAttached()
        {
            AddParameter(BuiltInParameter.VIEW_NAME, "View Name", StorageType.String, () => Name, v => Name = (string)v);
            AddParameter(BuiltInParameter.VIEW_SCALE, "View Scale", StorageType.Integer, () => Scale, v => Scale = (int)v);
            AddParameter(BuiltInParameter.VIEW_SCALE_PULLDOWN_METRIC, "View Scale", StorageType.Integer, () => Scale, v => Scale = (int)v);
            AddParameter(BuiltInParameter.VIEW_DETAIL_LEVEL, "Detail Level", StorageType.Integer, () => (int)DetailLevel, v => DetailLevel = (ViewDetailLevel)(int)v);
            AddParameter(BuiltInParameter.VIEW_DISCIPLINE, "Discipline", StorageType.Integer, () => (int)Discipline, v => Discipline = (ViewDiscipline)(int)v);
            AddParameter(BuiltInParameter.VIEW_DESCRIPTION, "Title on Sheet", StorageType.String, () => Get<string>("Title", string.Empty), v => Set("Title", v));
            AddParameter(BuiltInParameter.VIEW_TYPE, "View Type", StorageType.String, () => ViewType.ToString(), null);
            AddParameter(BuiltInParameter.VIEW_FAMILY, "Family", StorageType.String, () => (Document.GetElement(GetTypeId()) as ViewFamilyType)?.ViewFamily.ToString() ?? ViewType.ToString(), null);
            AddParameter(BuiltInParameter.VIEW_PHASE, "Phase", StorageType.ElementId, () => Get("Phase", ElementId.InvalidElementId), v => Set("Phase", v));
            AddParameter(BuiltInParameter.VIEWER_CROP_REGION_VISIBLE, "Crop Region Visible", StorageType.Integer, () => CropBoxVisible ? 1 : 0, v => CropBoxVisible = (int)v != 0);
            AddParameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE, "Annotation Crop", StorageType.Integer, () => Get("AnnotationCrop", 0), v => Set("AnnotationCrop", v));
            AddParameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP, "Scope Box", StorageType.ElementId, () => Get("ScopeBox", ElementId.InvalidElementId), v => CropToScopeBox((ElementId)v));
            AddParameter(BuiltInParameter.VIEWER_BOUND_OFFSET_FAR, "Far Clip Offset", StorageType.Double, () => -CropBox.Min.Z, v => CropBox = new BoundingBoxXYZ { Min = new XYZ(CropBox.Min.X, CropBox.Min.Y, -(double)v), Max = CropBox.Max, Transform = CropBox.Transform });
            AddParameter(BuiltInParameter.VIEWER_COLOR_FILL_SCHEMA_ID, "Color Scheme", StorageType.ElementId, () => Get("ColorScheme", ElementId.InvalidElementId), v => Set("ColorScheme", v));
            AddParameter(BuiltInParameter.VIEWER_SHEET_NUMBER, "Sheet Number", StorageType.String, () => SheetNumberOfView(), null);
            AddParameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER, "Sheet Number", StorageType.String, () => SheetNumberOfView(), null);
            AddParameter(BuiltInParameter.VIEW_TEMPLATE_FOR_SCHEDULE, "View Template", StorageType.ElementId, () => ViewTemplateId, v => ViewTemplateId = (ElementId)v);
            if (HasCropRegion) Document.AddElement(new ViewCropRegion(this));
        }

        private bool HasCropRegion => !(this is ViewSheet) && !(this is ViewSchedule) && ViewType != ViewType.Legend && ViewType != ViewType.DraftingView;

        private string SheetNumberOfView() =>
            (Document.AllElements.OfType<Viewport>().FirstOrDefault(vp => vp.ViewId == Id) is Viewport vp ? (Document.GetElement(vp.SheetId) as ViewSheet)?.SheetNumber : null) ?? "---";

        public ViewType ViewType { get; }
        public int Scale { get => Get("Scale", 96); set => Set("Scale", value); }
        public ViewDetailLevel DetailLevel { get => Get("DetailLevel", ViewDetailLevel.Coarse); set => Set("DetailLevel", value); }
        public ViewDiscipline Discipline { get => Get("Discipline", ViewDiscipline.Architectural); set => Set("Discipline", value); }
        public DisplayStyle DisplayStyle { get => Get("DisplayStyle", DisplayStyle.HLR); set => Set("DisplayStyle", value); }
        public bool IsTemplate { get => Get<bool>("IsTemplate"); internal set => Set("IsTemplate", value); }
        public ElementId ViewTemplateId { get => Get("ViewTemplateId", ElementId.InvalidElementId); set => Set("ViewTemplateId", value); }
        public bool CropBoxActive { get => Get<bool>("CropBoxActive"); set => Set("CropBoxActive", value); }
        public bool CropBoxVisible { get => Get<bool>("CropBoxVisible", true); set => Set("CropBoxVisible", value); }
        public string Title => ViewType == ViewType.DrawingSheet ? Name : $"{ViewType}: {Name}";

        /// <summary>The crop box in view coordinates (Transform maps them to the model).</summary>
        public BoundingBoxXYZ CropBox
        {
            get => Get<BoundingBoxXYZ>("CropBox") ?? new BoundingBoxXYZ { Min = new XYZ(-50, -50, -50), Max = new XYZ(50, 50, 50), Transform = ViewTransform };
            set => Set("CropBox", new BoundingBoxXYZ { Min = value.Min, Max = value.Max, Transform = value.Transform ?? ViewTransform, Enabled = value.Enabled });
        }

        /// <summary>A view given a scope box takes its crop from the box, as in Revit.</summary>
        private void CropToScopeBox(ElementId scopeBoxId)
        {
            Set("ScopeBox", scopeBoxId);
            if (!(Document.GetElement(scopeBoxId) is ScopeBox box)) return;
            var inverse = ViewTransform.Inverse;
            var corners = new[] { box.Min, box.Max, new XYZ(box.Min.X, box.Max.Y, box.Min.Z), new XYZ(box.Max.X, box.Min.Y, box.Max.Z) }.Select(inverse.OfPoint).ToList();
            var crop = CropBox;
            CropBox = new BoundingBoxXYZ { Min = new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), crop.Min.Z), Max = new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), crop.Max.Z), Transform = ViewTransform };
            CropBoxActive = true;
        }

        /// <summary>A view's box is its crop box, as in Revit.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var crop = CropBox;
            return new BoundingBoxXYZ { Min = crop.Min, Max = crop.Max, Transform = crop.Transform, Enabled = CropBoxActive };
        }

        internal Transform ViewTransform
        {
            get
            {
                var t = Transform.Identity;
                t.Origin = Origin; t.BasisX = RightDirection; t.BasisY = UpDirection; t.BasisZ = ViewDirection;
                return t;
            }
        }

        public XYZ Origin { get => Get("Origin", XYZ.Zero); internal set => Set("Origin", value); }
        public XYZ ViewDirection { get => Get("ViewDirection", XYZ.BasisZ); internal set => Set("ViewDirection", value); }
        public XYZ UpDirection { get => Get("UpDirection", XYZ.BasisY); internal set => Set("UpDirection", value); }
        public XYZ RightDirection { get => Get("RightDirection", XYZ.BasisX); internal set => Set("RightDirection", value); }
        public Level GenLevel => Document.GetElement(Get("GenLevel", ElementId.InvalidElementId)) as Level;
        public ElementId AssociatedAssemblyInstanceId { get => Get("Assembly", ElementId.InvalidElementId); internal set => Set("Assembly", value); }
        internal ElementId GenLevelId { set => Set("GenLevel", value); }
        public SketchPlane SketchPlane { get => Document.GetElement(Get("SketchPlane", ElementId.InvalidElementId)) as SketchPlane; set => Set("SketchPlane", value?.Id ?? ElementId.InvalidElementId); }

        /// <summary>The view's extent on its sheet, in feet of paper: the crop box divided by the scale.</summary>
        public BoundingBoxUV Outline
        {
            get
            {
                var cb = CropBox;
                return new BoundingBoxUV(cb.Min.X / Scale, cb.Min.Y / Scale, cb.Max.X / Scale, cb.Max.Y / Scale);
            }
        }

        public ViewCropRegionShapeManager GetCropRegionShapeManager() => new ViewCropRegionShapeManager(this);

        /// <summary>
        /// The option argument is ignored here, so every option gives the same answer, unlike
        /// Revit, which also checks whether the view allows that kind of duplicate (dependent or
        /// with detailing).
        /// </summary>
        public bool CanViewBeDuplicated(ViewDuplicateOption option) => ViewType != ViewType.DrawingSheet && ViewType != ViewType.ProjectBrowser && ViewType != ViewType.SystemBrowser && !IsTemplate;

        public ElementId Duplicate(ViewDuplicateOption option)
        {
            if (!CanViewBeDuplicated(option)) throw new Exceptions.InvalidOperationException("The view cannot be duplicated.");
            var copy = Document.AddElement(CreateEmptyCopy());
            copy.Name = NextCopyName(Name);
            copy.ChangeTypeId(GetTypeId());
            copy.Scale = Scale; copy.Origin = Origin; copy.ViewDirection = ViewDirection; copy.UpDirection = UpDirection; copy.RightDirection = RightDirection;
            copy.Set("GenLevel", Get("GenLevel", ElementId.InvalidElementId));
            copy.CropBoxActive = CropBoxActive; copy.CropBox = CropBox; copy.ViewTemplateId = ViewTemplateId;
            if (option == ViewDuplicateOption.AsDependent) copy.Set("PrimaryView", Id);
            // Only curve elements the view owns are copied to the new view. Revit's duplicate with
            // detailing also copies the view's other detailing, such as tags, text and dimensions.
            if (option == ViewDuplicateOption.WithDetailing)
                foreach (var e in Document.AllElements.Where(e => e.OwnerViewId == Id && e is CurveElement).ToList())
                {
                    var line = Document.Create.NewDetailCurve(copy, ((CurveElement)e).GeometryCurve);
                }
            return copy.Id;
        }

        /// <summary>A view template made from the view: a copy of it that is a template.</summary>
        public View CreateViewTemplate()
        {
            var template = (View)Document.GetElement(Duplicate(ViewDuplicateOption.Duplicate));
            template.IsTemplate = true;
            return template;
        }

        /// <summary>Takes the other view's template parameters (scale, detail level, discipline, display style), once.</summary>
        public void ApplyViewTemplateParameters(View otherView)
        {
            // Only these four values are taken here, unlike Revit, which applies every setting the
            // template controls, such as view range and visibility.
            Scale = otherView.Scale; DetailLevel = otherView.DetailLevel; Discipline = otherView.Discipline; DisplayStyle = otherView.DisplayStyle;
        }

        private string NextCopyName(string name)
        {
            for (var i = 1; ; i++)
            {
                var candidate = $"{name} Copy {i}";
                if (!Document.AllElements.OfType<View>().Any(v => v.Name == candidate)) return candidate;
            }
        }

        protected virtual View CreateEmptyCopy() => new View(ViewType);
        public ElementId GetPrimaryViewId() => Get("PrimaryView", ElementId.InvalidElementId);
        internal override bool DependsOn(Element other) => base.DependsOn(other) || GetPrimaryViewId() == other.Id || Get("Marker", ElementId.InvalidElementId) == other.Id;

        /// <summary>Moves the view with its marker: its origin, directions and crop.</summary>
        internal override void ApplyTransform(Transform t)
        {
            var crop = CropBox;
            Origin = t.OfPoint(Origin);
            ViewDirection = t.OfVector(ViewDirection); UpDirection = t.OfVector(UpDirection); RightDirection = t.OfVector(RightDirection);
            CropBox = new BoundingBoxXYZ { Min = crop.Min, Max = crop.Max, Transform = t.Multiply(crop.Transform), Enabled = crop.Enabled };
        }

        /// <summary>What a collector over this view returns: elements it owns, and model elements inside its crop box.</summary>
        internal virtual bool Shows(Element e)
        {
            if (e.OwnerViewId != ElementId.InvalidElementId) return e.OwnerViewId == Id;
            if (e is View || e is ElementType || e.Category == null || e.Category.CategoryType != CategoryType.Model && !(e is Level) && !(e is Grid)) return false;
            if (ViewType == ViewType.Schedule || ViewType == ViewType.Legend || ViewType == ViewType.DraftingView) return false;
            if (!CropBoxActive) return true;
            var cb = CropBox; var t = cb.Transform;
            var corners = new[] { cb.Min, cb.Max, new XYZ(cb.Min.X, cb.Max.Y, cb.Min.Z), new XYZ(cb.Max.X, cb.Min.Y, cb.Max.Z) }.Select(t.OfPoint).ToList();
            var outline = new Outline(new XYZ(corners.Min(p => p.X), corners.Min(p => p.Y), corners.Min(p => p.Z)), new XYZ(corners.Max(p => p.X), corners.Max(p => p.Y), corners.Max(p => p.Z)));
            // a level shows in a section or elevation only where its height is inside the crop
            if (e is Level level && !ViewDirection.IsAlmostEqualTo(XYZ.BasisZ)) return level.Elevation >= outline.MinimumPoint.Z - 1e-6 && level.Elevation <= outline.MaximumPoint.Z + 1e-6;
            var bb = e.get_BoundingBox(this);
            if (bb == null) return true;
            return outline.Intersects(new Outline(bb.Min, bb.Max), 1e-6);
        }

        private readonly HashSet<ElementId> _hidden = new HashSet<ElementId>();
        private HashSet<ElementId> _isolated;
        public void HideElements(ICollection<ElementId> ids) { foreach (var id in ids) _hidden.Add(id); }
        public void UnhideElements(ICollection<ElementId> ids) { foreach (var id in ids) _hidden.Remove(id); }
        /// <summary>
        /// The isolated id is only kept in a private field that nothing in the view reads, so other
        /// elements still show. Revit's temporary isolate hides them.
        /// </summary>
        public void IsolateElementTemporary(ElementId id) => _isolated = new HashSet<ElementId> { id };
        public void DisableTemporaryViewMode(TemporaryViewMode mode) => _isolated = null;
        public bool IsHidden(ElementId id) => _hidden.Contains(id);
        /// <summary>
        /// The getter always hands back fresh, empty settings, and both setters do nothing. Revit
        /// keeps the overrides set on a view and returns them.
        /// </summary>
        public OverrideGraphicSettings GetCategoryOverrides(ElementId categoryId) => new OverrideGraphicSettings();
        public void SetCategoryOverrides(ElementId categoryId, OverrideGraphicSettings settings) { }
        public void SetElementOverrides(ElementId elementId, OverrideGraphicSettings settings) { }
        public bool CanHaveAnnotationCrop => ViewType != ViewType.ThreeD && ViewType != ViewType.DrawingSheet;
        public bool AreGraphicsOverridesAllowed() => !(this is ViewSchedule) && ViewType != ViewType.DrawingSheet;
    }

    /// <summary>A view's crop region: an element the view owns; rotating it rotates the view's crop.</summary>
    public class ViewCropRegion : Element
    {
        private readonly View _view;
        internal ViewCropRegion(View view) : base(BuiltInCategory.OST_Viewers) { _view = view; }
        protected override void OnAttached() => OwnerViewId = _view.Id;
        internal override ElementId IdParameterValue => _view.Id;
        internal override void ApplyTransform(Transform t)
        {
            var crop = _view.CropBox;
            _view.RightDirection = t.OfVector(_view.RightDirection);
            _view.UpDirection = t.OfVector(_view.UpDirection);
            _view.Origin = t.OfPoint(_view.Origin);
            _view.CropBox = new BoundingBoxXYZ { Min = crop.Min, Max = crop.Max, Transform = t.Multiply(crop.Transform), Enabled = crop.Enabled };
        }
    }

    /// <summary>
    /// Each setter drops its value and returns the same object, and the copy constructor copies
    /// nothing, so no colour or pattern is ever held. Revit's class keeps them.
    /// </summary>
    public class OverrideGraphicSettings
    {
        public OverrideGraphicSettings() { }
        public OverrideGraphicSettings(OverrideGraphicSettings other) { }
        public OverrideGraphicSettings SetCutForegroundPatternColor(Color color) => this;
        public OverrideGraphicSettings SetCutForegroundPatternId(ElementId id) => this;
        public OverrideGraphicSettings SetProjectionLineColor(Color color) => this;
    }

    public class ViewCropRegionShapeManager
    {
        private readonly View _view;
        internal ViewCropRegionShapeManager(View view) { _view = view; }
        public bool CanHaveAnnotationCrop => _view.CanHaveAnnotationCrop;
        private CurveLoop _shape;
        public IList<CurveLoop> GetCropShape()
        {
            // The loop is always built from the rectangular crop box. A shape given to
            // SetCropShape is kept but never returned here, unlike Revit, which returns a
            // non-rectangular shape once one is set.
            var cb = _view.CropBox; var t = cb.Transform;
            var z = cb.Max.Z;
            var p = new[] { new XYZ(cb.Min.X, cb.Min.Y, z), new XYZ(cb.Max.X, cb.Min.Y, z), new XYZ(cb.Max.X, cb.Max.Y, z), new XYZ(cb.Min.X, cb.Max.Y, z) }.Select(t.OfPoint).ToList();
            // in a section or elevation the loop runs as Revit's does: up the left side, along the top, down the right and back along the bottom
            if (Math.Abs(_view.ViewDirection.Z) < 1 - 1e-9) p = new List<XYZ> { p[0], p[3], p[2], p[1] };
            var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(p[0], p[1]), Line.CreateBound(p[1], p[2]), Line.CreateBound(p[2], p[3]), Line.CreateBound(p[3], p[0]) });
            return new List<CurveLoop> { loop };
        }
        /// <summary>Sets the crop to the loop's extent in the view's plane.</summary>
        public void SetCropShape(CurveLoop boundary)
        {
            var inv = _view.CropBox.Transform.Inverse;
            var pts = boundary.SelectMany(c => c.Tessellate()).Select(inv.OfPoint).ToList();
            var cb = _view.CropBox;
            _view.CropBox = new BoundingBoxXYZ { Min = new XYZ(pts.Min(p => p.X), pts.Min(p => p.Y), cb.Min.Z), Max = new XYZ(pts.Max(p => p.X), pts.Max(p => p.Y), cb.Max.Z), Transform = cb.Transform };
            _view.CropBoxActive = true;
            _shape = boundary;
        }
        public void RemoveCropRegionShape() => _shape = null;
        public double LeftAnnotationCropOffset { get; set; }
        public double RightAnnotationCropOffset { get; set; }
        public double TopAnnotationCropOffset { get; set; }
        public double BottomAnnotationCropOffset { get; set; }
    }

    public class ViewPlan : View
    {
        internal ViewPlan(ViewType type) : base(type) { }
        protected override View CreateEmptyCopy() => new ViewPlan(ViewType);
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            var level = document.GetElement(levelId) as Level;
            if (type == null || level == null) throw new Exceptions.ArgumentException("viewFamilyTypeId or levelId is not valid.");
            var viewType = type.ViewFamily == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : type.ViewFamily == ViewFamily.StructuralPlan ? ViewType.EngineeringPlan : type.ViewFamily == ViewFamily.AreaPlan ? ViewType.AreaPlan : ViewType.FloorPlan;
            var plan = document.AddElement(new ViewPlan(viewType));
            plan.ChangeTypeId(viewFamilyTypeId);
            plan.GenLevelId = levelId;
            plan.Origin = new XYZ(0, 0, level.Elevation);
            if (viewType == ViewType.CeilingPlan) { plan.ViewDirection = -XYZ.BasisZ; plan.UpDirection = XYZ.BasisY; plan.RightDirection = -XYZ.BasisX; }
            plan.Name = UniqueName(document, level.Name);
            plan.ViewTemplateId = type.DefaultTemplateId;
            return plan;
        }
        internal static string UniqueName(Document document, string name)
        {
            var candidate = name;
            for (var i = 1; document.AllElements.OfType<View>().Any(v => v.Name == candidate); i++) candidate = $"{name}({i})";
            return candidate;
        }
        public PlanViewRange GetViewRange() => Get<PlanViewRange>("ViewRange") ?? new PlanViewRange(GenLevel?.Id);
        internal override bool Shows(Element e)
        {
            if (!base.Shows(e)) return false;
            if (e.OwnerViewId != ElementId.InvalidElementId || e is Grid) return true;
            var bb = e.get_BoundingBox(this);
            var z = GenLevel?.Elevation ?? Origin.Z;
            return bb == null ? e.LevelId == Get("GenLevel", ElementId.InvalidElementId) : bb.Min.Z <= z + 4 + 1e-9 && bb.Max.Z >= z - 1e-9;
        }
    }

    public enum PlanViewPlane { TopClipPlane, CutPlane, BottomClipPlane, UnderlayBottom, ViewDepthPlane }

    public class PlanViewRange
    {
        private readonly Dictionary<PlanViewPlane, double> _offsets = new Dictionary<PlanViewPlane, double> { [PlanViewPlane.TopClipPlane] = 7.5, [PlanViewPlane.CutPlane] = 4, [PlanViewPlane.BottomClipPlane] = 0, [PlanViewPlane.ViewDepthPlane] = 0 };
        private readonly ElementId _level;
        internal PlanViewRange(ElementId level) { _level = level ?? ElementId.InvalidElementId; }
        public double GetOffset(PlanViewPlane plane) => _offsets.TryGetValue(plane, out var v) ? v : 0;
    }

    public class ViewSection : View
    {
        internal ViewSection(ViewType type) : base(type) { }
        protected override View CreateEmptyCopy() => new ViewSection(ViewType);

        /// <summary>A section whose crop box (in its own coordinates) is the given box; the box's transform places it.</summary>
        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
        {
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            if (type == null) throw new Exceptions.ArgumentException("viewFamilyTypeId is not valid.");
            var section = document.AddElement(new ViewSection(type.ViewFamily == ViewFamily.Detail ? ViewType.Detail : ViewType.Section));
            section.ChangeTypeId(viewFamilyTypeId);
            section.Place(sectionBox);
            section.Name = ViewPlan.UniqueName(document, "Section 1");
            return section;
        }


        public static View CreateCallout(Document document, ElementId parentViewId, ElementId viewFamilyTypeId, XYZ point1, XYZ point2)
        {
            var parent = document.GetElement(parentViewId) as View;
            View callout = parent is ViewPlan ? (View)document.AddElement(new ViewPlan(parent.ViewType)) : document.AddElement(new ViewSection(parent.ViewType));
            callout.ChangeTypeId(viewFamilyTypeId);
            callout.Origin = parent.Origin; callout.ViewDirection = parent.ViewDirection; callout.UpDirection = parent.UpDirection; callout.RightDirection = parent.RightDirection;
            callout.Set("GenLevel", parent.GenLevel?.Id ?? ElementId.InvalidElementId);
            var inv = parent.ViewTransform.Inverse;
            var a = inv.OfPoint(point1); var b = inv.OfPoint(point2);
            callout.CropBoxActive = true;
            callout.CropBox = new BoundingBoxXYZ { Min = new XYZ(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), -50), Max = new XYZ(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), 50), Transform = callout.ViewTransform };
            callout.Name = ViewPlan.UniqueName(document, "Callout of " + parent.Name);
            callout.Set("PrimaryView", parentViewId);
            return callout;
        }

        internal void Place(BoundingBoxXYZ box)
        {
            var t = box.Transform ?? Transform.Identity;
            Origin = t.Origin; RightDirection = t.BasisX.Normalize(); UpDirection = t.BasisY.Normalize(); ViewDirection = t.BasisZ.Normalize();
            CropBoxActive = true;
            CropBox = new BoundingBoxXYZ { Min = box.Min, Max = box.Max, Transform = ViewTransform };
        }
    }

    public enum AssemblyDetailViewOrientation { ElevationTop, ElevationBottom, ElevationLeft, ElevationRight, ElevationFront, ElevationBack, DetailSectionA, DetailSectionB, HorizontalDetail }

    /// <summary>Views and sheets that belong to an assembly. The stand-in's detail sections look at the members' box from its front (from -Y).</summary>
    public static class AssemblyViewUtils
    {
        public static ViewSection CreateDetailSection(Document document, ElementId assemblyInstanceId, AssemblyDetailViewOrientation viewOrientation)
        {
            var assembly = (AssemblyInstance)document.GetElement(assemblyInstanceId);
            var boxes = assembly.GetMemberIds().Select(id => document.GetElement(id).get_BoundingBox(null)).Where(b => b != null).ToList();
            if (!boxes.Any()) throw new Exceptions.ArgumentException("The assembly has no members with geometry.");
            var min = new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z));
            var max = new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z));
            var half = (max - min) / 2;
            var t = Transform.Identity;
            t.Origin = (min + max) / 2; t.BasisX = XYZ.BasisX; t.BasisY = XYZ.BasisZ; t.BasisZ = -XYZ.BasisY;
            var type = document.AllElements.OfType<ViewFamilyType>().First(v => v.ViewFamily == ViewFamily.Section);
            var section = ViewSection.CreateSection(document, type.Id, new BoundingBoxXYZ { Min = new XYZ(-half.X, -half.Z, -half.Y), Max = new XYZ(half.X, half.Z, half.Y), Transform = t });
            section.AssociatedAssemblyInstanceId = assemblyInstanceId;
            return section;
        }

        public static View3D Create3DOrthographic(Document document, ElementId assemblyInstanceId)
        {
            var view = View3D.CreateIsometric(document, document.AllElements.OfType<ViewFamilyType>().First(v => v.ViewFamily == ViewFamily.ThreeDimensional).Id);
            view.AssociatedAssemblyInstanceId = assemblyInstanceId;
            return view;
        }

        public static ViewSheet CreateSheet(Document document, ElementId assemblyInstanceId, ElementId titleBlockId)
        {
            var sheet = ViewSheet.Create(document, titleBlockId);
            sheet.AssociatedAssemblyInstanceId = assemblyInstanceId;
            return sheet;
        }
    }

    public class View3D : View
    {
        internal View3D() : base(ViewType.ThreeD) { }
        protected override View CreateEmptyCopy() => new View3D();
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            var v = document.AddElement(new View3D());
            v.ChangeTypeId(viewFamilyTypeId);
            v.ViewDirection = new XYZ(-1, 1, -1).Normalize();
            v.UpDirection = new XYZ(1, -1, 2).Normalize();
            v.RightDirection = v.UpDirection.CrossProduct(v.ViewDirection);
            v.Name = ViewPlan.UniqueName(document, "{3D}");
            return v;
        }
        public bool IsSectionBoxActive { get => Get<bool>("SectionBoxActive"); set => Set("SectionBoxActive", value); }
        public void SetSectionBox(BoundingBoxXYZ box) { Set("SectionBox", box); IsSectionBoxActive = true; }
        public BoundingBoxXYZ GetSectionBox() => Get<BoundingBoxXYZ>("SectionBox");
        public void SetOrientation(ViewOrientation3D orientation) { ViewDirection = -orientation.ForwardDirection; UpDirection = orientation.UpDirection; RightDirection = UpDirection.CrossProduct(ViewDirection); Set("Eye", orientation.EyePosition); }
    }

    public class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection) { EyePosition = eyePosition; UpDirection = upDirection.Normalize(); ForwardDirection = forwardDirection.Normalize(); }
        public XYZ EyePosition { get; }
        public XYZ UpDirection { get; }
        public XYZ ForwardDirection { get; }
    }

    public class ViewDrafting : View
    {
        internal ViewDrafting() : base(ViewType.DraftingView) { }
        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            var v = document.AddElement(new ViewDrafting());
            v.ChangeTypeId(viewFamilyTypeId);
            v.Name = ViewPlan.UniqueName(document, "Drafting 1");
            return v;
        }
    }

    public class ViewSchedule : View
    {
        internal ViewSchedule() : base(BuiltInCategory.OST_Schedules, ViewType.Schedule) { }
        public ScheduleDefinition Definition { get; } = new ScheduleDefinition();
        public static ViewSchedule CreateSchedule(Document document, ElementId categoryId)
        {
            var s = document.AddElement(new ViewSchedule());
            s.Definition.CategoryId = categoryId;
            s.Name = ViewPlan.UniqueName(document, "Schedule");
            return s;
        }
        /// <summary>A duplicate schedule has the same category, fields, filters and sorting.</summary>
        protected override View CreateEmptyCopy()
        {
            var copy = new ViewSchedule();
            copy.Definition.CopyFrom(Definition);
            return copy;
        }
        public bool IsTitleblockRevisionSchedule => false;
    }

    public class ScheduleDefinition
    {
        public ElementId CategoryId { get; internal set; } = ElementId.InvalidElementId;
        private readonly List<ScheduleField> _fields = new List<ScheduleField>();
        private readonly List<ScheduleFilter> _filters = new List<ScheduleFilter>();
        private readonly List<ScheduleSortGroupField> _sortFields = new List<ScheduleSortGroupField>();
        internal void CopyFrom(ScheduleDefinition other)
        {
            CategoryId = other.CategoryId;
            _fields.AddRange(other._fields.Select(f => f.Clone()));
            _filters.AddRange(other._filters.Select(f => f.Clone()));
            _sortFields.AddRange(other._sortFields);
        }
        public int GetFieldCount() => _fields.Count;
        public ScheduleField GetField(int index) => _fields[index];
        public ScheduleField GetField(ScheduleFieldId id) => _fields.FirstOrDefault(f => f.FieldId.IntegerValue == id.IntegerValue);
        /// <summary>
        /// The field type argument is ignored and nothing checks that the parameter can be
        /// scheduled, unlike Revit, which rejects a parameter the schedule cannot hold.
        /// </summary>
        public ScheduleField AddField(ScheduleFieldType type, ElementId parameterId) { var f = new ScheduleField(new ScheduleFieldId(_fields.Count), parameterId); _fields.Add(f); return f; }
        public IList<ScheduleFilter> GetFilters() => _filters.ToList();
        public ScheduleFilter GetFilter(int index) => _filters[index];
        public void AddFilter(ScheduleFilter filter) => _filters.Add(filter);
        public void SetFilter(int index, ScheduleFilter filter) => _filters[index] = filter;
        public void RemoveFilter(int index) => _filters.RemoveAt(index);
    }

    public enum ScheduleFieldType { Instance, ElementType, Count, ViewBased, Formula, Percentage, Room, FromRoom, ToRoom, ProjectInfo, Material, MaterialQuantity, RevitLinkInstance, RevitLinkType, StructuralMaterial, Space, Analytical }
    public enum ScheduleFilterType { Invalid, Equal, NotEqual, GreaterThan, GreaterThanOrEqual, LessThan, LessThanOrEqual, Contains, NotContains, BeginsWith, NotBeginsWith, EndsWith, NotEndsWith, HasParameter, HasValue, HasNoValue, IsAssociatedWithGlobalParameter, IsNotAssociatedWithGlobalParameter }
    public enum ScheduleSortOrder { Ascending, Descending }

    public class ScheduleFieldId
    {
        public ScheduleFieldId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
    }

    public class ScheduleField
    {
        internal ScheduleField(ScheduleFieldId id, ElementId parameterId) { FieldId = id; ParameterId = parameterId; }
        public ScheduleFieldId FieldId { get; }
        public ElementId ParameterId { get; }
        /// <summary>
        /// The heading starts empty and GetName returns it, unlike Revit, where both start as the
        /// parameter's name.
        /// </summary>
        public string ColumnHeading { get; set; } = string.Empty;
        public bool IsHidden { get; set; }
        /// <summary>
        /// Every field reports Instance here, whatever type it was added with, while Revit reports
        /// the field's real type.
        /// </summary>
        public ScheduleFieldType FieldType => ScheduleFieldType.Instance;
        public string GetName() => ColumnHeading;
        internal ScheduleField Clone() => (ScheduleField)MemberwiseClone();
    }

    public class ScheduleFilter
    {
        public ScheduleFilter() { }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType) { FieldId = fieldId; FilterType = filterType; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, string value) : this(fieldId, filterType) { _value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, int value) : this(fieldId, filterType) { _value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, double value) : this(fieldId, filterType) { _value = value; }
        public ScheduleFilter(ScheduleFieldId fieldId, ScheduleFilterType filterType, ElementId value) : this(fieldId, filterType) { _value = value; }
        private object _value;
        public ScheduleFieldId FieldId { get; set; }
        public ScheduleFilterType FilterType { get; set; }
        public bool IsStringValue => _value is string;
        public bool IsIntegerValue => _value is int;
        public bool IsDoubleValue => _value is double;
        public bool IsElementIdValue => _value is ElementId;
        public bool IsNullValue => _value == null;
        public string GetStringValue() => _value as string;
        public int GetIntegerValue() => _value is int i ? i : 0;
        public double GetDoubleValue() => _value is double d ? d : 0;
        public ElementId GetElementIdValue() => _value as ElementId;
        public void SetValue(string value) => _value = value;
        public void SetValue(int value) => _value = value;
        public void SetValue(double value) => _value = value;
        public void SetValue(ElementId value) => _value = value;
        internal ScheduleFilter Clone() => (ScheduleFilter)MemberwiseClone();
    }

    public class ScheduleSortGroupField
    {
        public ScheduleSortGroupField(ScheduleFieldId fieldId) { FieldId = fieldId; }
        /// <summary>
        /// The sort order argument is dropped, unlike Revit, which stores it on the sort field.
        /// </summary>
        public ScheduleSortGroupField(ScheduleFieldId fieldId, ScheduleSortOrder order) { FieldId = fieldId; }
        public ScheduleFieldId FieldId { get; }
    }

    public class ViewSheet : View
    {
        internal ViewSheet() : base(BuiltInCategory.OST_Sheets, ViewType.DrawingSheet) { }
        protected override void OnAttached()
        {
            base.OnAttached();
            AddParameter(BuiltInParameter.SHEET_NUMBER, "Sheet Number", StorageType.String, () => SheetNumber, v => SheetNumber = (string)v);
            AddParameter(BuiltInParameter.SHEET_NAME, "Sheet Name", StorageType.String, () => Name, v => Name = (string)v);
        }
        public static ViewSheet Create(Document document, ElementId titleBlockTypeId)
        {
            if (titleBlockTypeId != ElementId.InvalidElementId && (document.GetElement(titleBlockTypeId) as FamilySymbol)?.Category?.Id.Value != (long)BuiltInCategory.OST_TitleBlocks)
                throw new Exceptions.ArgumentException("titleBlockTypeId is not a valid title block type.");
            var sheet = document.AddElement(new ViewSheet());
            var number = document.AllElements.OfType<ViewSheet>().Count();
            while (document.AllElements.OfType<ViewSheet>().Any(s => s.SheetNumber == "A" + number)) number++;
            sheet.SheetNumber = "A" + number;
            sheet.Name = "Unnamed";
            sheet.Scale = 1;
            if (titleBlockTypeId != ElementId.InvalidElementId && document.GetElement(titleBlockTypeId) is FamilySymbol symbol)
            {
                var tb = document.Create.NewFamilyInstance(XYZ.Zero, symbol, sheet);
            }
            return sheet;
        }
        public string SheetNumber { get => Get<string>("SheetNumber", string.Empty); set { if (string.IsNullOrWhiteSpace(value) || value.IndexOfAny("{}[]|;<>?`~".ToCharArray()) >= 0) throw new Exceptions.ArgumentException("sheetNumber is empty or holds a prohibited character."); if (Document.AllElements.OfType<ViewSheet>().Any(s => s != this && s.SheetNumber == value)) throw new Exceptions.ArgumentException("Sheet number is already in use."); Set("SheetNumber", value); } }
        public bool IsPlaceholder => false;
        public ISet<ElementId> GetAllPlacedViews() => new HashSet<ElementId>(Document.AllElements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.ViewId));
        public ICollection<ElementId> GetAllViewports() => Document.AllElements.OfType<Viewport>().Where(v => v.SheetId == Id).Select(v => v.Id).ToList();
        internal override bool Shows(Element e) => e.OwnerViewId == Id;
        public override BoundingBoxXYZ get_BoundingBox(View view) => null;
        public new BoundingBoxUV Outline
        {
            get
            {
                var tb = Document.AllElements.OfType<FamilyInstance>().FirstOrDefault(f => f.OwnerViewId == Id && f.Category?.Id.Value == (long)BuiltInCategory.OST_TitleBlocks);
                var w = tb?.Symbol?.LookupParameter("Sheet Width")?.AsDouble() ?? 2.75;
                var h = tb?.Symbol?.LookupParameter("Sheet Height")?.AsDouble() ?? 1.7;
                return new BoundingBoxUV(0, 0, w, h);
            }
        }
    }

    /// <summary>A viewport type (Revit gives it as a plain ElementType of the family "Viewport"): whether it shows a title, and the title's family.</summary>
    internal class ViewportType : ElementType
    {
        internal ViewportType(string name, bool showTitle, ElementId titleId) : base(BuiltInCategory.OST_Viewports) { PendingName = name; Set("ShowLabel", showTitle ? 1 : 0); Set("LabelTag", titleId); }
        protected override void OnAttached()
        {
            base.OnAttached();
            FamilyName = "Viewport";
            AddParameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL, "Show Title", StorageType.Integer, () => Get("ShowLabel", 1), v => Set("ShowLabel", v));
            AddParameter(BuiltInParameter.VIEWPORT_ATTR_LABEL_TAG, "Title", StorageType.ElementId, () => Get("LabelTag", ElementId.InvalidElementId), v => Set("LabelTag", v));
        }
        protected override Element MemberwiseCloneForDuplicate() => Document.AddElement(new ViewportType(Name, Get("ShowLabel", 1) == 1, Get("LabelTag", ElementId.InvalidElementId)));
    }

    public class Viewport : Element
    {
        private Viewport() : base(BuiltInCategory.OST_Viewports) { }
        protected override void OnAttached()
        {
            AddParameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER, "Detail Number", StorageType.String, () => Get<string>("DetailNumber", "1"), v => Set("DetailNumber", v));
            AddParameter(BuiltInParameter.VIEWPORT_SHEET_NUMBER, "Sheet Number", StorageType.String, () => (Document.GetElement(SheetId) as ViewSheet)?.SheetNumber, null);
            AddParameter(BuiltInParameter.VIEWPORT_ATTR_SHOW_LABEL, "Show Title", StorageType.Integer, () => Get("ShowLabel", 1), v => Set("ShowLabel", v));
        }
        public static bool CanAddViewToSheet(Document document, ElementId viewSheetId, ElementId viewId)
        {
            // The sheet id is never looked at, so any id passes here, unlike Revit, which also
            // checks that it names a sheet.
            var view = document.GetElement(viewId) as View;
            if (view == null || view is ViewSheet || view.IsTemplate || view is ViewSchedule) return false;
            var placed = document.AllElements.OfType<Viewport>().Any(v => v.ViewId == viewId);
            return !placed || view.ViewType == ViewType.Legend;
        }
        public static Viewport Create(Document document, ElementId viewSheetId, ElementId viewId, XYZ point)
        {
            if (!CanAddViewToSheet(document, viewSheetId, viewId)) throw new Exceptions.ArgumentException("The view cannot be added to the sheet.");
            var vp = document.AddElement(new Viewport());
            vp.Set("SheetId", viewSheetId); vp.Set("ViewId", viewId);
            vp.OwnerViewId = viewSheetId;
            vp.Set("Center", point);
            vp.ChangeTypeId(document.AllElements.OfType<ViewportType>().FirstOrDefault()?.Id ?? ElementId.InvalidElementId);
            var number = document.AllElements.OfType<Viewport>().Count(v => v.SheetId == viewSheetId);
            vp.get_Parameter(BuiltInParameter.VIEWPORT_DETAIL_NUMBER).Set(number.ToString());
            return vp;
        }
        public ElementId SheetId => Get("SheetId", ElementId.InvalidElementId);
        public ElementId ViewId => Get("ViewId", ElementId.InvalidElementId);
        public XYZ GetBoxCenter() => Get("Center", XYZ.Zero);
        public XYZ LabelOffset { get => Get("LabelOffset", XYZ.Zero); set => Set("LabelOffset", value); }
        public double LabelLineLength { get => Get("LabelLineLength", 0.1); set => Set("LabelLineLength", value); }
        public ViewportRotation Rotation { get => Get("Rotation", ViewportRotation.None); set => Set("Rotation", value); }
        /// <summary>The viewport's box on the sheet: the view's outline centred on the box centre.</summary>
        public Outline GetBoxOutline()
        {
            // The box ignores Rotation, so a rotated viewport keeps its unrotated width and
            // height. In Revit, turning a viewport a quarter turn swaps them.
            var o = (Document.GetElement(ViewId) as View).Outline;
            var w = o.Max.U - o.Min.U; var h = o.Max.V - o.Min.V;
            var c = GetBoxCenter();
            return new Outline(new XYZ(c.X - w / 2, c.Y - h / 2, 0), new XYZ(c.X + w / 2, c.Y + h / 2, 0));
        }
        public Outline GetLabelOutline()
        {
            var box = GetBoxOutline();
            var origin = box.MinimumPoint + LabelOffset;
            return new Outline(new XYZ(origin.X, origin.Y - 0.05, 0), new XYZ(origin.X + LabelLineLength, origin.Y, 0));
        }
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var o = GetBoxOutline();
            return new BoundingBoxXYZ { Min = o.MinimumPoint, Max = o.MaximumPoint };
        }
        internal override bool DependsOn(Element other) => base.DependsOn(other) || ViewId == other.Id;
    }

    public enum ViewportRotation { None, Clockwise, Counterclockwise }

    public class ElevationMarker : Element
    {
        private ElevationMarker() : base(BuiltInCategory.OST_Elev) { }
        public static ElevationMarker CreateElevationMarker(Document document, ElementId viewFamilyTypeId, XYZ origin, int initialViewScale)
        {
            var m = document.AddElement(new ElevationMarker());
            m.Location = new LocationPoint(origin);
            m.ChangeTypeId(viewFamilyTypeId);
            m.Set("Scale", initialViewScale);
            return m;
        }
        public int MaximumViewCount => 4;
        /// <summary>The marker's symbol: a box two feet across at 1/4" scale, grown with the scale.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view)
        {
            var p = ((LocationPoint)Location).Point;
            var half = new XYZ(1, 1, 0) * (Get("Scale", 96) / 96.0);
            return new BoundingBoxXYZ { Min = p - half, Max = p + half };
        }
        public bool IsAvailableIndex(int index) => Get("View" + index, ElementId.InvalidElementId) == ElementId.InvalidElementId;
        public ElementId GetViewId(int index) => Get("View" + index, ElementId.InvalidElementId);

        /// <summary>Moves the marker and the elevations it carries.</summary>
        internal override void ApplyTransform(Transform t)
        {
            base.ApplyTransform(t);
            for (var i = 0; i < 4; i++) (Document.GetElement(GetViewId(i)) as View)?.ApplyTransform(t);
        }

        /// <summary>A copy of the marker carries copies of its elevations, as in Revit.</summary>
        internal ElevationMarker CopyWithElevations(XYZ translation)
        {
            var copy = CreateElevationMarker(Document, GetTypeId(), ((LocationPoint)Location).Point, Get("Scale", 96));
            for (var i = 0; i < 4; i++)
            {
                if (!(Document.GetElement(GetViewId(i)) is ViewSection original)) continue;
                var elevation = copy.CreateElevation(Document, Get("Plan" + i, ElementId.InvalidElementId), i);
                elevation.Origin = original.Origin; elevation.ViewDirection = original.ViewDirection; elevation.UpDirection = original.UpDirection; elevation.RightDirection = original.RightDirection;
                elevation.CropBox = original.CropBox;
            }
            ElementTransformUtils.TransformElement(copy, Transform.CreateTranslation(translation));
            return copy;
        }

        /// <summary>As in Revit, index 0 looks west (-X), 1 north (+Y), 2 east (+X), 3 south (-Y): clockwise from west.</summary>
        public ViewSection CreateElevation(Document document, ElementId viewPlanId, int index)
        {
            if (!IsAvailableIndex(index)) throw new Exceptions.ArgumentException("The index is already used.");
            // A view id that is not a plan is accepted here, with the marker's own height used
            // instead. Revit throws when the view is not a plan view.
            var plan = document.GetElement(viewPlanId) as ViewPlan;
            var origin = ((LocationPoint)Location).Point;
            var z = plan?.GenLevel?.Elevation ?? origin.Z;
            var looks = new[] { -XYZ.BasisX, XYZ.BasisY, XYZ.BasisX, -XYZ.BasisY };
            var look = looks[index];
            var section = document.AddElement(new ViewSection(ViewType.Elevation));
            section.ChangeTypeId(GetTypeId());
            section.Scale = Get("Scale", 96);
            section.Origin = new XYZ(origin.X, origin.Y, z);
            section.ViewDirection = -look;
            section.UpDirection = XYZ.BasisZ;
            section.RightDirection = section.UpDirection.CrossProduct(section.ViewDirection);
            section.CropBoxActive = true;
            section.CropBox = new BoundingBoxXYZ { Min = new XYZ(-10, 0, -30), Max = new XYZ(10, 10, 0), Transform = section.ViewTransform };
            section.Name = ViewPlan.UniqueName(document, "Elevation " + (document.AllElements.OfType<ViewSection>().Count(v => v.ViewType == ViewType.Elevation)) + " - " + new[] { "West", "North", "East", "South" }[index]);
            section.Set("Marker", Id);
            Set("View" + index, section.Id);
            Set("Plan" + index, viewPlanId);
            return section;
        }
    }

    public class Dimension : Element
    {
        internal Dimension() : base(BuiltInCategory.OST_Dimensions) { }
        public Curve Curve { get => Get<Curve>("Curve"); internal set => Set("Curve", value); }
        public ReferenceArray References { get; internal set; } = new ReferenceArray();
        public DimensionType DimensionType { get => Document.GetElement(GetTypeId()) as DimensionType; set => ChangeTypeId(value.Id); }
        public View View => Document.GetElement(OwnerViewId) as View;
        public double? Value => Segments.Size == 0 ? Curve?.Length : (double?)null;
        /// <summary>
        /// Text is the raw length in feet with up to two decimals, in invariant culture. For
        /// example, 3.456 gives "3.46". Revit formats the value with the project's units.
        /// </summary>
        public string ValueString => Value?.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        public int NumberOfSegments => Segments.Size;
        public DimensionSegmentArray Segments { get; internal set; } = new DimensionSegmentArray();
        public XYZ Origin => Curve?.Evaluate(0.5, true);
        public XYZ TextPosition { get => Get("TextPosition", Origin); set => Set("TextPosition", value); }
        public XYZ LeaderEndPosition { get => Get("LeaderEnd", Origin); set => Set("LeaderEnd", value); }
        public bool HasLeader { get; set; }
        public string ValueOverride { get => Get<string>("ValueOverride"); set => Set("ValueOverride", value); }
        public string Above { get; set; }
        public string Below { get; set; }
        protected override IEnumerable<GeometryObject> BuildGeometry() { if (Curve != null) yield return Curve; }
    }

    public class FormatOptions
    {
        public FormatOptions() { }
    }

    public class DimensionSegment
    {
        internal DimensionSegment(double value, XYZ origin) { Value = value; Origin = origin; }
        public double? Value { get; }
        public string ValueString => Value?.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        public XYZ Origin { get; }
        private XYZ _textPosition;
        /// <summary>Where the segment's value is written: at its origin until moved, as the whole dimension's text.</summary>
        public XYZ TextPosition { get => _textPosition ?? Origin; set => _textPosition = value; }
        public XYZ LeaderEndPosition { get; set; }
        public string ValueOverride { get; set; }
    }

    public class DimensionSegmentArray : System.Collections.IEnumerable
    {
        internal readonly List<DimensionSegment> Items = new List<DimensionSegment>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public DimensionSegment get_Item(int i) => Items[i];
        public System.Collections.IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public enum TagMode { TM_ADDBY_CATEGORY, TM_ADDBY_MULTICATEGORY, TM_ADDBY_MATERIAL }
    public enum TagOrientation { Horizontal, Vertical, AnyModelDirection }
    public enum LeaderEndCondition { Attached, Free }

    public class IndependentTag : Element
    {
        private IndependentTag(BuiltInCategory category) : base(category) { }
        public static IndependentTag Create(Document document, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ pnt)
        {
            var tagged = document.GetElement(referenceToTag);
            // The tag mode argument is ignored, so the tag's category always comes from the tagged
            // element's category, unlike Revit, where the multi-category and material modes give
            // other kinds of tag.
            var category = TagCategoryOf(tagged?.Category?.BuiltInCategory ?? BuiltInCategory.INVALID);
            var tag = document.AddElement(new IndependentTag(category));
            tag.OwnerViewId = ownerDBViewId;
            tag.Set("Tagged", new List<ElementId> { referenceToTag.ElementId });
            tag.HasLeader = addLeader; tag.TagOrientation = tagOrientation; tag.TagHeadPosition = pnt;
            return tag;
        }
        public static IndependentTag Create(Document document, ElementId symbolId, ElementId ownerDBViewId, Reference referenceToTag, bool addLeader, TagOrientation tagOrientation, XYZ pnt)
        {
            var tag = Create(document, ownerDBViewId, referenceToTag, addLeader, TagMode.TM_ADDBY_CATEGORY, tagOrientation, pnt);
            tag.ChangeTypeId(symbolId);
            return tag;
        }
        internal static BuiltInCategory TagCategoryOf(BuiltInCategory category)
        {
            switch (category)
            {
                case BuiltInCategory.OST_Walls: return BuiltInCategory.OST_WallTags;
                case BuiltInCategory.OST_Doors: return BuiltInCategory.OST_DoorTags;
                case BuiltInCategory.OST_Windows: return BuiltInCategory.OST_WindowTags;
                case BuiltInCategory.OST_Rooms: return BuiltInCategory.OST_RoomTags;
                case BuiltInCategory.OST_DuctCurves: return BuiltInCategory.OST_DuctTags;
                case BuiltInCategory.OST_PipeCurves: return BuiltInCategory.OST_PipeTags;
                case BuiltInCategory.OST_FlexDuctCurves: return BuiltInCategory.OST_FlexDuctTags;
                case BuiltInCategory.OST_FlexPipeCurves: return BuiltInCategory.OST_FlexPipeTags;
                default: return BuiltInCategory.OST_MultiCategoryTags;
            }
        }
        public bool HasLeader { get => Get<bool>("HasLeader"); set => Set("HasLeader", value); }
        public bool MultiLeader => GetTaggedLocalElementIds().Count > 1;
        public TagOrientation TagOrientation { get => Get("Orientation", TagOrientation.Horizontal); set => Set("Orientation", value); }
        public XYZ TagHeadPosition { get => Get<XYZ>("Head"); set => Set("Head", value); }
        public LeaderEndCondition LeaderEndCondition { get => Get("LeaderEnd", LeaderEndCondition.Attached); set => Set("LeaderEnd", value); }
        public ICollection<ElementId> GetTaggedLocalElementIds() => Get("Tagged", new List<ElementId>()).ToList();
        public ISet<LinkElementId> GetTaggedElementIds() => new HashSet<LinkElementId>(GetTaggedLocalElementIds().Select(id => new LinkElementId(id)));
        public void AddReferences(IList<Reference> references) => Set("Tagged", GetTaggedLocalElementIds().Concat(references.Select(r => r.ElementId)).Distinct().ToList());
        public bool CanLeaderEndConditionBeAssigned(LeaderEndCondition condition) => HasLeader;
        public IList<Reference> GetTaggedReferences() => GetTaggedLocalElementIds().Select(id => Document.GetElement(id)).Where(e => e != null).Select(e => new Reference(e)).ToList();
        /// <summary>
        /// The reference is ignored, so every tagged reference shares one leader end here. Revit
        /// keeps a separate leader end for each reference, and likewise a separate elbow.
        /// </summary>
        public void SetLeaderEnd(Reference reference, XYZ point) => Set("LeaderEndPoint", point);
        public XYZ GetLeaderEnd(Reference reference) => Get<XYZ>("LeaderEndPoint") ?? TagHeadPosition;
        public void SetLeaderElbow(Reference reference, XYZ point) => Set("Elbow", point);
        internal override bool DependsOn(Element other) => base.DependsOn(other) || GetTaggedLocalElementIds().Contains(other.Id);
        /// <summary>A tag's extent in the model: a small box about its head, wide along its view's right and high along its up, grown with the view scale.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) => BoxAbout(Document.GetElement(OwnerViewId) as View, TagHeadPosition ?? XYZ.Zero);

        internal static BoundingBoxXYZ BoxAbout(View ownerView, XYZ head)
        {
            var scale = ownerView?.Scale ?? 96;
            var half = (ownerView?.RightDirection ?? XYZ.BasisX) * (0.02 * scale) + (ownerView?.UpDirection ?? XYZ.BasisY) * (0.01 * scale);
            half = new XYZ(System.Math.Abs(half.X), System.Math.Abs(half.Y), System.Math.Abs(half.Z));
            return new BoundingBoxXYZ { Min = head - half, Max = head + half };
        }
    }
}

namespace Autodesk.Revit.Creation
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Architecture;

    /// <summary>Stand-in for Revit's creation document (Document.Create).</summary>
    public class Document
    {
        private readonly DB.Document _doc;
        internal Document(DB.Document doc) { _doc = doc; }

        public DetailCurve NewDetailCurve(View view, Curve geometryCurve)
        {
            var line = _doc.AddElement(geometryCurve is Line ? new DetailLine() : new DetailCurve());
            line.GeometryCurve = geometryCurve;
            line.OwnerViewId = view.Id;
            return line;
        }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane)
        {
            // The sketch plane is ignored here, while Revit places the curve on that plane and
            // rejects a curve that does not lie in it.
            var c = _doc.AddElement(new ModelCurve());
            c.GeometryCurve = geometryCurve;
            return c;
        }

        /// <summary>A linear dimension along the line, with one segment between each pair of neighbouring references.</summary>
        public Dimension NewDimension(View view, Line line, ReferenceArray references) => NewDimension(view, line, references, null);

        public Dimension NewDimension(View view, Line line, ReferenceArray references, DimensionType dimensionType)
        {
            if (references.Size < 2) throw new Exceptions.ArgumentException("A dimension needs at least two references.");
            var dim = _doc.AddElement(new Dimension());
            dim.OwnerViewId = view.Id;
            var dir = line.Direction;
            var positions = references.Items.Select(r => ReferencePosition(r, line)).OrderBy(p => (p - line.Origin).DotProduct(dir)).ToList();
            var start = line.Origin + dir * (positions.First() - line.Origin).DotProduct(dir);
            var end = line.Origin + dir * (positions.Last() - line.Origin).DotProduct(dir);
            dim.Curve = start.IsAlmostEqualTo(end) ? (Curve)line : Line.CreateBound(start, end);
            foreach (Reference r in references) dim.References.Append(r);
            if (positions.Count > 2)
                for (var i = 0; i + 1 < positions.Count; i++)
                {
                    var a = (positions[i] - line.Origin).DotProduct(dir); var b = (positions[i + 1] - line.Origin).DotProduct(dir);
                    dim.Segments.Items.Add(new DimensionSegment(b - a, line.Origin + dir * ((a + b) / 2)));
                }
            if (dimensionType != null) dim.ChangeTypeId(dimensionType.Id);
            return dim;
        }

        private XYZ ReferencePosition(Reference r, Line line)
        {
            if (r.GlobalPoint != null) return r.GlobalPoint;
            switch (r.GeometryObject)
            {
                case PlanarFace f:
                    var denom = f.FaceNormal.DotProduct(line.Direction);
                    return Math.Abs(denom) < 1e-12 ? f.Origin : line.Origin + line.Direction * ((f.Origin - line.Origin).DotProduct(f.FaceNormal) / denom);
                case Edge edge:
                    return edge.Evaluate(0.5);
            }
            var e = _doc.GetElement(r.ElementId);
            switch (e)
            {
                case Grid g: return g.Curve.GetEndPoint(0);
                case Level l: return new XYZ(line.Origin.X, line.Origin.Y, l.Elevation);
                default:
                    var bb = e?.get_BoundingBox(null);
                    return bb == null ? line.Origin : (bb.Min + bb.Max) / 2;
            }
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, View specView)
        {
            var fi = _doc.AddElement(new FamilyInstance(symbol, location));
            fi.OwnerViewId = specView.Id;
            return fi;
        }

        /// <summary>
        /// The structural type is ignored and the instance is added with only its symbol and
        /// location. Revit uses the type, for example to make a beam or column.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, DB.Structure.StructuralType structuralType) => _doc.AddElement(new FamilyInstance(symbol, location));

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, Level level, DB.Structure.StructuralType structuralType)
        {
            var fi = NewFamilyInstance(location, symbol, host, structuralType);
            fi.LevelId = level?.Id ?? host.LevelId;
            return fi;
        }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, DB.Structure.StructuralType structuralType)
        {
            var fi = _doc.AddElement(new FamilyInstance(symbol, location));
            fi.HostElementId = host.Id;
            if ((host.Location as LocationCurve)?.Curve is Line wallLine)
                fi.Location = new LocationPoint(location, Math.Atan2(wallLine.Direction.Y, wallLine.Direction.X));
            return fi;
        }

        /// <summary>A room at the point: its boundary is the nearest wall face in each axis direction (rooms here are rectangles of walls).</summary>
        public Room NewRoom(Level level, UV point)
        {
            var room = _doc.AddElement(new Room());
            room.LevelId = level.Id;
            var p = new XYZ(point.U, point.V, level.Elevation);
            room.Location = new LocationPoint(p);
            room.Number = (_doc.AllElements.OfType<Room>().Count()).ToString();
            room.Name = "Room";
            var walls = _doc.AllElements.OfType<Wall>().Where(w => w.LevelId == level.Id).Select(w => w.get_BoundingBox(null)).Where(b => b != null).ToList();
            double Nearest(Func<BoundingBoxXYZ, bool> spans, Func<BoundingBoxXYZ, double> face, Func<double, bool> ahead, bool min) =>
                walls.Where(spans).Select(face).Where(ahead).DefaultIfEmpty(double.NaN).Aggregate((a, b) => double.IsNaN(a) ? b : min ? Math.Min(a, b) : Math.Max(a, b));
            var east = Nearest(b => b.Min.Y <= p.Y && b.Max.Y >= p.Y, b => b.Min.X, x => x > p.X, true);
            var west = Nearest(b => b.Min.Y <= p.Y && b.Max.Y >= p.Y, b => b.Max.X, x => x < p.X, false);
            var north = Nearest(b => b.Min.X <= p.X && b.Max.X >= p.X, b => b.Min.Y, y => y > p.Y, true);
            var south = Nearest(b => b.Min.X <= p.X && b.Max.X >= p.X, b => b.Max.Y, y => y < p.Y, false);
            if (!new[] { east, west, north, south }.Any(double.IsNaN))
            {
                var z = level.Elevation;
                var c = new[] { new XYZ(west, south, z), new XYZ(east, south, z), new XYZ(east, north, z), new XYZ(west, north, z) };
                room.Boundary = new List<Curve> { Line.CreateBound(c[0], c[1]), Line.CreateBound(c[1], c[2]), Line.CreateBound(c[2], c[3]), Line.CreateBound(c[3], c[0]) };
            }
            return room;
        }

        public ModelCurveArray NewRoomBoundaryLines(SketchPlane sketchPlane, CurveArray curves, View view)
        {
            var result = new ModelCurveArray();
            // The view is ignored and plain model curves are made, unlike Revit, which makes room
            // separation lines in the given view.
            foreach (Curve c in curves) result.Items.Add(NewModelCurve(c, sketchPlane));
            return result;
        }

        public RoomTag NewRoomTag(LinkElementId roomId, UV point, ElementId viewId)
        {
            var tag = _doc.AddElement(new RoomTag());
            tag.OwnerViewId = viewId;
            tag.HostElementId = roomId.HostElementId != ElementId.InvalidElementId ? roomId.HostElementId : roomId.LinkedElementId;
            var level = (_doc.GetElement(viewId) as View)?.GenLevel?.Elevation ?? 0;
            tag.Location = new LocationPoint(new XYZ(point.U, point.V, level));
            return tag;
        }

    }

    public class ModelCurveArray : System.Collections.IEnumerable
    {
        internal readonly List<ModelCurve> Items = new List<ModelCurve>();
        public int Size => Items.Count;
        public System.Collections.IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB
{
    /// <summary>A schedule placed on a sheet.</summary>
    public class ScheduleSheetInstance : Element
    {
        private ScheduleSheetInstance() : base(BuiltInCategory.OST_ScheduleGraphics) { }
        public static ScheduleSheetInstance Create(Document document, ElementId viewSheetId, ElementId scheduleId, XYZ origin)
        {
            var instance = document.AddElement(new ScheduleSheetInstance());
            instance.OwnerViewId = viewSheetId;
            instance.Set("Schedule", scheduleId);
            instance.Point = origin;
            return instance;
        }
        public ElementId ScheduleId => Get("Schedule", ElementId.InvalidElementId);
        public XYZ Point { get => Get("Point", XYZ.Zero); set => Set("Point", value); }
        /// <summary>A schedule's box on the sheet: half a foot wide, a tenth of a foot per row, hanging down from its point.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) => new BoundingBoxXYZ { Min = Point - new XYZ(0, 0.3, 0), Max = Point + new XYZ(0.5, 0, 0) };
        internal override bool DependsOn(Element other) => base.DependsOn(other) || ScheduleId == other.Id;
    }
}

namespace Autodesk.Revit.DB
{
    public enum ZoomFitType { FitToPage, Zoom }
    public enum ImageResolution { DPI_72, DPI_150, DPI_300, DPI_600 }
    public enum ImageFileType { BMP, JPEGLossless, JPEGMedium, JPEGSmart, PNG, TARGA, TIFF }
    public enum ExportRange { CurrentView, VisibleRegionOfCurrentView, SetOfViews }
    public enum FitDirectionType { Horizontal, Vertical }

    public class ImageExportOptions
    {
        internal IList<ElementId> Views = new List<ElementId>();
        public ZoomFitType ZoomType { get; set; }
        public int PixelSize { get; set; } = 512;
        public string FilePath { get; set; }
        public string ViewName { get; set; }
        public ImageResolution ImageResolution { get; set; }
        public ImageFileType ShadowViewsFileType { get; set; }
        public ExportRange ExportRange { get; set; }
        public FitDirectionType FitDirection { get; set; }
        public void SetViewsAndSheets(IList<ElementId> views) => Views = views.ToList();
    }

    public class FillPattern
    {
        internal FillPattern(string name, bool solid) { Name = name; IsSolidFill = solid; }
        public string Name { get; }
        public bool IsSolidFill { get; }
    }

    public class FillPatternElement : Element
    {
        private readonly FillPattern _pattern;
        internal FillPatternElement(FillPattern pattern) : base(BuiltInCategory.INVALID) { _pattern = pattern; PendingName = pattern.Name; }
        public FillPattern GetFillPattern() => _pattern;
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Stand-in only: a scope box. Revit's API cannot make one (the user draws it in a plan); a test or the host adds one
    /// here by name and box. It is an element of category OST_VolumeOfInterest whose geometry is the box's bottom and top outlines.
    /// </summary>
    public class ScopeBox : Element
    {
        private ScopeBox() : base(BuiltInCategory.OST_VolumeOfInterest) { }
        public static Element Create(Document document, string name, XYZ min, XYZ max)
        {
            var box = document.AddElement(new ScopeBox());
            box.Name = name; box.Set("Min", min); box.Set("Max", max);
            return box;
        }
        protected override void OnAttached() => AddParameter(BuiltInParameter.VOLUME_OF_INTEREST_NAME, "Name", StorageType.String, () => Name, v => Name = (string)v);
        internal XYZ Min => Get<XYZ>("Min");
        internal XYZ Max => Get<XYZ>("Max");
        public override BoundingBoxXYZ get_BoundingBox(View view) => new BoundingBoxXYZ { Min = Min, Max = Max };
        protected override IEnumerable<GeometryObject> BuildGeometry()
        {
            foreach (var z in new[] { Min.Z, Max.Z })
            {
                var corners = new[] { new XYZ(Min.X, Min.Y, z), new XYZ(Max.X, Min.Y, z), new XYZ(Max.X, Max.Y, z), new XYZ(Min.X, Max.Y, z) };
                for (var i = 0; i < 4; i++) yield return Line.CreateBound(corners[i], corners[(i + 1) % 4]);
            }
        }
    }
}
