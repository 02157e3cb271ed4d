// Stand-in for Revit's API (RevitAPI.dll): elements and their creators, written from the add-in's calls.
// Properties live in a bag so that an open transaction can undo every change.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;

namespace Autodesk.Revit.DB
{
    public class Element : IDisposable
    {
        private Dictionary<string, object> _bag = new Dictionary<string, object>();
        private List<Parameter> _parameters = new List<Parameter>();
        private readonly BuiltInCategory _category;

        protected Element(BuiltInCategory category) { _category = category; }
        /// <summary>The name an element made by a constructor takes when it joins a document.</summary>
        protected internal string PendingName;

        internal void Attach(Document document, ElementId id)
        {
            Document = document; Id = id;
            UniqueId = Guid.NewGuid().ToString() + "-" + id.Value.ToString("x8");
            if (_category != BuiltInCategory.INVALID) Category = document.Settings.Categories.get_Item(_category);
            if (PendingName != null) _bag["Name"] = PendingName;
            AddParameter(BuiltInParameter.ID_PARAM, "Id", StorageType.ElementId, () => IdParameterValue, null);
            AddParameter(BuiltInParameter.OWNER_VIEW_ID, "Owner View", StorageType.ElementId, () => OwnerViewId, null);
            AddParameter(BuiltInParameter.PHASE_CREATED, "Phase Created", StorageType.ElementId, () => CreatedPhaseId, v => CreatedPhaseId = (ElementId)v);
            AddParameter(BuiltInParameter.PHASE_DEMOLISHED, "Phase Demolished", StorageType.ElementId, () => DemolishedPhaseId, v => DemolishedPhaseId = (ElementId)v);
            if (!(this is ElementType))
            {
                // an instance's type, as Revit gives it: "Type" (its value string the type's name) and "Type Id"
                AddParameter(BuiltInParameter.ELEM_TYPE_PARAM, "Type", StorageType.ElementId, () => GetTypeId(), v => ChangeTypeId((ElementId)v));
                AddParameter(BuiltInParameter.SYMBOL_ID_PARAM, "Type Id", StorageType.ElementId, () => GetTypeId(), null);
            }
            OnAttached();
        }

        /// <summary>Where an element type registers its built-in parameters, once it is in a document.</summary>
        protected virtual void OnAttached() { }

        protected internal T Get<T>(string key, T fallback = default) => _bag.TryGetValue(key, out var v) ? (T)v : fallback;
        protected internal void Set(string key, object value)
        {
            var had = _bag.TryGetValue(key, out var old);
            if (Document != null)
            {
                Document.EnsureModifiable();
                Document.Touch(this, 1);
                Document.Record(() => { if (had) _bag[key] = old; else _bag.Remove(key); });
            }
            _bag[key] = value;
        }

        protected internal void AddParameter(BuiltInParameter bip, string name, StorageType type, Func<object> get, Action<object> set) =>
            _parameters.Add(new Parameter(this, bip, name, type, get, set));

        /// <summary>Adds a project or shared parameter to this element (what binding a parameter to its category does in Revit).</summary>
        public Parameter AddParameter(string name, StorageType type, object value = null, Guid? guid = null, bool isReadOnly = false)
        {
            var p = new Parameter(this, name, type, value, BuiltInParameter.INVALID, isReadOnly, guid);
            _parameters.Add(p);
            Document?.Record(() => _parameters.Remove(p));
            return p;
        }

        public Document Document { get; private set; }
        public ElementId Id { get; private set; }
        public string UniqueId { get; private set; }
        public bool IsValidObject { get; internal set; } = true;
        public Category Category { get; internal set; }
        public virtual string Name { get => Get<string>("Name", string.Empty); set => Set("Name", value); }
        /// <summary>
        /// Settable in this stub, unlike Revit, where Element.LevelId has only a getter.
        /// </summary>
        public virtual ElementId LevelId { get => Get("LevelId", ElementId.InvalidElementId); set => Set("LevelId", value); }
        public ElementId OwnerViewId { get => Get("OwnerViewId", ElementId.InvalidElementId); internal set => Set("OwnerViewId", value); }
        public bool ViewSpecific => OwnerViewId != ElementId.InvalidElementId;
        public ElementId AssemblyInstanceId { get => Get("AssemblyInstanceId", ElementId.InvalidElementId); internal set => Set("AssemblyInstanceId", value); }
        public virtual Location Location { get => Get<Location>("Location"); internal set { if (value != null) value.Owner = this; Set("Location", value); } }
        /// <summary>What ID_PARAM reads: the element's own id (a view's crop region reads its view's id, as in Revit).</summary>
        internal virtual ElementId IdParameterValue => Id;
        public ElementId CreatedPhaseId { get => Get("CreatedPhaseId", ElementId.InvalidElementId); set => Set("CreatedPhaseId", value); }
        public ElementId DemolishedPhaseId { get => Get("DemolishedPhaseId", ElementId.InvalidElementId); set => Set("DemolishedPhaseId", value); }
        public ParameterSet Parameters => new ParameterSet(_parameters);
        public ParameterMap ParametersMap => new ParameterMap(_parameters);
        public Parameter LookupParameter(string name) => _parameters.FirstOrDefault(p => p.Definition.Name == name);
        public IList<Parameter> GetParameters(string name) => _parameters.Where(p => p.Definition.Name == name).ToList();
        public IList<Parameter> GetOrderedParameters() => _parameters.ToList();
        public Parameter get_Parameter(BuiltInParameter parameterId) => _parameters.FirstOrDefault(p => p.Id.Value == (long)parameterId);
        public Parameter get_Parameter(Guid guid) => _parameters.FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(Definition definition) => _parameters.FirstOrDefault(p => p.Definition == definition);
        /// <summary>
        /// Always null in this stub, unlike Revit, which returns the element's parameter identified
        /// by the ForgeTypeId.
        /// </summary>
        public Parameter GetParameter(ForgeTypeId id) => null;
        public virtual ElementId GetTypeId() => Get("TypeId", ElementId.InvalidElementId);
        public virtual void ChangeTypeId(ElementId typeId) => Set("TypeId", typeId);

        /// <summary>The model bounding box of the element's geometry, or null where it has none.</summary>
        public virtual BoundingBoxXYZ get_BoundingBox(View view)
        {
            // The view argument is ignored, so the box is always the model box here. Revit returns
            // the element's box in that view when a view is passed, and the model box only when it
            // is null.
            var solids = GeometrySolids().ToList();
            var boxes = solids.Select(s => s.GetBoundingBox()).ToList();
            // lines (a detail or model curve) have a box too
            foreach (var curve in BuildGeometry().OfType<Curve>())
            {
                var points = curve.Tessellate();
                boxes.Add(new BoundingBoxXYZ { Min = new XYZ(points.Min(q => q.X), points.Min(q => q.Y), points.Min(q => q.Z)), Max = new XYZ(points.Max(q => q.X), points.Max(q => q.Y), points.Max(q => q.Z)) });
            }
            if (boxes.Count == 0) return null;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(boxes.Min(b => b.Min.X), boxes.Min(b => b.Min.Y), boxes.Min(b => b.Min.Z)),
                Max = new XYZ(boxes.Max(b => b.Max.X), boxes.Max(b => b.Max.Y), boxes.Max(b => b.Max.Z))
            };
        }

