// Stand-in for Revit's API (RevitAPI.dll): the document, its elements, parameters, categories, transactions and collectors.
// An in-memory model written from the add-in's calls; no Revit behind it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Models a Revit document in memory: elements sit in a list and an id map, and adding,
    /// deleting or setting a parameter needs an open Transaction, where each change is noted in the
    /// transaction's change set and an undo closure is added to its list. RollBack, or disposing a
    /// started transaction, runs those closures last first; a TransactionGroup keeps the lists of
    /// transactions committed inside it so its RollBack can undo them, and a SubTransaction rolls
    /// back to the length the list had at its Start. Collectors filter a copy of the element list
    /// made when they are built.
    /// </summary>
    public class ElementId : IEquatable<ElementId>, IComparable<ElementId>
    {
        public static readonly ElementId InvalidElementId = new ElementId(-1L);
        public ElementId(int id) { Value = id; }
        public ElementId(long id) { Value = id; }
        public ElementId(BuiltInCategory category) { Value = (long)category; }
        public ElementId(BuiltInParameter parameter) { Value = (long)parameter; }
        public long Value { get; }
        public int IntegerValue => (int)Value;
        public bool Equals(ElementId other) => !(other is null) && other.Value == Value;
        public override bool Equals(object obj) => obj is ElementId o && Equals(o);
        public override int GetHashCode() => Value.GetHashCode();
        public int CompareTo(ElementId other) => Value.CompareTo(other.Value);
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
        public static bool operator <(ElementId a, ElementId b) => a.Value < b.Value;
        public static bool operator >(ElementId a, ElementId b) => a.Value > b.Value;
        public override string ToString() => Value.ToString();
    }

    public enum StorageType { None, Integer, Double, String, ElementId }

    public class Definition
    {
        internal Definition(string name) { Name = name; }
        public string Name { get; }
        /// <summary>
        /// GetDataType always gives an empty ForgeTypeId here and ParameterGroup is always INVALID;
        /// in Revit they give the parameter's spec type and the group it belongs to.
        /// </summary>
        public ForgeTypeId GetDataType() => new ForgeTypeId("");
        public BuiltInParameterGroup ParameterGroup => BuiltInParameterGroup.INVALID;
    }

    public enum BuiltInParameterGroup { INVALID = -1, PG_IDENTITY_DATA = -5000100, PG_CONSTRAINTS = -5000000, PG_GEOMETRY = -5000101, PG_GRAPHICS = -5000102, PG_TEXT = -5000110 }

    public static class LabelUtils
    {
        /// <summary>
        /// Builds the label from the enum name, so INVALID gives "Other" and PG_IDENTITY_DATA gives
        /// "IDENTITY DATA"; Revit returns the localized label its interface shows, such as
        /// "Identity Data".
        /// </summary>
        public static string GetLabelFor(BuiltInParameterGroup parameterGroup) =>
            parameterGroup == BuiltInParameterGroup.INVALID ? "Other" : parameterGroup.ToString().Replace("PG_", "").Replace('_', ' ');
    }

    public class InternalDefinition : Definition
    {
        internal InternalDefinition(string name, BuiltInParameter bip) : base(name) { BuiltInParameter = bip; }
        public BuiltInParameter BuiltInParameter { get; }
        public ElementId Id => new ElementId(BuiltInParameter);
    }

    public class ForgeTypeId
    {
        public ForgeTypeId(string typeId) { TypeId = typeId; }
        public string TypeId { get; }
        public bool Empty() => string.IsNullOrEmpty(TypeId);
        public override bool Equals(object obj) => obj is ForgeTypeId o && o.TypeId == TypeId;
        public override int GetHashCode() => (TypeId ?? "").GetHashCode();
        public static bool operator ==(ForgeTypeId a, ForgeTypeId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ForgeTypeId a, ForgeTypeId b) => !(a == b);
    }

    public static class SpecTypeId
    {
        public static class Boolean
        {
            public static ForgeTypeId YesNo { get; } = new ForgeTypeId("autodesk.spec:spec.bool-1.0.0");
        }
    }

    /// <summary>
    /// Revit gives Parameter no public constructor, as parameters come from elements; here the
    /// public constructor builds one directly, with a project or shared parameter's id drawn from a
    /// per-document counter that starts at 100000.
    /// </summary>
    public class Parameter
    {
        private object _value;
        private readonly Func<object> _get;
        private readonly Action<object> _set;

        /// <summary>A stored parameter. A null builtIn makes a project/shared parameter.</summary>
        public Parameter(Element element, string name, StorageType storageType, object value = null, BuiltInParameter builtIn = BuiltInParameter.INVALID, bool isReadOnly = false, Guid? guid = null)
        {
            Element = element; StorageType = storageType; _value = value; IsReadOnly = isReadOnly;
            Definition = builtIn == BuiltInParameter.INVALID ? new Definition(name) : new InternalDefinition(name, builtIn);
            Id = builtIn == BuiltInParameter.INVALID ? new ElementId(element.Document.NextParameterId()) : new ElementId(builtIn);
            IsShared = guid.HasValue; GUID = guid ?? Guid.Empty;
            HasValue = value != null;
        }

        /// <summary>A parameter that reads and writes a property of its element.</summary>
        internal Parameter(Element element, BuiltInParameter builtIn, string name, StorageType storageType, Func<object> get, Action<object> set)
            : this(element, name, storageType, null, builtIn, set == null) { _get = get; _set = set; }

        public Element Element { get; }
        public Definition Definition { get; }
        public ElementId Id { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; }
        public bool IsShared { get; }
        public Guid GUID { get; }
        /// <summary>
        /// UserModifiable just mirrors IsReadOnly here; in Revit it is a separate flag, so a
        /// parameter that is not read-only can still be closed to the user.
        /// </summary>
        public bool UserModifiable => !IsReadOnly;
        private bool _hasValue;
        /// <summary>Whether the parameter holds a value; a property-backed one holds one while its property is set.</summary>
        public bool HasValue { get => _get != null ? _get() != null : _hasValue; private set => _hasValue = value; }
        private object Raw => _get != null ? _get() : _value;
        public string AsString() => StorageType == StorageType.String ? Raw as string : null;
        public int AsInteger() => Raw is int i ? i : Raw is bool b ? (b ? 1 : 0) : 0;
        public double AsDouble() => Raw is double d ? d : Raw is int i ? i : 0;
        public ElementId AsElementId() => Raw as ElementId ?? ElementId.InvalidElementId;
        /// <summary>
        /// Formats an Integer or Double with no units, so a Double of 2.5 gives "2.5" and one of
        /// 1/3 gives "0.333"; Revit formats the value in the document's display units, such as a
        /// length in feet and inches.
        /// </summary>
        public string AsValueString()
        {
            switch (StorageType)
            {
                case StorageType.String: return AsString();
                case StorageType.Integer: return AsInteger().ToString();
                case StorageType.Double: return AsDouble().ToString("0.###", System.Globalization.CultureInfo.InvariantCulture);
                case StorageType.ElementId: return Element.Document.GetElement(AsElementId())?.Name ?? string.Empty;
                default: return null;
            }
        }
        public bool Set(string value) => StorageType == StorageType.String && Store(value);
        public bool Set(int value) => (StorageType == StorageType.Integer && Store(value)) || (StorageType == StorageType.Double && Store((double)value));
        public bool Set(double value) => StorageType == StorageType.Double && Store(value);
        public bool Set(ElementId value) => StorageType == StorageType.ElementId && Store(value);
        private bool Store(object value)
        {
            if (IsReadOnly) throw new Exceptions.InvalidOperationException($"The parameter '{Definition.Name}' is read-only.");
            Element.Document.EnsureModifiable();
            Element.Document.Touch(Element, 1);
            var old = Raw; var hadValue = HasValue;
            Write(value); HasValue = true;
            Element.Document.Record(() => { Write(old); HasValue = hadValue; });
            return true;
        }
        private void Write(object value) { if (_set != null) _set(value); else _value = value; }
    }

    public class ParameterSet : IEnumerable
    {
        internal readonly List<Parameter> Items;
        internal ParameterSet(IEnumerable<Parameter> items) { Items = items.ToList(); }
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class ParameterMap : IEnumerable
    {
        private readonly List<Parameter> _items;
        internal ParameterMap(IEnumerable<Parameter> items) { _items = items.ToList(); }
        public Parameter this[string name] => _items.FirstOrDefault(p => p.Definition.Name == name);
        public bool Contains(string name) => this[name] != null;
        public int Size => _items.Count;
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }

    public class Category
    {
        internal Category(string name, ElementId id, CategoryType type)
        {
            Name = name; Id = id; CategoryType = type;
        }
        public string Name { get; }
        public ElementId Id { get; }
        public CategoryType CategoryType { get; }
        /// <summary>
        /// IsTagCategory is inferred from a name ending in "Tags" and CanAddSubcategory is always
        /// true here; Revit reads both from the category itself and gives false for categories that
        /// take no subcategories.
        /// </summary>
        public BuiltInCategory BuiltInCategory => Enum.IsDefined(typeof(BuiltInCategory), (int)Id.Value) ? (BuiltInCategory)(int)Id.Value : BuiltInCategory.INVALID;
        public bool IsTagCategory => Name.EndsWith("Tags");
        public bool CanAddSubcategory => true;
        public static Category GetCategory(Document doc, BuiltInCategory category) => doc.Settings.Categories.get_Item(category);
        public static Category GetCategory(Document doc, ElementId id) => doc.Settings.Categories.Get(id);
    }

    public class Color
    {
        /// <summary>
        /// The three channels are dropped: this Color keeps no Red, Green or Blue, which Revit's
        /// Color exposes.
        /// </summary>
        public Color(byte red, byte green, byte blue) { }
    }

    public class CategoryNameMap : IEnumerable
    {
        internal readonly List<Category> Items = new List<Category>();
        public int Size => Items.Count;
        public bool Contains(string name) => Items.Any(c => c.Name == name);
        public Category get_Item(string name) => Items.FirstOrDefault(c => c.Name == name);
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class Categories : CategoryNameMap
    {
        internal Categories()
        {
            foreach (BuiltInCategory bic in Enum.GetValues(typeof(BuiltInCategory)))
            {
                if (bic == BuiltInCategory.INVALID) continue;
                var name = BuiltInCategoryNames.Name(bic);
                var type = BuiltInCategoryNames.IsAnnotation(bic) ? CategoryType.Annotation : BuiltInCategoryNames.IsInternal(bic) ? CategoryType.Internal : CategoryType.Model;
                Items.Add(new Category(name, new ElementId(bic), type));
            }
        }
        public Category get_Item(BuiltInCategory category) => Items.FirstOrDefault(c => c.Id.Value == (long)category);
        internal Category Get(ElementId id) => Items.FirstOrDefault(c => c.Id == id);
    }

    public class Settings
    {
        internal Settings() { Categories = new Categories(); }
        public Categories Categories { get; }
    }

    public enum DisplayUnit { IMPERIAL, METRIC }

    public class Document : IDisposable
    {
        private readonly List<Element> _elements = new List<Element>();
        private readonly Dictionary<ElementId, Element> _byId = new Dictionary<ElementId, Element>();
        private long _nextId = 1000;
        private long _nextParameterId = 100000;
        internal Transaction OpenTransaction;
        internal TransactionGroup OpenGroup;

        /// <summary>
        /// Revit offers no public Document constructor, as projects come from the Application, for
        /// example NewProjectDocument; here this constructor builds a project document, registers
        /// it with the application, seeds its template types in a transaction and leaves IsModified
        /// false.
        /// </summary>
        public Document(Application application, string title, string pathName = "") : this(application, title, pathName, true) { }

        private Document(Application application, string title, string pathName, bool projectTemplate)
        {
            Application = application; Title = title; PathName = pathName;
            Settings = new Settings();
            if (!projectTemplate)
            {
                IsFamilyDocument = true;
                FamilyManager = new FamilyManager();
                return;
            }
            application?.AddDocument(this);
            using (var t = new Transaction(this, "Project template"))
            {
                t.Start();
                SeedTemplateTypes();
                t.Commit();
            }
            IsModified = false;
        }

        /// <summary>The types a new project gets from Revit's default template.</summary>
        private void SeedTemplateTypes()
        {
            var views = new[] { (ViewFamily.FloorPlan, "Floor Plan"), (ViewFamily.CeilingPlan, "Ceiling Plan"), (ViewFamily.StructuralPlan, "Structural Plan"), (ViewFamily.AreaPlan, "Area Plan"),
                (ViewFamily.Section, "Building Section"), (ViewFamily.Detail, "Detail View"), (ViewFamily.Elevation, "Building Elevation"), (ViewFamily.ThreeDimensional, "3D View"),
                (ViewFamily.Legend, "Legend"), (ViewFamily.Drafting, "Drafting View"), (ViewFamily.Sheet, "Sheet"), (ViewFamily.Schedule, "Schedule") };
            foreach (var (family, name) in views) AddElement(new ViewFamilyType(family, name));
            AddElement(new WallType("Generic - 8\"", 8.0 / 12));
            AddElement(new WallType("Curtain Wall", 0.25, WallKind.Curtain));
            AddElement(new MullionType(AddElement(new Family("Rectangular Mullion", BuiltInCategory.OST_CurtainWallMullions)), "2.5\" x 5\" rectangular") { FamilyName = "Rectangular Mullion" });
            AddElement(new DimensionType("Linear - 3/32\" Arial"));
            var titleBlock = Family.Load(this, "E1 30 x 42 Horizontal", "E1 30x42 Horizontal", BuiltInCategory.OST_TitleBlocks);
            titleBlock.AddParameter("Sheet Width", StorageType.Double, 42.0 / 12);
            titleBlock.AddParameter("Sheet Height", StorageType.Double, 30.0 / 12);
            Family.Load(this, "Door Tag", "Door Tag", BuiltInCategory.OST_DoorTags);
            Family.Load(this, "Room Tag", "Room Tag", BuiltInCategory.OST_RoomTags);
            Family.Load(this, "Wall Tag", "Wall Tag", BuiltInCategory.OST_WallTags);
            Family.Load(this, "Single-Flush", "36\" x 84\"", BuiltInCategory.OST_Doors);
            Family.Load(this, "Fixed", "36\" x 48\"", BuiltInCategory.OST_Windows);
            Family.Load(this, "Window Tag", "Window Tag", BuiltInCategory.OST_WindowTags);
            var viewTitle = Family.Load(this, "View Title", "View Title", BuiltInCategory.OST_GenericAnnotation);
            AddElement(new ViewportType("Title w Line", true, viewTitle.Id));
            AddElement(new ViewportType("No Title", false, viewTitle.Id));
            AddElement(new FillPatternElement(new FillPattern("<Solid fill>", true)));
            AddElement(new FillPatternElement(new FillPattern("Diagonal crosshatch", false)));
            Phase.Create(this, "Existing");
            Phase.Create(this, "New Construction");
        }

        public Application Application { get; }
        /// <summary>
        /// Title, PathName, IsFamilyDocument, IsLinked, DisplayUnitSystem and ActiveView can be set
        /// here; Revit exposes them read-only.
        /// </summary>
        public string Title { get; set; }
        public string PathName { get; set; }
        public Settings Settings { get; }
        public bool IsFamilyDocument { get; set; }
        public bool IsLinked { get; set; }
        /// <summary>
        /// IsReadOnly and IsValidObject are fixed values here; Revit reports the document's actual
        /// state.
        /// </summary>
        public bool IsReadOnly => false;
        public bool IsModified { get; private set; }
        public DisplayUnit DisplayUnitSystem { get; set; } = DisplayUnit.IMPERIAL;
        public View ActiveView { get; set; }
        public Creation.Document Create => new Creation.Document(this);
        public bool IsModifiable => OpenTransaction != null;
        public bool IsValidObject => true;
        public ProjectLocation ActiveProjectLocation { get; } = new ProjectLocation();
        public PhaseArray Phases => new PhaseArray(AllElements.OfType<Phase>());

        internal long NextParameterId() => _nextParameterId++;

        public FamilyManager FamilyManager { get; }

        /// <summary>
        /// Opens the family for editing: a family document with one type per type of the family. A title block family draws
        /// its sheet edge, its border (1 1/2" on the left, 1/2" elsewhere) and the line of its title strip (3 1/2" from the right).
        /// </summary>
        public Document EditFamily(Family family)
        {
            // Unlike Revit, which opens the family with its own content, the family document here
            // holds only a type per symbol and, for a title block, lines sized from its Sheet
            // Width and Sheet Height, using 2.75 and 1.7 feet when those parameters are missing.
            if (IsModifiable) throw new Exceptions.InvalidOperationException("A family cannot be edited while a transaction is open.");
            var familyDoc = new Document(Application, family.Name + ".rfa", string.Empty, false);
            var symbols = AllElements.OfType<FamilySymbol>().Where(s => s.Family == family).ToList();
            foreach (var symbol in symbols) familyDoc.FamilyManager.TypeList.Add(new FamilyType(symbol.Name));
            familyDoc.FamilyManager.CurrentType = familyDoc.FamilyManager.TypeList.FirstOrDefault();
            if (family.FamilyCategoryId.Value == (long)BuiltInCategory.OST_TitleBlocks && symbols.Any())
            {
                var width = symbols[0].LookupParameter("Sheet Width")?.AsDouble() ?? 2.75;
                var height = symbols[0].LookupParameter("Sheet Height")?.AsDouble() ?? 1.7;
                using (var t = new Transaction(familyDoc, "Draw title block"))
                {
                    t.Start();
                    void Rectangle(double l, double b, double r, double top)
                    {
                        var c = new[] { new XYZ(l, b, 0), new XYZ(r, b, 0), new XYZ(r, top, 0), new XYZ(l, top, 0) };
                        for (var i = 0; i < 4; i++) familyDoc.AddElement(new DetailLine()).GeometryCurve = Line.CreateBound(c[i], c[(i + 1) % 4]);
                    }
                    Rectangle(0, 0, width, height);
                    Rectangle(1.5 / 12, 0.5 / 12, width - 0.5 / 12, height - 0.5 / 12);
                    familyDoc.AddElement(new DetailLine()).GeometryCurve = Line.CreateBound(new XYZ(width - 3.5 / 12, 0.5 / 12, 0), new XYZ(width - 3.5 / 12, height - 0.5 / 12, 0));
                    t.Commit();
                }
            }
            return familyDoc;
        }

        internal void EnsureModifiable()
        {
            if (!IsModifiable && !Undoing)
                throw new Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        /// <summary>True while a rollback puts values back: what it writes is neither checked nor recorded again.</summary>
        internal bool Undoing { get; private set; }

        /// <summary>Runs the recorded undo actions, last first, from the given one on.</summary>
        internal void RunUndo(List<Action> undo, int from = 0)
        {
            Undoing = true;
            try { for (var i = undo.Count - 1; i >= from; i--) { undo[i](); undo.RemoveAt(i); } }
            finally { Undoing = false; }
        }

        /// <summary>Notes an element the open transaction added (0), changed (1) or deleted (2).</summary>
        internal void Touch(Element element, int kind)
        {
            if (!Undoing) OpenTransaction?.Changes.Touch(element, kind);
        }

        internal void Record(Action undo)
        {
            if (Undoing) return;
            IsModified = true;
            OpenTransaction?.Undo.Add(undo);
        }

        /// <summary>Adds an element made by a creator: gives it an id and a unique id, inside the open transaction.</summary>
        internal T AddElement<T>(T element) where T : Element
        {
            EnsureModifiable();
            element.Attach(this, new ElementId(_nextId++));
            _elements.Add(element);
            _byId[element.Id] = element;
            Touch(element, 0);
            Record(() => { _elements.Remove(element); _byId.Remove(element.Id); element.IsValidObject = false; });
            return element;
        }

        public Element GetElement(ElementId id) => id != null && _byId.TryGetValue(id, out var e) ? e : null;
        public Element GetElement(string uniqueId) => _elements.FirstOrDefault(e => e.UniqueId == uniqueId);
        public Element GetElement(Reference reference) => reference == null ? null : GetElement(reference.ElementId);
        internal IEnumerable<Element> AllElements => _elements;

        public ICollection<ElementId> Delete(ElementId id)
        {
            EnsureModifiable();
            var element = GetElement(id);
            if (element == null) throw new Exceptions.ArgumentException("The element does not exist in the document.");
            var deleted = new List<ElementId>();
            var queue = new Queue<Element>(new[] { element });
            while (queue.Count > 0)
            {
                var e = queue.Dequeue();
                if (!_byId.ContainsKey(e.Id)) continue;
                var index = _elements.IndexOf(e);
                _elements.Remove(e); _byId.Remove(e.Id); e.IsValidObject = false;
                deleted.Add(e.Id);
                Touch(e, 2);
                Record(() => { _elements.Insert(Math.Min(index, _elements.Count), e); _byId[e.Id] = e; e.IsValidObject = true; });
                foreach (var dependent in _elements.Where(d => d.DependsOn(e)).ToList()) queue.Enqueue(dependent);
            }
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            var deleted = new List<ElementId>();
            foreach (var id in ids.ToList()) if (GetElement(id) != null) deleted.AddRange(Delete(id));
            return deleted;
        }

        /// <summary>
        /// Does nothing here; in Revit it regenerates the model so that geometry and derived values
        /// catch up with the changes made in the open transaction.
        /// </summary>
        public void Regenerate() { }

        /// <summary>
        /// Writes each view as an image of its model elements (see DrawModelElements), named as Revit names them:
        /// the file path without its extension, then " - " and the view's title.
        /// </summary>
        public void ExportImage(ImageExportOptions options)
        {
            // Uses only the options' Views, PixelSize and FilePath and always writes a JPEG of
            // black solids, its height kept to the outline's proportions (1000 px wide for an
            // outline twice as wide as tall gives 500 px); Revit renders the view as it is
            // displayed.
            foreach (var view in options.Views.Select(GetElement).OfType<View>())
            {
                var outline = view.Outline;
                var width = Math.Max(1, options.PixelSize);
                var ratio = (outline.Max.V - outline.Min.V) / Math.Max(1e-9, outline.Max.U - outline.Min.U);
                var height = Math.Max(1, (int)Math.Round(width * ratio));
                var path = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(options.FilePath) ?? string.Empty,
                    System.IO.Path.GetFileNameWithoutExtension(options.FilePath) + " - " + view.Title.Replace(": ", " - ") + ".jpg");
                using (var bitmap = new System.Drawing.Bitmap(width, height))
                {
                    using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    {
                        g.Clear(System.Drawing.Color.White);
                        DrawModelElements(view, g, width, height);
                    }
                    bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Jpeg);
                }
            }
        }
        /// <summary>
        /// The view's model elements (not rooms, not hidden ones) drawn in black, the crop box filling the image: the faces of a solid the view
        /// cuts (a plan at its cut plane, other views at their own plane) filled, those of a solid seen beyond it outlined.
        /// </summary>
        private void DrawModelElements(View view, System.Drawing.Graphics g, int width, int height)
        {
            var crop = view.CropBox;
            var toView = crop.Transform.Inverse;
            System.Drawing.PointF Pixel(XYZ p)
            {
                var local = toView.OfPoint(p);
                return new System.Drawing.PointF((float)((local.X - crop.Min.X) / (crop.Max.X - crop.Min.X) * width), (float)((crop.Max.Y - local.Y) / (crop.Max.Y - crop.Min.Y) * height));
            }
            var elements = new FilteredElementCollector(this, view.Id).Where(e => e.Category?.CategoryType == CategoryType.Model && !(e is Architecture.Room) && !view.IsHidden(e.Id));
            var plan = view as ViewPlan;
            var cutHeight = plan == null ? 0 : (plan.GenLevel?.Elevation ?? 0) + plan.GetViewRange().GetOffset(PlanViewPlane.CutPlane);
            double Depth(XYZ p) => plan != null ? p.Z - cutHeight : toView.OfPoint(p).Z - crop.Max.Z;
            foreach (var solid in elements.SelectMany(e => e.get_Geometry(new Options()) ?? Enumerable.Empty<GeometryObject>()).OfType<Solid>())
            {
                var faces = solid.Faces.Cast<Face>().Select(face => face.GetEdgesAsCurveLoops().SelectMany(loop => loop.Select(c => c.GetEndPoint(0))).ToList()).ToList();
                var depths = faces.SelectMany(f => f).Select(Depth).ToList();
                var cut = depths.Any() && depths.Min() < -1e-9 && depths.Max() > 1e-9;
                foreach (var points in faces.Select(f => f.Select(Pixel).ToArray()).Where(f => f.Length > 2))
                    if (cut) g.FillPolygon(System.Drawing.Brushes.Black, points);
                    else g.DrawPolygon(System.Drawing.Pens.Black, points);
            }
        }

        /// <summary>
        /// Gives InvalidElementId for a group until SetDefaultElementTypeId has set it, and the
        /// setter checks nothing; Revit rejects a type that does not fit the group.
        /// </summary>
        public ElementId GetDefaultElementTypeId(ElementTypeGroup group) =>
            _defaultTypes.TryGetValue(group, out var id) ? id : ElementId.InvalidElementId;
        public void SetDefaultElementTypeId(ElementTypeGroup group, ElementId id) => _defaultTypes[group] = id;
        private readonly Dictionary<ElementTypeGroup, ElementId> _defaultTypes = new Dictionary<ElementTypeGroup, ElementId>();
        /// <summary>
        /// Close ignores saveModified and never refuses; Revit saves a modified document when asked
        /// to and will not close the active document.
        /// </summary>
        public bool Close(bool saveModified = false) { Application?.RaiseDocumentClosing(this); Application?.RemoveDocument(this); return true; }
        /// <summary>
        /// Only clears IsModified here; Revit writes the document to its file.
        /// </summary>
        public void Save() => IsModified = false;
        public void Dispose() { }
    }

    public class FamilyType
    {
        internal FamilyType(string name) { Name = name; }
        public string Name { get; }
    }

    public class FamilyParameter
    {
    }

    public class FamilyManager
    {
        internal readonly List<FamilyType> TypeList = new List<FamilyType>();
        public FamilyTypeSet Types => new FamilyTypeSet(TypeList);
        public FamilyType CurrentType { get; set; }
        /// <summary>
        /// Always null here; Revit returns the family parameter the element parameter is associated
        /// with, or null when there is none.
        /// </summary>
        public FamilyParameter GetAssociatedFamilyParameter(Parameter elementParameter) => null;
    }

    public class FamilyTypeSet : IEnumerable
    {
        private readonly List<FamilyType> _items;
        internal FamilyTypeSet(IEnumerable<FamilyType> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public enum CurveElementType { Invalid, ModelCurve, DetailCurve, SymbolicCurve, ReferenceLine, AreaSeparation, RoomSeparation, CurveByPoints, InsulationLines, RevisionCloud, SpaceSeparation, ZoneSeparation }

    public class CurveElementFilter : ElementFilter
    {
        private readonly CurveElementType _type;
        public CurveElementFilter(CurveElementType type) { _type = type; }
        public override bool PassesFilter(Element e) =>
            _type == CurveElementType.DetailCurve ? e is DetailCurve : _type == CurveElementType.ModelCurve ? e is ModelCurve : e is CurveElement;
    }

    public class ProjectLocation
    {
        /// <summary>
        /// Always a zero position here, and ProjectPosition drops its east-west and north-south
        /// arguments; Revit gives the point's shared coordinates and keeps EastWest and NorthSouth
        /// as properties.
        /// </summary>
        public ProjectPosition GetProjectPosition(XYZ point) => new ProjectPosition(0, 0, 0, 0);
    }

    public class ProjectPosition
    {
        public ProjectPosition(double eastWest, double northSouth, double elevation, double angle) { Elevation = elevation; Angle = angle; }
        public double Elevation { get; set; }
        public double Angle { get; set; }
    }

    public class Units
    {
        internal Units(DisplayUnit system) { System = system; }
        public DisplayUnit System { get; }
    }

    public enum ElementTypeGroup { ViewTypeFloorPlan, ViewTypeCeilingPlan, ViewTypeSection, ViewTypeElevation, ViewTypeSheet, ViewType3D, ViewTypeLegend, ViewTypeDrafting, LinearDimensionType, TextNoteType, TitleBlockType, ViewportType, WallType, TagType }

    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }

    public class FailureHandlingOptions
    {
        internal IFailuresPreprocessor Preprocessor;
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    }

    /// <summary>A transaction: changes made while it is open are undone by RollBack (or by disposing it uncommitted).</summary>
    public class Transaction : IDisposable
    {
        internal readonly List<Action> Undo = new List<Action>();
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private FailureHandlingOptions _options = new FailureHandlingOptions();
        public Transaction(Document document) : this(document, string.Empty) { }
        public Transaction(Document document, string name) { Document = document; Name = name; }
        public Document Document { get; }
        public string Name { get; private set; }
        public bool IsValidObject => true;
        public TransactionStatus Start()
        {
            if (Document.OpenTransaction != null)
                throw new Exceptions.InvalidOperationException("Another transaction is already open in the document.");
            Document.OpenTransaction = this; Undo.Clear(); Changes = new Events.DocumentChanges();
            return _status = TransactionStatus.Started;
        }
        public TransactionStatus Start(string name) { Name = name; return Start(); }
        public bool HasStarted() => _status == TransactionStatus.Started;
        public TransactionStatus GetStatus() => _status;
        public string GetName() => Name;
        public FailureHandlingOptions GetFailureHandlingOptions() => _options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) => _options = options;
        /// <summary>What this run of the transaction added, changed and deleted.</summary>
        internal Events.DocumentChanges Changes = new Events.DocumentChanges();

        /// <summary>Runs the enabled updaters on the changes (inside the transaction, as Revit does), then raises DocumentChanged.</summary>
        public TransactionStatus Commit()
        {
            if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            var changes = Changes;
            if (changes.Any) UpdaterRegistry.Run(Document, changes);
            Document.OpenTransaction = null;
            Document.OpenGroup?.Committed.Add(Undo.ToList()); // a transaction may be started again: the group keeps what this run did
            _status = TransactionStatus.Committed;
            if (changes.Any) Document.Application?.RaiseDocumentChanged(new Events.DocumentChangedEventArgs(Document, changes));
            return _status;
        }
        public TransactionStatus RollBack()
        {
            if (_status != TransactionStatus.Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            Document.OpenTransaction = null;
            Document.RunUndo(Undo);
            return _status = TransactionStatus.RolledBack;
        }
        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }

    /// <summary>A group of transactions: RollBack undoes every transaction committed inside it.</summary>
    public class TransactionGroup : IDisposable
    {
        internal readonly List<List<Action>> Committed = new List<List<Action>>();
        private TransactionStatus _status = TransactionStatus.Uninitialized;
        private TransactionGroup _outer;
        public TransactionGroup(Document document) : this(document, string.Empty) { }
        public TransactionGroup(Document document, string name) { Document = document; Name = name; }
        public Document Document { get; }
        public string Name { get; }
        public bool IsValidObject => true;
        public TransactionStatus Start() { _outer = Document.OpenGroup; Document.OpenGroup = this; return _status = TransactionStatus.Started; }
        /// <summary>
        /// The name is ignored here; Revit's Start(string) names the group.
        /// </summary>
        public TransactionStatus Start(string name) => Start();
        public bool HasStarted() => _status == TransactionStatus.Started;
        public TransactionStatus GetStatus() => _status;
        public TransactionStatus Commit()
        {
            Document.OpenGroup = _outer;
            _outer?.Committed.AddRange(Committed);
            return _status = TransactionStatus.Committed;
        }
        /// <summary>
        /// Same as Commit here; in Revit Assimilate merges the group's transactions into a single
        /// undo entry named after the group.
        /// </summary>
        public TransactionStatus Assimilate() => Commit();
        public TransactionStatus RollBack()
        {
            Document.OpenGroup = _outer;
            for (var t = Committed.Count - 1; t >= 0; t--)
                Document.RunUndo(Committed[t]);
            Committed.Clear();
            return _status = TransactionStatus.RolledBack;
        }
        public void Dispose() { if (_status == TransactionStatus.Started) RollBack(); }
    }

    public class SubTransaction : IDisposable
    {
        private readonly Document _doc;
        private int _mark;
        public SubTransaction(Document document) { _doc = document; }
        public TransactionStatus Start() { _doc.EnsureModifiable(); _mark = _doc.OpenTransaction.Undo.Count; return TransactionStatus.Started; }
        public TransactionStatus Commit() => TransactionStatus.Committed;
        public TransactionStatus RollBack()
        {
            _doc.RunUndo(_doc.OpenTransaction.Undo, _mark);
            return TransactionStatus.RolledBack;
        }
        public void Dispose() { }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _query;
        private readonly Document _doc;
        /// <summary>
        /// Iteration works here with no filter applied; Revit throws InvalidOperationException when
        /// a collector with no filter is iterated or its elements are extracted.
        /// </summary>
        public FilteredElementCollector(Document document) { _doc = document; _query = document.AllElements.ToList(); }
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            var view = document.GetElement(viewId) as View;
            _query = _query.Where(e => !(e is ElementType) && e.Id != viewId && view.Shows(e));
        }
        /// <summary>
        /// An empty id collection simply gives an empty result here; Revit rejects it with an
        /// ArgumentException.
        /// </summary>
        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            var ids = new HashSet<ElementId>(elementIds);
            _query = _query.Where(e => ids.Contains(e.Id));
        }
        private FilteredElementCollector Where(Func<Element, bool> predicate) { _query = _query.Where(predicate).ToList(); return this; }
        public FilteredElementCollector OfClass(Type type) => Where(e => type.IsInstanceOfType(e));
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(e => e.Category?.Id.Value == (long)category);
        public FilteredElementCollector OfCategoryId(ElementId categoryId) => Where(e => e.Category?.Id == categoryId);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsViewIndependent() => Where(e => e.OwnerViewId == ElementId.InvalidElementId);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.PassesFilter);
        public IList<Element> ToElements() => _query.ToList();
        public ICollection<ElementId> ToElementIds() => _query.Select(e => e.Id).ToList();
        public Element FirstElement() => _query.FirstOrDefault();
        public ElementId FirstElementId() => _query.FirstOrDefault()?.Id ?? ElementId.InvalidElementId;
        public IEnumerator<Element> GetEnumerator() => _query.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public abstract class ElementFilter
    {
        public bool Inverted { get; protected set; }
        public abstract bool PassesFilter(Element element);
        public bool PassesFilter(Document document, ElementId id) => PassesFilter(document.GetElement(id));
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly long _category;
        public ElementCategoryFilter(BuiltInCategory category) : this(category, false) { }
        public ElementCategoryFilter(BuiltInCategory category, bool inverted) { _category = (long)category; Inverted = inverted; }
        public ElementCategoryFilter(ElementId categoryId) : this(categoryId, false) { }
        public ElementCategoryFilter(ElementId categoryId, bool inverted) { _category = categoryId.Value; Inverted = inverted; }
        public override bool PassesFilter(Element e) => (e.Category?.Id.Value == _category) != Inverted;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<long> _categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) : this(categories, false) { }
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories, bool inverted) { _categories = new HashSet<long>(categories.Select(c => (long)c)); Inverted = inverted; }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds) : this(categoryIds, false) { }
        public ElementMulticategoryFilter(ICollection<ElementId> categoryIds, bool inverted) { _categories = new HashSet<long>(categoryIds.Select(c => c.Value)); Inverted = inverted; }
        public override bool PassesFilter(Element e) => (e.Category != null && _categories.Contains(e.Category.Id.Value)) != Inverted;
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type _type;
        public ElementClassFilter(Type type) : this(type, false) { }
        public ElementClassFilter(Type type, bool inverted) { _type = type; Inverted = inverted; }
        public override bool PassesFilter(Element e) => _type.IsInstanceOfType(e) != Inverted;
    }

    public class ElementIsElementTypeFilter : ElementFilter
    {
        public ElementIsElementTypeFilter() : this(false) { }
        public ElementIsElementTypeFilter(bool inverted) { Inverted = inverted; }
        public override bool PassesFilter(Element e) => (e is ElementType) != Inverted;
    }

    public class LogicalOrFilter : ElementFilter
    {
        private readonly IList<ElementFilter> _filters;
        public LogicalOrFilter(ElementFilter a, ElementFilter b) { _filters = new List<ElementFilter> { a, b }; }
        public LogicalOrFilter(IList<ElementFilter> filters) { _filters = filters; }
        public override bool PassesFilter(Element e) => _filters.Any(f => f.PassesFilter(e));
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly IList<ElementFilter> _filters;
        public LogicalAndFilter(ElementFilter a, ElementFilter b) { _filters = new List<ElementFilter> { a, b }; }
        public LogicalAndFilter(IList<ElementFilter> filters) { _filters = filters; }
        public override bool PassesFilter(Element e) => _filters.All(f => f.PassesFilter(e));
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIntersectsFilter(Outline outline) : this(outline, false) { }
        public BoundingBoxIntersectsFilter(Outline outline, bool inverted) { _outline = outline; Inverted = inverted; }
        public override bool PassesFilter(Element e)
        {
            var bb = e.get_BoundingBox(null);
            return (bb != null && _outline.Intersects(new Outline(bb.Min, bb.Max), 0)) != Inverted;
        }
    }

    public class BoundingBoxIsInsideFilter : ElementFilter
    {
        private readonly Outline _outline;
        public BoundingBoxIsInsideFilter(Outline outline) : this(outline, false) { }
        public BoundingBoxIsInsideFilter(Outline outline, bool inverted) { _outline = outline; Inverted = inverted; }
        public override bool PassesFilter(Element e)
        {
            var bb = e.get_BoundingBox(null);
            return (bb != null && _outline.Contains(bb.Min, 0) && _outline.Contains(bb.Max, 0)) != Inverted;
        }
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly IList<FilterRule> _rules;
        public ElementParameterFilter(FilterRule rule) : this(rule, false) { }
        public ElementParameterFilter(FilterRule rule, bool inverted) { _rules = new List<FilterRule> { rule }; Inverted = inverted; }
        public ElementParameterFilter(IList<FilterRule> rules) { _rules = rules; }
        public override bool PassesFilter(Element e) => _rules.All(r => r.Passes(e)) != Inverted;
    }

    public abstract class FilterableValueProvider
    {
        internal abstract Parameter Find(Element e);
    }

    public class ParameterValueProvider : FilterableValueProvider
    {
        public ParameterValueProvider(ElementId parameter) { Parameter = parameter; }
        public ElementId Parameter { get; }
        internal override Parameter Find(Element e) => e.Parameters.Items.FirstOrDefault(p => p.Id == Parameter);
    }

    public abstract class FilterStringRuleEvaluator { internal abstract bool Test(string value, string rule, bool caseSensitive); }
    public class FilterStringEquals : FilterStringRuleEvaluator { internal override bool Test(string v, string r, bool cs) => string.Equals(v, r, cs ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase); }
    public class FilterStringContains : FilterStringRuleEvaluator { internal override bool Test(string v, string r, bool cs) => v.IndexOf(r, cs ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0; }
    public class FilterStringBeginsWith : FilterStringRuleEvaluator { internal override bool Test(string v, string r, bool cs) => v.StartsWith(r, cs ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase); }

    public abstract class FilterNumericRuleEvaluator { internal abstract bool Test(double value, double rule, double epsilon); }
    public class FilterNumericEquals : FilterNumericRuleEvaluator { internal override bool Test(double v, double r, double e) => Math.Abs(v - r) <= e; }
    public class FilterNumericGreater : FilterNumericRuleEvaluator { internal override bool Test(double v, double r, double e) => v > r + e; }
    public class FilterNumericGreaterOrEqual : FilterNumericRuleEvaluator { internal override bool Test(double v, double r, double e) => v >= r - e; }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element e);
    }

    public class FilterStringRule : FilterRule
    {
        private readonly FilterableValueProvider _provider; private readonly FilterStringRuleEvaluator _evaluator; private readonly string _value; private readonly bool _caseSensitive;
        public FilterStringRule(FilterableValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString) : this(valueProvider, evaluator, ruleString, true) { }
        public FilterStringRule(FilterableValueProvider valueProvider, FilterStringRuleEvaluator evaluator, string ruleString, bool caseSensitive) { _provider = valueProvider; _evaluator = evaluator; _value = ruleString; _caseSensitive = caseSensitive; }
        internal override bool Passes(Element e) { var p = _provider.Find(e); return p != null && _evaluator.Test(p.AsString() ?? p.AsValueString() ?? string.Empty, _value, _caseSensitive); }
    }

    public class FilterIntegerRule : FilterRule
    {
        private readonly FilterableValueProvider _provider; private readonly FilterNumericRuleEvaluator _evaluator; private readonly int _value;
        public FilterIntegerRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, int ruleValue) { _provider = valueProvider; _evaluator = evaluator; _value = ruleValue; }
        internal override bool Passes(Element e) { var p = _provider.Find(e); return p != null && _evaluator.Test(p.AsInteger(), _value, 0); }
    }

    public class FilterDoubleRule : FilterRule
    {
        private readonly FilterableValueProvider _provider; private readonly FilterNumericRuleEvaluator _evaluator; private readonly double _value; private readonly double _epsilon;
        public FilterDoubleRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, double ruleValue, double epsilon) { _provider = valueProvider; _evaluator = evaluator; _value = ruleValue; _epsilon = epsilon; }
        internal override bool Passes(Element e) { var p = _provider.Find(e); return p != null && _evaluator.Test(p.AsDouble(), _value, _epsilon); }
    }

    public class FilterElementIdRule : FilterRule
    {
        private readonly FilterableValueProvider _provider; private readonly FilterNumericRuleEvaluator _evaluator; private readonly ElementId _value;
        public FilterElementIdRule(FilterableValueProvider valueProvider, FilterNumericRuleEvaluator evaluator, ElementId ruleValue) { _provider = valueProvider; _evaluator = evaluator; _value = ruleValue; }
        internal override bool Passes(Element e) { var p = _provider.Find(e); return p != null && _evaluator.Test(p.AsElementId().Value, _value.Value, 0); }
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        internal Reference(ElementId id, ElementId linkedId) { ElementId = id; LinkedElementId = linkedId; }
        public ElementId ElementId { get; }
        public ElementId LinkedElementId { get; } = ElementId.InvalidElementId;
        public XYZ GlobalPoint { get; internal set; }
        internal GeometryObject GeometryObject;
        public ElementReferenceType ElementReferenceType { get; internal set; } = ElementReferenceType.REFERENCE_TYPE_NONE;
        /// <summary>The reference as the host model sees an element of the link.</summary>
        public Reference CreateLinkReference(RevitLinkInstance linkInstance) => new Reference(linkInstance.Id, ElementId) { GlobalPoint = GlobalPoint, ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_LINEAR };
        /// <summary>Stand-in form: "uniqueId" for an element, "uniqueId:n:SURFACE|LINEAR" for its faces and reference lines.</summary>
        internal string Stable;
        public string ConvertToStableRepresentation(Document document) => Stable ?? document.GetElement(ElementId)?.UniqueId ?? ElementId.ToString();

        /// <summary>
        /// Reads "uniqueId" and "uniqueId:..." back. A wall's layer reference "uniqueId:-9999:n" stands at its location line for n = 0, 1 and 4,
        /// at its exterior face for even n and at its interior face for odd n; a wall's side face "uniqueId:5|6:SURFACE" is exterior|interior.
        /// </summary>
        public static Reference ParseFromStableRepresentation(Document document, string representation)
        {
            var parts = representation.Split(':');
            var element = document.GetElement(parts[0]);
            if (element == null) throw new Exceptions.ArgumentException("The representation names no element of the document.");
            var reference = new Reference(element) { Stable = parts.Length > 1 ? representation : null };
            if (element is Wall wall && parts.Length >= 3 && int.TryParse(parts[1] == "-9999" ? parts[2] : parts[1], out var n))
            {
                var start = ((LocationCurve)wall.Location).Curve.GetEndPoint(0);
                var side = parts[1] == "-9999" ? (n == 0 || n == 1 || n == 4 ? 0 : n % 2 == 0 ? 1 : -1) : (n == 5 ? 1 : n == 6 ? -1 : 0);
                reference.GlobalPoint = start + wall.Orientation * (side * wall.Width / 2);
                reference.ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE;
            }
            // a mullion's side faces "uniqueId:0:INSTANCE:uniqueId:13|5:SURFACE", half its width to either side
            if (element is Mullion mullion && parts.Length >= 6 && mullion.Across != null)
            {
                reference.GlobalPoint = ((LocationPoint)mullion.Location).Point + mullion.Across * ((parts[4] == "13" ? 1 : -1) * mullion.MullionType.Width / 2);
                reference.ElementReferenceType = ElementReferenceType.REFERENCE_TYPE_SURFACE;
            }
            return reference;
        }
    }

    public enum ElementReferenceType { REFERENCE_TYPE_NONE, REFERENCE_TYPE_LINEAR, REFERENCE_TYPE_SURFACE, REFERENCE_TYPE_FOREIGN, REFERENCE_TYPE_INSTANCE, REFERENCE_TYPE_CUT_EDGE, REFERENCE_TYPE_MESH, REFERENCE_TYPE_SUBELEMENT }

    public class ReferenceArray : IEnumerable
    {
        internal readonly List<Reference> Items = new List<Reference>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public void Append(Reference r) => Items.Add(r);
        public Reference get_Item(int i) => Items[i];
        [System.Runtime.CompilerServices.IndexerName("ItemAt")]
        public Reference this[int i] => Items[i];
        public void Clear() => Items.Clear();
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class PhaseArray : IEnumerable
    {
        private readonly List<Phase> _items;
        internal PhaseArray(IEnumerable<Phase> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public Phase get_Item(int index) => _items[index];
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class LinkElementId : IEquatable<LinkElementId>
    {
        public bool Equals(LinkElementId other) => other != null && other.HostElementId == HostElementId && other.LinkInstanceId == LinkInstanceId && other.LinkedElementId == LinkedElementId;
        public override bool Equals(object obj) => Equals(obj as LinkElementId);
        public override int GetHashCode() => (HostElementId.Value * 397 ^ LinkInstanceId.Value * 31 ^ LinkedElementId.Value).GetHashCode();
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; LinkInstanceId = ElementId.InvalidElementId; LinkedElementId = ElementId.InvalidElementId; }
        public LinkElementId(ElementId linkInstanceId, ElementId linkedElementId) { HostElementId = ElementId.InvalidElementId; LinkInstanceId = linkInstanceId; LinkedElementId = linkedElementId; }
        public ElementId HostElementId { get; }
        public ElementId LinkInstanceId { get; }
        public ElementId LinkedElementId { get; }
    }

    public class ElementSet : IEnumerable
    {
        internal readonly List<Element> Items = new List<Element>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public bool Insert(Element e) { if (Items.Contains(e)) return false; Items.Add(e); return true; }
        public bool Contains(Element e) => Items.Contains(e);
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    public class CategorySet : IEnumerable
    {
        internal readonly List<Category> Items = new List<Category>();
        public int Size => Items.Count;
        public bool IsEmpty => Items.Count == 0;
        public bool Insert(Category c) { if (Items.Contains(c)) return false; Items.Add(c); return true; }
        public bool Contains(Category c) => Items.Contains(c);
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException(string m) : base(m) { } }
}