        /// <summary>Copy/monitor: the stand-in's elements monitor nothing.</summary>
        public bool IsMonitoringLinkElement() => false;
        public ICollection<ElementId> GetMonitoredLinkElementIds() => new List<ElementId>();

        public static ChangeType GetChangeTypeElementAddition() => new ChangeType("Addition");
        public static ChangeType GetChangeTypeElementDeletion() => new ChangeType("Deletion");
        public static ChangeType GetChangeTypeAny() => new ChangeType("Any");

        protected virtual IEnumerable<GeometryObject> BuildGeometry() => Enumerable.Empty<GeometryObject>();
        private IEnumerable<Solid> GeometrySolids() => BuildGeometry().OfType<Solid>();
        /// <summary>
        /// Only ComputeReferences is read from the options here. Detail level and view have no
        /// effect, whereas Revit's returned geometry depends on them.
        /// </summary>
        public GeometryElement get_Geometry(Options options)
        {
            var items = BuildGeometry().ToList();
            if (options != null && options.ComputeReferences)
                foreach (var s in items.OfType<Solid>())
                {
                    foreach (Face f in s.Faces) f.Reference = new Reference(this) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, GeometryObject = f };
                    foreach (Edge e in s.Edges) e.Reference = new Reference(this) { ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_LINEAR, GeometryObject = e };
                }
            return items.Count == 0 ? null : new GeometryElement(items);
        }
        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference?.GeometryObject;
        public virtual ExternalFileReference GetExternalFileReference() => null;

        /// <summary>True where this element goes when <paramref name="other"/> is deleted (its view, host or owner).</summary>
        internal virtual bool DependsOn(Element other) => OwnerViewId == other.Id || HostElementId == other.Id;
        internal ElementId HostElementId { get => Get("HostId", ElementId.InvalidElementId); set => Set("HostId", value); }
        /// <summary>The element's parts that can be tagged on their own; plain elements have none.</summary>
        public IList<Subelement> GetSubelements() => new List<Subelement>();
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            Document.AllElements.Where(e => e.DependsOn(this) && (filter == null || filter.PassesFilter(e))).Select(e => e.Id).ToList();
        public WorksetId WorksetId => WorksetId.InvalidWorksetId;

        /// <summary>The element's entity of the schema, or an entity without a schema where it has none.</summary>
        public ExtensibleStorage.Entity GetEntity(ExtensibleStorage.Schema schema) =>
            Get<Dictionary<Guid, ExtensibleStorage.Entity>>("Entities")?.TryGetValue(schema.GUID, out var e) == true ? new ExtensibleStorage.Entity(e) : new ExtensibleStorage.Entity();
        public void SetEntity(ExtensibleStorage.Entity entity)
        {
            var entities = new Dictionary<Guid, ExtensibleStorage.Entity>(Get<Dictionary<Guid, ExtensibleStorage.Entity>>("Entities") ?? new Dictionary<Guid, ExtensibleStorage.Entity>());
            entities[entity.Schema.GUID] = new ExtensibleStorage.Entity(entity);
            Set("Entities", entities);
        }
        public void Dispose() { }

        /// <summary>Moves the element's location by the transform; subclasses move what else they own.</summary>
        internal virtual void ApplyTransform(Transform t)
        {
            switch (Location)
            {
                case LocationPoint p: Location = new LocationPoint(t.OfPoint(p.Point), p.Rotation + Math.Atan2(t.BasisX.Y, t.BasisX.X)); break;
                case LocationCurve c: Location = new LocationCurve(c.Curve.CreateTransformed(t)); break;
            }
        }

        /// <summary>A copy of the element in the document, with its properties and parameters' values (what CopyElement does).</summary>
        internal Element CopyInto(Document document)
        {
            var copy = (Element)MemberwiseClone();
            copy._bag = new Dictionary<string, object>();
            copy._parameters = new List<Parameter>();
            document.AddElement(copy);
            foreach (var kv in _bag) copy._bag[kv.Key] = kv.Value;
            return copy;
        }
    }

    public class WorksetId
    {
        public static readonly WorksetId InvalidWorksetId = new WorksetId(-1);
        public WorksetId(int id) { IntegerValue = id; }
        public int IntegerValue { get; }
    }

    public class Location
    {
        internal Location() { }
        internal Element Owner;
    }

    public class LocationPoint : Location
    {
        public LocationPoint(XYZ point, double rotation = 0) { Point = point; Rotation = rotation; }
        public XYZ Point { get; set; }
        public double Rotation { get; }
    }

    public class LocationCurve : Location
    {
        public LocationCurve(Curve curve) { Curve = curve; }
        public Curve Curve { get; set; }

        /// <summary>The other elements whose location curves meet this one at the given end.</summary>
        public ElementArray get_ElementsAtJoin(int end)
        {
            var result = new ElementArray();
            var point = Curve.GetEndPoint(end);
            foreach (var e in Owner.Document.AllElements.Where(e => e != Owner && e.Location is LocationCurve))
            {
                var c = ((LocationCurve)e.Location).Curve;
                if (c.GetEndPoint(0).IsAlmostEqualTo(point, 1e-6) || c.GetEndPoint(1).IsAlmostEqualTo(point, 1e-6)) result.Items.Add(e);
            }
            return result;
        }
    }

    public class ElementType : Element
    {
        protected ElementType(BuiltInCategory category) : base(category) { }
        public string FamilyName { get => Get<string>("FamilyName", string.Empty); set => Set("FamilyName", value); }
        /// <summary>
        /// No check on the new name in this stub, so a second type with the same name can be made.
        /// Revit throws an ArgumentException when the name is already in use.
        /// </summary>
        public virtual ElementType Duplicate(string name)
        {
            var copy = (ElementType)MemberwiseCloneForDuplicate();
            copy.Name = name;
            return copy;
        }
        protected virtual Element MemberwiseCloneForDuplicate() => throw new Exceptions.InvalidOperationException("This type cannot be duplicated here.");
        protected override void OnAttached()
        {
            AddParameter(BuiltInParameter.SYMBOL_NAME_PARAM, "Type Name", StorageType.String, () => Name, v => Name = (string)v);
        }
    }

    public enum ViewFamily { Invalid, ThreeDimensional, Walkthrough, ImageView, Schedule, CostReport, Sheet, Drafting, Legend, FloorPlan, CeilingPlan, AreaPlan, StructuralPlan, Section, Detail, Elevation, GraphicalColumnSchedule, PanelSchedule, SystemsAnalysisReport }

    public class ViewFamilyType : ElementType
    {
        public ViewFamilyType(ViewFamily family, string name) : base(BuiltInCategory.INVALID) { ViewFamily = family; PendingName = name; }
        protected override void OnAttached()
        {
            base.OnAttached();
            FamilyName = FamilyNames.TryGetValue(ViewFamily, out var familyName) ? familyName : ViewFamily.ToString();
        }
        private static readonly Dictionary<ViewFamily, string> FamilyNames = new Dictionary<ViewFamily, string>
        {
            [ViewFamily.FloorPlan] = "Floor Plan", [ViewFamily.CeilingPlan] = "Ceiling Plan", [ViewFamily.StructuralPlan] = "Structural Plan",
            [ViewFamily.AreaPlan] = "Area Plan", [ViewFamily.Elevation] = "Elevation", [ViewFamily.Section] = "Section", [ViewFamily.Detail] = "Detail View",
            [ViewFamily.ThreeDimensional] = "3D View", [ViewFamily.Legend] = "Legend", [ViewFamily.Drafting] = "Drafting View",
            [ViewFamily.Sheet] = "Sheet", [ViewFamily.Schedule] = "Schedule"
        };
        public ViewFamily ViewFamily { get; }
        public ElementId DefaultTemplateId { get => Get("DefaultTemplateId", ElementId.InvalidElementId); set => Set("DefaultTemplateId", value); }
        protected override Element MemberwiseCloneForDuplicate() => Document.AddElement(new ViewFamilyType(ViewFamily, Name));
    }

    public class WallType : ElementType
    {
        public WallType(string name, double width, WallKind kind = WallKind.Basic) : base(BuiltInCategory.INVALID) { PendingName = name; InitialWidth = width; Kind = kind; }
        internal double InitialWidth;
        public WallKind Kind { get; }
        public double Width { get => Get("Width", InitialWidth); set => Set("Width", value); }
        protected override void OnAttached()
        {
            base.OnAttached();
            FamilyName = Kind == WallKind.Curtain ? "Curtain Wall" : Kind == WallKind.Stacked ? "Stacked Wall" : "Basic Wall";
            AddParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, "Width", StorageType.Double, () => Width, null);
        }
        protected override Element MemberwiseCloneForDuplicate() => Document.AddElement(new WallType(Name, Width, Kind));
        /// <summary>One core layer, the whole width.</summary>
        public CompoundStructure GetCompoundStructure() => new CompoundStructure();
    }

    /// <summary>
    /// WallType.GetCompoundStructure hands one of these out for every wall kind here. Revit gives
    /// null for curtain wall types, which have no compound structure.
    /// </summary>
    public class CompoundStructure
    {
        /// <summary>
        /// Always 0 in this stub. Revit returns the index of the structure's actual first core
        /// layer, which is higher where exterior layers come before the core.
        /// </summary>
        public int GetFirstCoreLayerIndex() => 0;
    }

    public enum WallCrossSection { Vertical, SingleSlanted, Tapered }

    public enum WallKind { Unknown, Basic, Curtain, Stacked }

    public class DimensionType : ElementType
    {
        public DimensionType(string name, DimensionStyleType styleType = DimensionStyleType.Linear) : base(BuiltInCategory.INVALID) { PendingName = name; StyleType = styleType; }
        public DimensionStyleType StyleType { get; }
        public FormatOptions GetAlternateUnitsFormatOptions() => new FormatOptions();
        protected override Element MemberwiseCloneForDuplicate() => Document.AddElement(new DimensionType(Name, StyleType));
    }

    public enum DimensionStyleType { Linear, Angular, Radial, ArcLength, SpotElevation, SpotCoordinate, SpotSlope, Diameter, AlignmentStationLabel, LinearFixed, DiameterLinked }

    public class Family : Element
    {
        public Family(string name, BuiltInCategory category) : base(BuiltInCategory.INVALID) { PendingName = name; FamilyCategoryId = new ElementId(category); }
        /// <summary>Adds a family and one type of it to the document (what loading a family does).</summary>
        public static FamilySymbol Load(DB.Document document, string familyName, string typeName, BuiltInCategory category)
        {
            var family = document.AddElement(new Family(familyName, category));
            var symbol = document.AddElement(new FamilySymbol(family, typeName, category));
            symbol.FamilyName = familyName;
            return symbol;
        }
        public ElementId FamilyCategoryId { get; }
        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Document.AllElements.OfType<FamilySymbol>().Where(s => s.FamilyId == Id).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name, BuiltInCategory category) : base(category) { InitialFamily = family; PendingName = name; }
        internal Family InitialFamily;
        internal ElementId FamilyId => InitialFamily?.Id ?? ElementId.InvalidElementId;
        public Family Family => InitialFamily;
        public bool IsActive { get => Get("IsActive", true); private set => Set("IsActive", value); }
        public void Activate() => IsActive = true;
        protected override Element MemberwiseCloneForDuplicate() => Document.AddElement(new FamilySymbol(InitialFamily, Name, Category.BuiltInCategory));
    }

    public class FamilyInstance : Element
    {
        internal FamilyInstance(FamilySymbol symbol, XYZ point) : base(symbol.Category?.BuiltInCategory ?? BuiltInCategory.OST_GenericModel)
        {
            InitialSymbol = symbol; InitialPoint = point;
        }
        internal FamilySymbol InitialSymbol;
        internal XYZ InitialPoint;
        /// <summary>Placed, a door or window takes the next number of its category as its Mark, as Revit numbers them; other instances have none.</summary>
        protected override void OnAttached()
        {
            Location = new LocationPoint(InitialPoint);
            ChangeTypeId(InitialSymbol.Id);
            if (Category?.BuiltInCategory == BuiltInCategory.OST_Doors || Category?.BuiltInCategory == BuiltInCategory.OST_Windows)
                Set("Mark", (Document.AllElements.OfType<FamilyInstance>().Where(f => f != this && f.Category?.BuiltInCategory == Category.BuiltInCategory)
                    .Select(f => int.TryParse(f.Get<string>("Mark"), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1).ToString());
            AddParameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, () => Get<string>("Mark"), v => Set("Mark", v));
        }
        public FamilySymbol Symbol => Document.GetElement(GetTypeId()) as FamilySymbol;
        public Element Host => Document.GetElement(HostElementId);
        public XYZ FacingOrientation => GetTransform().BasisY;
        public XYZ HandOrientation => GetTransform().BasisX;
        /// <summary>The instance's placement: its point, turned by its rotation about Z.</summary>
        public Transform GetTransform()
        {
            var point = Location as LocationPoint;
            var t = Transform.CreateRotation(XYZ.BasisZ, point?.Rotation ?? 0);
            t.Origin = point?.Point ?? XYZ.Zero;
            return t;
        }
        public Transform GetTotalTransform() => GetTransform();

        /// <summary>Stand-in size of an instance: a box this wide (hand direction), deep (facing direction) and high on its point.</summary>
        internal double Width => Get("Width", 3.0);
        internal double Depth => Get("Depth", 1.0);
        internal double Height => Get("Height", Category?.Id.Value == (long)BuiltInCategory.OST_Windows ? 4.0 : 7.0);

        /// <summary>The family's reference plane of that type, as a line in family coordinates: Left..Right across, Front..Back in depth, Bottom..Top in height.</summary>
        private Line ReferenceLine(FamilyInstanceReferenceType type)
        {
            double w = Width / 2, d = Depth / 2, i = (int)type % 3 - 1;
            if (type <= FamilyInstanceReferenceType.Right) return Line.CreateBound(new XYZ(i * w, -d, 0), new XYZ(i * w, d, 0));
            if (type <= FamilyInstanceReferenceType.Back) return Line.CreateBound(new XYZ(-w, -i * d, 0), new XYZ(w, -i * d, 0));
            return Line.CreateBound(new XYZ(-w, 0, (i + 1) * Height / 2), new XYZ(w, 0, (i + 1) * Height / 2));
        }

        private Reference PlaneReference(FamilyInstanceReferenceType type, string kind, Line line) =>
            new Reference(this) { Stable = $"{UniqueId}:{(int)type}:{kind}", GlobalPoint = GetTransform().OfPoint(line.Origin), GeometryObject = line, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE };

        public IList<Reference> GetReferences(FamilyInstanceReferenceType referenceType) =>
            referenceType > FamilyInstanceReferenceType.Top ? new List<Reference>() : new List<Reference> { PlaneReference(referenceType, "SURFACE", ReferenceLine(referenceType)) };

        public Reference GetReferenceByName(string name) =>
            Enum.TryParse(name, out FamilyInstanceReferenceType type) ? GetReferences(type).FirstOrDefault() : null;

        protected override IEnumerable<GeometryObject> BuildGeometry()
        {
            var p = (Location as LocationPoint)?.Point ?? XYZ.Zero;
            double w = Width / 2, d = Depth / 2;
            var c = new[] { new XYZ(-w, -d, 0), new XYZ(w, -d, 0), new XYZ(w, d, 0), new XYZ(-w, d, 0) }.Select(GetTransform().OfPoint).ToArray();
            if (Category?.Id.Value == (long)BuiltInCategory.OST_TitleBlocks)
            {
                // a title block is the sheet it draws, from its point up and to the right
                double sheetWidth = Symbol?.LookupParameter("Sheet Width")?.AsDouble() ?? 2.75, sheetHeight = Symbol?.LookupParameter("Sheet Height")?.AsDouble() ?? 1.7;
                c = new[] { p, p + new XYZ(sheetWidth, 0, 0), p + new XYZ(sheetWidth, sheetHeight, 0), p + new XYZ(0, sheetHeight, 0) };
            }
            yield return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { CurveLoop.Create(Enumerable.Range(0, 4).Select(k => (Curve)Line.CreateBound(c[k], c[(k + 1) % 4])).ToList()) }, XYZ.BasisZ, Height);
            var lines = new List<GeometryObject>();
            for (var type = FamilyInstanceReferenceType.Left; type <= FamilyInstanceReferenceType.Top; type++)
            {
                var line = ReferenceLine(type);
                line.Reference = PlaneReference(type, "LINEAR", line);
                lines.Add(line);
            }
            yield return new GeometryInstance(new GeometryElement(lines), GetTransform());
        }
        /// <summary>
        /// Always null in this stub. Revit gives the room the instance stands in, in the project's
        /// last phase.
        /// </summary>
        public Room Room => null;
    }

    public class Level : Element
    {
        private Level() : base(BuiltInCategory.OST_Levels) { }
        public static Level Create(Document document, double elevation)
        {
            var level = document.AddElement(new Level());
            level.Elevation = elevation;
            level.Name = "Level " + document.AllElements.OfType<Level>().Count();
            return level;
        }
        public double Elevation { get => Get<double>("Elevation"); set => Set("Elevation", value); }
        public double ProjectElevation => Elevation;
        protected override void OnAttached() => AddParameter(BuiltInParameter.DATUM_TEXT, "Name", StorageType.String, () => Name, v => Name = (string)v);
        public override ElementId LevelId { get => Id; set { } }
    }

    public class Grid : Element
    {
        private Grid() : base(BuiltInCategory.OST_Grids) { }
        public static Grid Create(Document document, Line line)
        {
            var grid = document.AddElement(new Grid());
            grid.Location = new Location();
            grid.Curve = line;
            grid.Name = (document.AllElements.OfType<Grid>().Count()).ToString();
            return grid;
        }
        /// <summary>The grid's line; as in Revit, a grid's Location is no curve location.</summary>
        public Curve Curve { get => Get<Curve>("Curve"); private set => Set("Curve", value); }
        /// <summary>
        /// The grid as the view draws it: in a plan its line; in a section or elevation a vertical line up the crop where the grid
        /// crosses the view's plane (none where it runs parallel to it).
        /// </summary>
        public IList<Curve> GetCurvesInView(DatumExtentType extentMode, View view)
        {
            if (view == null || view.ViewDirection.IsAlmostEqualTo(XYZ.BasisZ)) return new List<Curve> { Curve };
            var line = (Line)Curve;
            var across = line.Direction.DotProduct(view.ViewDirection);
            if (Math.Abs(across) < 1e-9) return new List<Curve>();
            var point = line.GetEndPoint(0) + line.Direction * ((view.Origin - line.GetEndPoint(0)).DotProduct(view.ViewDirection) / across);
            var crop = view.CropBox;
            double bottom = crop.Transform.OfPoint(crop.Min).Z, top = crop.Transform.OfPoint(crop.Max).Z;
            return new List<Curve> { Line.CreateBound(new XYZ(point.X, point.Y, Math.Min(bottom, top)), new XYZ(point.X, point.Y, Math.Max(bottom, top))) };
        }
    }

    public enum DatumExtentType { Model, ViewSpecific }

    public class HostObject : Element
    {
        protected HostObject(BuiltInCategory category) : base(category) { }
    }

    public class Floor : HostObject
    {
        private Floor() : base(BuiltInCategory.OST_Floors) { }
        /// <summary>A flat floor: the profile extruded down by the thickness from the level plus the offset.</summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            // floorTypeId is ignored in this stub, so the floor's thickness comes only from its
            // own Thickness property. Revit creates the floor with the given type.
            var floor = document.AddElement(new Floor());
            floor.LevelId = levelId;
            floor.Set("Profile", profile);
            return floor;
        }
        public double Thickness { get => Get("Thickness", 1.0); set => Set("Thickness", value); }
        public double HeightOffset { get => Get<double>("Offset"); set => Set("Offset", value); }
        protected override void OnAttached()
        {
            AddParameter(BuiltInParameter.FLOOR_HEIGHTABOVELEVEL_PARAM, "Height Offset From Level", StorageType.Double, () => HeightOffset, v => HeightOffset = (double)v);
            AddParameter(BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, "Thickness", StorageType.Double, () => Thickness, null);
        }
        protected override IEnumerable<GeometryObject> BuildGeometry()
        {
            var top = ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + HeightOffset;
            var loops = Get<IList<CurveLoop>>("Profile").Select(l => CurveLoop.CreateViaTransform(l, Transform.CreateTranslation(new XYZ(0, 0, top - Thickness - l.First().GetEndPoint(0).Z)))).ToList();
            yield return GeometryCreationUtilities.CreateExtrusionGeometry(loops, XYZ.BasisZ, Thickness);
        }
    }

    public class RoofBase : HostObject
    {
        protected RoofBase() : base(BuiltInCategory.OST_Roofs) { }
    }

    public class ElementArray : IEnumerable
    {
        internal readonly List<Element> Items = new List<Element>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public Element get_Item(int i) => Items[i];
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public enum ShellLayerType { Exterior, Interior }

    public static class HostObjectUtils
    {
        /// <summary>References to the wall's side face on the exterior or the interior side.</summary>
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType side)
        {
            var wall = hostObject as Wall;
            var result = new List<Reference>();
            if (wall == null) return result;
            var outward = side == ShellLayerType.Exterior ? wall.Orientation : -wall.Orientation;
            foreach (var solid in wall.get_Geometry(new Options { ComputeReferences = true }).OfType<Solid>())
                foreach (Face f in solid.Faces)
                    if (f.ComputeNormal(new UV(0, 0)).IsAlmostEqualTo(outward, 1e-6))
                    {
                        f.Reference.Stable = $"{wall.UniqueId}:{(side == ShellLayerType.Exterior ? 5 : 6)}:SURFACE";
                        result.Add(f.Reference);
                    }
            return result;
        }
    }

    public enum FindReferenceTarget { Element, Mesh, Edge, Curve, Face, All }

    public class ReferenceWithContext
    {
        private readonly Reference _reference;
        internal ReferenceWithContext(Reference reference, double proximity) { _reference = reference; Proximity = proximity; }
        public double Proximity { get; }
        public Reference GetReference() => _reference;
    }

    /// <summary>Casts rays against the planar faces of the elements that pass the filter (levels count as their planes).</summary>
    public class ReferenceIntersector
    {
        private readonly ElementFilter _filter;
        private readonly View3D _view;
        /// <summary>
        /// targetType is ignored in this stub, and the view serves only to reach its document, so
        /// faces of every passing element and level planes are hit. Revit uses the target type to
        /// choose what is hit and finds only elements shown in that 3D view.
        /// </summary>
        public ReferenceIntersector(ElementFilter filter, FindReferenceTarget targetType, View3D view3d) { _filter = filter; _view = view3d; }
        public IList<ReferenceWithContext> Find(XYZ origin, XYZ direction)
        {
            var dir = direction.Normalize();
            var hits = new List<ReferenceWithContext>();
            foreach (var e in _view.Document.AllElements.Where(_filter.PassesFilter).ToList())
            {
                if (e is Level level)
                {
                    if (Math.Abs(dir.Z) < 1e-12) continue;
                    var t = (level.Elevation - origin.Z) / dir.Z;
                    if (t > 1e-9) hits.Add(new ReferenceWithContext(new Reference(e) { GlobalPoint = origin + dir * t, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE }, t));
                    continue;
                }
                var geometry = e.get_Geometry(new Options { ComputeReferences = true });
                if (geometry == null) continue;
                foreach (var solid in geometry.OfType<Solid>())
                    foreach (PlanarFace f in solid.Faces)
                    {
                        var denom = f.FaceNormal.DotProduct(dir);
                        if (Math.Abs(denom) < 1e-12) continue;
                        var t = (f.Origin - origin).DotProduct(f.FaceNormal) / denom;
                        if (t <= 1e-9) continue;
                        var hit = f.Project(origin + dir * t);
                        if (hit == null || hit.Distance > 1e-6) continue;
                        hits.Add(new ReferenceWithContext(new Reference(e) { GlobalPoint = hit.XYZPoint, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE, GeometryObject = f }, t));
                    }
            }
            return hits.OrderBy(h => h.Proximity).ToList();
        }
        public ReferenceWithContext FindNearest(XYZ origin, XYZ direction) => Find(origin, direction).FirstOrDefault();
    }

    public class TextNoteType : ElementType
    {
        public TextNoteType(string name) : base(BuiltInCategory.INVALID) { PendingName = name; }
        protected override void OnAttached()
        {
            base.OnAttached();
            AddParameter(BuiltInParameter.TEXT_SIZE, "Text Size", StorageType.Double, () => Get("TextSize", 3.0 / 32 / 12), v => Set("TextSize", v));
        }
        protected override Element MemberwiseCloneForDuplicate() => Document.AddElement(new TextNoteType(Name));
    }

    public class Wall : HostObject
    {
        private Wall() : base(BuiltInCategory.OST_Walls) { }
        /// <summary>
        /// Always the invalid id in this stub. Revit gives the id of the sketch of a wall whose
        /// profile has been edited.
        /// </summary>
        public ElementId SketchId => ElementId.InvalidElementId;

        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            // In this stub the first basic wall type in the document is used, with height 10, and
            // a NullReferenceException follows when there is none. Revit uses the document's
            // default wall type.
            var type = document.AllElements.OfType<WallType>().FirstOrDefault(t => t.Kind == WallKind.Basic);
            return Create(document, curve, type.Id, levelId, 10.0, 0.0, false, structural);
        }

        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            var wall = document.AddElement(new Wall());
            wall.Location = new LocationCurve(curve);
            wall.ChangeTypeId(wallTypeId);
            wall.LevelId = levelId;
            wall.UnconnectedHeight = height;
            wall.BaseOffset = offset;
            wall.Flipped = flip;
            wall.Structural = structural;
            return wall;
        }

        protected override void OnAttached()
        {
            AddParameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM, "Unconnected Height", StorageType.Double, () => UnconnectedHeight, v => UnconnectedHeight = (double)v);
            AddParameter(BuiltInParameter.WALL_BASE_OFFSET, "Base Offset", StorageType.Double, () => BaseOffset, v => BaseOffset = (double)v);
            AddParameter(BuiltInParameter.WALL_TOP_OFFSET, "Top Offset", StorageType.Double, () => Get<double>("TopOffset"), v => Set("TopOffset", v));
            AddParameter(BuiltInParameter.WALL_HEIGHT_TYPE, "Top Constraint", StorageType.ElementId, () => Get("TopLevel", ElementId.InvalidElementId), v => Set("TopLevel", v));
            AddParameter(BuiltInParameter.CURVE_ELEM_LENGTH, "Length", StorageType.Double, () => ((LocationCurve)Location).Curve.Length, null);
            AddParameter(BuiltInParameter.WALL_ATTR_WIDTH_PARAM, "Width", StorageType.Double, () => Width, null);
            AddParameter(BuiltInParameter.ALL_MODEL_MARK, "Mark", StorageType.String, () => Get<string>("Mark"), v => Set("Mark", v));
        }

        public double UnconnectedHeight { get => Get<double>("Height"); set => Set("Height", value); }
        public double BaseOffset { get => Get<double>("BaseOffset"); set => Set("BaseOffset", value); }
        public bool Flipped { get => Get<bool>("Flipped"); private set => Set("Flipped", value); }
        public bool Structural { get => Get<bool>("Structural"); set => Set("Structural", value); }
        public void Flip() => Flipped = !Flipped;
        public WallType WallType { get => Document.GetElement(GetTypeId()) as WallType; set => ChangeTypeId(value.Id); }
        public double Width => WallType?.Width ?? 0;
        /// <summary>
        /// Always the invalid id in this stub. Revit gives the stacked wall that owns a member
        /// wall.
        /// </summary>
        public ElementId StackedWallOwnerId => ElementId.InvalidElementId;
        /// <summary>
        /// Always vertical in this stub. Revit reports a slanted or tapered wall's actual cross
        /// section.
        /// </summary>
        public WallCrossSection CrossSection => WallCrossSection.Vertical;
        public CurtainGrid CurtainGrid => WallType?.Kind == WallKind.Curtain ? new CurtainGrid(this) : null;

        /// <summary>The wall's exterior direction: left of its location line, reversed when flipped.</summary>
        public XYZ Orientation
        {
            get
            {
                var c = ((LocationCurve)Location).Curve;
                var d = c.ComputeDerivatives(0.5, true).BasisX.Normalize();
                var o = new XYZ(d.Y, -d.X, 0);
                return Flipped ? -o : o;
            }
        }

        protected override IEnumerable<GeometryObject> BuildGeometry()
        {
            var c = ((LocationCurve)Location).Curve;
            var level = Document.GetElement(LevelId) as Level;
            var z = (level?.Elevation ?? 0) + BaseOffset;
            var half = Width / 2;
            var p0 = c.GetEndPoint(0); var p1 = c.GetEndPoint(1);
            var dir = (p1 - p0).Normalize();
            var n = new XYZ(-dir.Y, dir.X, 0) * half;
            var b0 = new XYZ(p0.X, p0.Y, z); var b1 = new XYZ(p1.X, p1.Y, z);
            var openings = Document.AllElements.OfType<FamilyInstance>().Where(fi => fi.HostElementId == Id && fi.Location is LocationPoint).ToList();
            if (openings.Any())
            {
                yield return GeometryWithOpenings(openings, b0 - n, dir, p0.DistanceTo(p1), z, n);
                yield break;
            }
            var loop = CurveLoop.Create(new List<Curve> { Line.CreateBound(b0 - n, b1 - n), Line.CreateBound(b1 - n, b1 + n), Line.CreateBound(b1 + n, b0 + n), Line.CreateBound(b0 + n, b0 - n) });
            yield return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, UnconnectedHeight);
        }

        /// <summary>
        /// A wall that hosts doors or windows: its elevation outline, with a notch for each opening that starts at its base and a hole
        /// for each other (each instance's width and height), pushed through the wall's thickness.
        /// </summary>
        private Solid GeometryWithOpenings(List<FamilyInstance> openings, XYZ corner, XYZ dir, double length, double z, XYZ halfNormal)
        {
            XYZ At(double along, double up) => corner + dir * along + XYZ.BasisZ * up;
            CurveLoop Loop(IList<XYZ> points) => CurveLoop.Create(points.Select((q, i) => (Curve)Line.CreateBound(q, points[(i + 1) % points.Count])).ToList());
            var outline = new List<XYZ> { At(0, 0) };
            var holes = new List<CurveLoop>();
            foreach (var opening in openings.OrderBy(o => (((LocationPoint)o.Location).Point - corner).DotProduct(dir)))
            {
                var point = ((LocationPoint)opening.Location).Point;
                var middle = (point - corner).DotProduct(dir);
                double left = middle - opening.Width / 2, right = middle + opening.Width / 2, bottom = Math.Max(0, point.Z - z), top = Math.Min(UnconnectedHeight, bottom + opening.Height);
                if (bottom < 1e-6) outline.AddRange(new[] { At(left, 0), At(left, top), At(right, top), At(right, 0) });
                else holes.Add(Loop(new[] { At(left, bottom), At(right, bottom), At(right, top), At(left, top) }));
            }
            outline.AddRange(new[] { At(length, 0), At(length, UnconnectedHeight), At(0, UnconnectedHeight) });
            return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { Loop(outline) }.Concat(holes).ToList(), halfNormal, 2 * halfNormal.GetLength());
        }
    }

    /// <summary>A curtain wall's grid: the grid lines added to it, each with the mullions added along it (no panels).</summary>
    public class CurtainGrid
    {
        private readonly Wall _wall;
        internal CurtainGrid(Wall wall) { _wall = wall; }
        private List<ElementId> Ids(string key) => _wall.Get(key, new List<ElementId>()).Where(id => _wall.Document.GetElement(id) != null).ToList();
        internal void Add(string key, ElementId id) => _wall.Set(key, Ids(key).Append(id).ToList());
        public ICollection<ElementId> GetPanelIds() => new List<ElementId>();
        public ICollection<ElementId> GetMullionIds() => Ids("Mullions");
        public ICollection<ElementId> GetUGridLineIds() => Ids("UGridLines");
        public ICollection<ElementId> GetVGridLineIds() => Ids("VGridLines");

        /// <summary>A U grid line (horizontal) at the point's height or a V grid line (vertical) through it, across the whole wall.</summary>
        public CurtainGridLine AddGridLine(bool isUGridLine, XYZ position, bool oneSegmentOnly)
        {
            // oneSegmentOnly is ignored in this stub, so the line always spans the whole wall.
            // Revit uses it to add the line to a single segment only.
            var curve = ((LocationCurve)_wall.Location).Curve;
            var bottom = curve.GetEndPoint(0).Z + _wall.BaseOffset;
            var along = curve.Project(position).XYZPoint;
            var line = isUGridLine
                ? Line.CreateBound(new XYZ(curve.GetEndPoint(0).X, curve.GetEndPoint(0).Y, position.Z), new XYZ(curve.GetEndPoint(1).X, curve.GetEndPoint(1).Y, position.Z))
                : Line.CreateBound(new XYZ(along.X, along.Y, bottom), new XYZ(along.X, along.Y, bottom + _wall.UnconnectedHeight));
            var gridLine = _wall.Document.AddElement(new CurtainGridLine { Grid = this, Across = isUGridLine ? XYZ.BasisZ : (curve.GetEndPoint(1) - curve.GetEndPoint(0)).Normalize() });
            gridLine.FullCurve = line;
            Add(isUGridLine ? "UGridLines" : "VGridLines", gridLine.Id);
            return gridLine;
        }
    }

    public class CurveElement : Element
    {
        protected CurveElement(BuiltInCategory category) : base(category) { }
        public Curve GeometryCurve { get => ((LocationCurve)Location).Curve; set => Location = new LocationCurve(value); }
        /// <summary>
        /// Always null in this stub. Revit gives the sketch plane a model or detail curve is drawn
        /// on.
        /// </summary>
        public SketchPlane SketchPlane => null;
        protected override IEnumerable<GeometryObject> BuildGeometry() { yield return GeometryCurve; }
    }

    public class DetailCurve : CurveElement
    {
        internal DetailCurve() : base(BuiltInCategory.OST_Lines) { }
    }

    public class DetailLine : DetailCurve { }

    public class ModelCurve : CurveElement
    {
        internal ModelCurve() : base(BuiltInCategory.OST_Lines) { }
    }

    public class SketchPlane : Element
    {
        private SketchPlane() : base(BuiltInCategory.INVALID) { }
        public static SketchPlane Create(Document document, Plane plane) { var s = document.AddElement(new SketchPlane()); s.Set("Plane", plane); return s; }
        public static SketchPlane Create(Document document, ElementId levelId) => Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, ((Level)document.GetElement(levelId)).Elevation)));
        public static SketchPlane Create(Document document, Reference planarFace) =>
            planarFace.GeometryObject is PlanarFace f ? Create(document, Plane.CreateByOriginAndBasis(f.Origin, f.XVector, f.YVector)) : Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, planarFace.GlobalPoint ?? XYZ.Zero));
        public Plane GetPlane() => Get<Plane>("Plane");
    }

    public class Sketch : Element
    {
        internal Sketch() : base(BuiltInCategory.INVALID) { }
        public CurveArrArray Profile { get; } = new CurveArrArray();
    }

    public class CurveArrArray : IEnumerable
    {
        internal readonly List<CurveArray> Items = new List<CurveArray>();
        public int Size => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class RevitLinkType : ElementType
    {
        public RevitLinkType(string path) : base(BuiltInCategory.OST_RvtLinks) { Path = path; }
        /// <summary>Whether the link's model is loaded: here, whether an instance of it holds a document.</summary>
        public static bool IsLoaded(Document document, ElementId typeId) =>
            document.AllElements.OfType<RevitLinkInstance>().Any(i => i.GetTypeId() == typeId && i.GetLinkDocument() != null);
        internal string Path;
        public override ExternalFileReference GetExternalFileReference() => new ExternalFileReference(new FilePath(Path));
    }

    public class RevitLinkInstance : Element
    {
        public RevitLinkInstance(RevitLinkType type, Document linkDocument) : base(BuiltInCategory.OST_RvtLinks) { InitialType = type; _link = linkDocument; }
        private readonly Document _link;
        internal RevitLinkType InitialType;
        protected override void OnAttached() => ChangeTypeId(InitialType.Id);
        public Document GetLinkDocument() => _link;
        /// <summary>
        /// Always the identity in this stub. Revit returns the link instance's placement in the
        /// host model.
        /// </summary>
        public Transform GetTotalTransform() => Transform.Identity;
        /// <summary>
        /// Identity in this stub as well. Revit returns the instance's own placement transform.
        /// </summary>
        public Transform GetTransform() => Transform.Identity;
    }

    public class ModelPath
    {
        internal ModelPath(string path) { Path = path; }
        internal string Path;
        public bool Empty => string.IsNullOrEmpty(Path);
    }

    public class FilePath : ModelPath
    {
        public FilePath(string path) : base(path) { }
    }

    public static class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    public class ExternalFileReference
    {
        private readonly ModelPath _path;
        internal ExternalFileReference(ModelPath path) { _path = path; }
        public ModelPath GetAbsolutePath() => _path;
        public ModelPath GetPath() => _path;
    }

    public class AssemblyInstance : Element
    {
        internal AssemblyInstance() : base(BuiltInCategory.OST_Assemblies) { }
        protected override void OnAttached() => AddParameter(BuiltInParameter.ASSEMBLY_NAME, "Assembly Name", StorageType.String, () => Name, v => Name = (string)v);
        public ICollection<ElementId> GetMemberIds() => Document.AllElements.Where(e => e.AssemblyInstanceId == Id).Select(e => e.Id).ToList();
        public static AssemblyInstance Create(Document document, ICollection<ElementId> memberIds, ElementId namingCategoryId)
        {
            // namingCategoryId is ignored in this stub. Revit uses it as the new assembly's naming
            // category.
            var a = document.AddElement(new AssemblyInstance());
            foreach (var id in memberIds) document.GetElement(id).AssemblyInstanceId = a.Id;
            return a;
        }
    }

    public class Phase : Element
    {
        private Phase() : base(BuiltInCategory.OST_Phases) { }
        public static Phase Create(Document document, string name) { var p = document.AddElement(new Phase()); p.Name = name; return p; }
    }

    public class ParameterElement : Element
    {
        internal ParameterElement() : base(BuiltInCategory.INVALID) { }
    }

    public class TextNote : Element
    {
        internal TextNote() : base(BuiltInCategory.OST_TextNotes) { }
        public string Text { get => Get<string>("Text", string.Empty); set => Set("Text", value); }
        public XYZ Coord { get => Get<XYZ>("Coord"); set => Set("Coord", value); }
        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            var t = document.AddElement(new TextNote());
            t.OwnerViewId = viewId; t.Coord = position; t.Text = text; t.ChangeTypeId(typeId);
            return t;
        }
    }

    // failures and duplicate-type handling: the add-in's preprocessors are called with what the stand-in reports
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum FailureProcessingResult { Continue, ProceedWithCommit, WaitForUserInput, ProceedWithRollBack }

    public class FailureMessageAccessor
    {
        internal FailureMessageAccessor(FailureSeverity severity, string description) { _severity = severity; _description = description; }
        private readonly FailureSeverity _severity;
        private readonly string _description;
        public FailureSeverity GetSeverity() => _severity;
        public string GetDescriptionText() => _description;
    }

    public class FailuresAccessor
    {
        private readonly List<FailureMessageAccessor> _messages;
        public FailuresAccessor(IEnumerable<FailureMessageAccessor> messages) { _messages = messages.ToList(); }
        public IList<FailureMessageAccessor> GetFailureMessages() => _messages.ToList();
        public void DeleteWarning(FailureMessageAccessor message) { if (message.GetSeverity() == FailureSeverity.Warning) _messages.Remove(message); }
        public void ResolveFailure(FailureMessageAccessor message) => _messages.Remove(message);
        public FailureSeverity GetSeverity() => _messages.Count == 0 ? FailureSeverity.None : _messages.Max(m => m.GetSeverity());
    }

    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public enum DuplicateTypeAction { UseDestinationTypes, Abort }

    public class DuplicateTypeNamesHandlerArgs
    {
    }

    public interface IDuplicateTypeNamesHandler
    {
        DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class SpatialElement : Element
    {
        protected SpatialElement(BuiltInCategory category) : base(category) { }
        public string Number { get => Get<string>("Number", string.Empty); set => Set("Number", value); }
        public double Area => Boundary == null ? 0 : Math.Abs(Boundary.Select(c => c.GetEndPoint(0)).Zip(Boundary.Select(c => c.GetEndPoint(1)), (a, b) => a.X * b.Y - b.X * a.Y).Sum()) / 2;
        public Level Level => Document.GetElement(LevelId) as Level;
        internal List<Curve> Boundary { get => Get<List<Curve>>("Boundary"); set => Set("Boundary", value); }
        public IList<IList<BoundarySegment>> GetBoundarySegments(SpatialElementBoundaryOptions options) =>
            Boundary == null ? new List<IList<BoundarySegment>>() : new List<IList<BoundarySegment>> { Boundary.Select(c => new BoundarySegment(c, BoundingWall(c))).ToList() };
        /// <summary>The wall the boundary runs along (on its location line or one of its faces).</summary>
        private ElementId BoundingWall(Curve c) => Document.AllElements.OfType<Wall>()
            .FirstOrDefault(w => ((LocationCurve)w.Location).Curve.Distance(c.Evaluate(0.5, true)) <= w.Width / 2 + 1e-6)?.Id ?? ElementId.InvalidElementId;
        public XYZ LocationPoint => (Location as LocationPoint)?.Point;
    }

    public class Room : SpatialElement
    {
        internal Room() : base(BuiltInCategory.OST_Rooms) { }
        protected override void OnAttached()
        {
            AddParameter(BuiltInParameter.ROOM_NAME, "Name", StorageType.String, () => Name, v => Name = (string)v);
            AddParameter(BuiltInParameter.ROOM_AREA, "Area", StorageType.Double, () => Area, null);
            AddParameter(BuiltInParameter.ROOM_IS_PLACED, "Is Placed", StorageType.Integer, () => Location != null ? 1 : (object)null, null);
            AddParameter(BuiltInParameter.ROOM_NUMBER, "Number", StorageType.String, () => Number, v => Number = (string)v);
        }
        public double UnboundedHeight { get => Get("UnboundedHeight", 10.0); set => Set("UnboundedHeight", value); }
        public GeometryElement ClosedShell => get_Geometry(new Options()) ?? new GeometryElement(new List<GeometryObject>());
        protected override IEnumerable<GeometryObject> BuildGeometry()
        {
            if (Boundary == null) yield break;
            var z = Level?.Elevation ?? 0;
            var loop = CurveLoop.Create(Boundary.Select(c => c.CreateTransformed(Transform.CreateTranslation(new XYZ(0, 0, z - c.GetEndPoint(0).Z)))).ToList());
            yield return GeometryCreationUtilities.CreateExtrusionGeometry(new List<CurveLoop> { loop }, XYZ.BasisZ, UnboundedHeight);
        }
    }

    public class RoomFilter : ElementFilter
    {
        public override bool PassesFilter(Element element) => element is Room;
    }

    public class RoomTag : SpatialElementTag
    {
        internal RoomTag() : base(BuiltInCategory.OST_RoomTags) { }
        public Room Room => Document.GetElement(HostElementId) as Room;
        public bool HasLeader { get => Get<bool>("HasLeader"); set => Set("HasLeader", value); }
        public TagOrientation TagOrientation { get => Get("Orientation", TagOrientation.Horizontal); set => Set("Orientation", value); }
        public XYZ LeaderElbow { get => Get<XYZ>("Elbow"); set => Set("Elbow", value); }
        public XYZ TagHeadPosition => (Location as LocationPoint)?.Point;
        /// <summary>A room tag's extent, as an independent tag's: a small box about its head, grown with the view scale.</summary>
        public override BoundingBoxXYZ get_BoundingBox(View view) => IndependentTag.BoxAbout(Document.GetElement(OwnerViewId) as View, TagHeadPosition ?? XYZ.Zero);
    }
}

namespace Autodesk.Revit.DB
{
    public class SpatialElementTag : Element
    {
        protected SpatialElementTag(BuiltInCategory category) : base(category) { }
    }

    public enum SpatialElementBoundaryLocation { Finish, Center, CoreBoundary, CoreCenter }

    public class SpatialElementBoundaryOptions
    {
        public SpatialElementBoundaryLocation SpatialElementBoundaryLocation { get; set; }
        public bool StoreFreeBoundaryFaces { get; set; }
    }

    public class BoundarySegment
    {
        private readonly Curve _curve;
        internal BoundarySegment(Curve curve, ElementId elementId) { _curve = curve; ElementId = elementId; }
        public Curve GetCurve() => _curve;
        public ElementId ElementId { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public class MullionType : FamilySymbol
    {
        public MullionType(Family family, string name) : base(family, name, BuiltInCategory.OST_CurtainWallMullions) { }
        internal double Width = 2.5 / 12;
    }

    public class Mullion : FamilyInstance
    {
        internal Mullion(MullionType type, XYZ point) : base(type, point) { }
        /// <summary>The direction across the mullion, along which its two sides stand apart by its type's width.</summary>
        internal XYZ Across;
        public MullionType MullionType => Symbol as MullionType;
        public bool Invisible => false;
        public Curve LocationCurve => Get<Curve>("Curve");
    }

    public class Panel : FamilyInstance
    {
        internal Panel(FamilySymbol type, XYZ point) : base(type, point) { }
        /// <summary>The wall a nested curtain wall panel stands for, or the invalid id for a plain panel.</summary>
        public ElementId FindHostPanel() => Get("HostPanel", ElementId.InvalidElementId);
    }

    public class CurtainGridLine : Element
    {
        internal CurtainGridLine() : base(BuiltInCategory.OST_CurtainGrids) { }
        internal CurtainGrid Grid;
        internal XYZ Across;
        public Curve FullCurve { get => Get<Curve>("Curve"); internal set => Set("Curve", value); }
        public CurveArray AllSegmentCurves { get { var a = new CurveArray(); if (FullCurve != null) a.Append(FullCurve); return a; } }

        /// <summary>One mullion along the whole grid line, standing at its middle.</summary>
        public ElementSet AddMullions(Curve curve, MullionType mullionType, bool oneSegmentOnly)
        {
            // The curve and oneSegmentOnly arguments are ignored in this stub. Revit places
            // mullions on the grid line segment the given curve designates.
            var mullion = Document.AddElement(new Mullion(mullionType, FullCurve.Evaluate(0.5, true)) { Across = Across });
            mullion.Set("Curve", FullCurve);
            Grid.Add("Mullions", mullion.Id);
            var set = new ElementSet();
            set.Insert(mullion);
            return set;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public enum FamilyInstanceReferenceType { Left, CenterLeftRight, Right, Front, CenterFrontBack, Back, Bottom, CenterElevation, Top, NotAReference, StrongReference, WeakReference }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Stairs : Element
    {
        internal Stairs() : base(BuiltInCategory.OST_Stairs) { }
        /// <summary>
        /// A fixed 10 in this stub. Revit's Stairs.Height is the stair's actual height from its
        /// base to its top.
        /// </summary>
        public double Height => 10;
    }

    public class Railing : Element
    {
        internal Railing() : base(BuiltInCategory.OST_StairsRailing) { }
        public IList<Curve> GetPath() => (Location as LocationCurve)?.Curve is Curve c ? new List<Curve> { c } : new List<Curve>();
    }

    public class TopographySurface : Element
    {
        internal TopographySurface() : base(BuiltInCategory.OST_Topography) { }
    }
}

namespace Autodesk.Revit.DB
{
    /// <summary>Moves, rotates and copies elements by changing their locations (and a view's crop when its crop region is rotated).</summary>
    public static class ElementTransformUtils
    {
        public static void MoveElement(Document document, ElementId elementId, XYZ translation) => TransformElement(document.GetElement(elementId), Transform.CreateTranslation(translation));
        public static void RotateElement(Document document, ElementId elementId, Line axis, double angle) =>
            TransformElement(document.GetElement(elementId), Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin));
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementId, XYZ translation)
        {
            document.EnsureModifiable();
            if (document.GetElement(elementId) is ElevationMarker marker) return new List<ElementId> { marker.CopyWithElevations(translation).Id };
            var copy = document.GetElement(elementId).CopyInto(document);
            TransformElement(copy, Transform.CreateTranslation(translation));
            return new List<ElementId> { copy.Id };
        }
        internal static void TransformElement(Element e, Transform t)
        {
            document(e).EnsureModifiable();
            e.ApplyTransform(t);
        }
        private static Document document(Element e) => e.Document;
    }
}

namespace Autodesk.Revit.DB
{
    public class Ceiling : HostObject
    {
        internal Ceiling() : base(BuiltInCategory.OST_Ceilings) { }
    }

    public class Subelement
    {
        internal Subelement(Element element, Reference reference) { Element = element; _reference = reference; }
        private readonly Reference _reference;
        public Element Element { get; }
        public Reference GetReference() => _reference;
    }

    public partial class FabricationPart : Element
    {
        internal FabricationPart(BuiltInCategory category) : base(category) { }
        public FabricationHostedInfo GetHostedInfo() => new FabricationHostedInfo(HostElementId);
    }

    public class FabricationHostedInfo
    {
        internal FabricationHostedInfo(ElementId hostId) { HostId = hostId; }
        public ElementId HostId { get; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public class Rebar : Element
    {
        internal Rebar() : base(BuiltInCategory.OST_Rebar) { }
    }
}
