// Stand-in for Revit's API (RevitAPI.dll / RevitAPIUI.dll): the application, the UI application and document, commands and dialogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>
    /// Imitates Revit's application, UI application, UI document, selection and task dialogs with
    /// in-memory state and no Revit UI: application events fire only when the internal Raise
    /// methods are called, DoIdle runs raised external events and then Idling, picks answer from a
    /// queue, and dialogs show nothing.
    /// </summary>
    public enum LanguageType { Unknown = -1, English_USA = 0, German, Spanish, French, Italian, Dutch, Chinese_Simplified, Chinese_Traditional, Japanese, Korean, Russian, Czech, Polish, Hungarian, Brazilian_Portuguese, English_GB }

    public class Application
    {
        private readonly List<Document> _documents = new List<Document>();
        public Application(string versionNumber = "2025") { VersionNumber = versionNumber; }
        public string VersionNumber { get; }
        /// <summary>Revit's shortest allowed curve, in feet.</summary>
        public double ShortCurveTolerance => 0.00256;
        /// <summary>
        /// VersionBuild is the version number followed by ".0.0.0" here, unlike Revit, which gives
        /// its own build identifier.
        /// </summary>
        public string VersionBuild => VersionNumber + ".0.0.0";
        /// <summary>
        /// Language can be set here; in Revit, Application.Language is read-only and follows the
        /// language Revit runs in.
        /// </summary>
        public LanguageType Language { get; set; } = LanguageType.English_USA;
        public DocumentSet Documents => new DocumentSet(_documents);
        internal void AddDocument(Document d) => _documents.Add(d);
        internal void RemoveDocument(Document d) => _documents.Remove(d);
        public event EventHandler<DB.Events.DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DB.Events.DocumentChangedEventArgs> DocumentChanged;
        internal void RaiseDocumentClosing(Document d) => DocumentClosing?.Invoke(this, new DB.Events.DocumentClosingEventArgs(d));
        internal void RaiseDocumentChanged(DB.Events.DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
    }

    public class ControlledApplication
    {
        private readonly Application _application;
        internal ControlledApplication(Application application) { _application = application; }
        public string VersionNumber => _application.VersionNumber;
        public LanguageType Language => _application.Language;
        public event EventHandler<DB.Events.DocumentClosingEventArgs> DocumentClosing
        {
            add => _application.DocumentClosing += value;
            remove => _application.DocumentClosing -= value;
        }
    }
}

namespace Autodesk.Revit.DB
{
    public class DocumentSet : IEnumerable
    {
        private readonly List<Document> _items;
        internal DocumentSet(IEnumerable<Document> items) { _items = items.ToList(); }
        public int Size => _items.Count;
        public bool IsEmpty => _items.Count == 0;
        public IEnumerator GetEnumerator() => _items.GetEnumerator();
    }

    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; }
        public int Top { get; }
        public int Right { get; }
        public int Bottom { get; }
    }
}

namespace Autodesk.Revit.DB
{
    public class AddInId
    {
        private readonly Guid _guid;
        public AddInId(Guid guid) { _guid = guid; }
        /// <summary>Stand-in only: the add-in's id with the name its manifest gives, as Revit knows it once it has read the manifest.</summary>
        public AddInId(Guid guid, string addInName) : this(guid) { _name = addInName; }
        private readonly string _name;
        public Guid GetGUID() => _guid;
        public string GetAddInName() => _name;
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }
    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute { public TransactionAttribute(TransactionMode mode) { Mode = mode; } public TransactionMode Mode { get; } }
    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute { public RegenerationAttribute(RegenerationOption option) { Option = option; } public RegenerationOption Option { get; } }
    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute { public JournalingAttribute(JournalingMode mode) { Mode = mode; } public JournalingMode Mode { get; } }
}

namespace Autodesk.Revit.UI
{
    using Autodesk.Revit.ApplicationServices;

    public enum Result { Failed = -1, Succeeded = 0, Cancelled = 1 }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public interface IExternalCommandAvailability
    {
        bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories);
    }

    public class ExternalCommandData
    {
        public ExternalCommandData(UIApplication application) { Application = application; }
        public UIApplication Application { get; }
        public View View => Application.ActiveUIDocument?.Document.ActiveView;
    }

    public class UIApplication
    {
        public UIApplication(Application application) { Application = application; }
        public Application Application { get; }
        /// <summary>
        /// ActiveUIDocument has a setter here; in Revit it is read-only and follows the document
        /// active in the UI.
        /// </summary>
        public UIDocument ActiveUIDocument { get; set; }
        /// <summary>
        /// Takes a document already in memory and only wraps it, unlike Revit's
        /// OpenAndActivateDocument, which takes a file path and opens that file.
        /// </summary>
        public UIDocument OpenAndActivateDocument(Document document) { ActiveUIDocument = new UIDocument(document) { Owner = this }; return ActiveUIDocument; }
        /// <summary>
        /// Always IntPtr.Zero here, where Revit gives the handle of its main window.
        /// </summary>
        public IntPtr MainWindowHandle => IntPtr.Zero;
        /// <summary>
        /// Defaults to an id with an empty GUID and no name until set, while Revit reports the
        /// add-in that is running.
        /// </summary>
        public AddInId ActiveAddInId { get; set; } = new AddInId(Guid.Empty);
        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated;
        public event EventHandler<Events.IdlingEventArgs> Idling;
        internal void RaiseViewActivated(View previous, View current) => ViewActivated?.Invoke(this, new Events.ViewActivatedEventArgs(previous, current));

        /// <summary>Stand-in only: Revit has nothing left to do. Raised external events run, then Idling is raised, as in Revit.</summary>
        public void DoIdle()
        {
            ExternalEvent.RunRaised(this);
            Idling?.Invoke(this, new Events.IdlingEventArgs());
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => RibbonPanel.Create(this, tabName, panelName);
        public RibbonPanel CreateRibbonPanel(string panelName) => RibbonPanel.Create(this, "Add-Ins", panelName);
        public void CreateRibbonTab(string tabName) => RibbonPanel.CreateTab(tabName);
        public List<RibbonPanel> GetRibbonPanels(string tabName) => RibbonPanel.GetPanels(this, tabName);
        public List<RibbonPanel> GetRibbonPanels() => RibbonPanel.GetPanels(this, "Add-Ins");
    }

    /// <summary>What Revit hands an add-in's OnStartup; the UI application sits in a private field, as in Revit.</summary>
    public class UIControlledApplication
    {
        private readonly UIApplication m_uiapplication;
        public UIControlledApplication(UIApplication application) { m_uiapplication = application; }
        public ControlledApplication ControlledApplication => new ControlledApplication(m_uiapplication.Application);
        public AddInId ActiveAddInId => m_uiapplication.ActiveAddInId;
        public event EventHandler<Events.ViewActivatedEventArgs> ViewActivated
        {
            add => m_uiapplication.ViewActivated += value;
            remove => m_uiapplication.ViewActivated -= value;
        }
        public RibbonPanel CreateRibbonPanel(string tabName, string panelName) => m_uiapplication.CreateRibbonPanel(tabName, panelName);
        public RibbonPanel CreateRibbonPanel(string panelName) => m_uiapplication.CreateRibbonPanel(panelName);
        public void CreateRibbonTab(string tabName) => m_uiapplication.CreateRibbonTab(tabName);
        public List<RibbonPanel> GetRibbonPanels(string tabName) => m_uiapplication.GetRibbonPanels(tabName);
        public List<RibbonPanel> GetRibbonPanels() => m_uiapplication.GetRibbonPanels();
        public void RegisterDockablePane(DockablePaneId id, string title, IDockablePaneProvider provider) => DockablePanes[id.Guid] = (title, provider);
        internal readonly Dictionary<Guid, (string, IDockablePaneProvider)> DockablePanes = new Dictionary<Guid, (string, IDockablePaneProvider)>();
    }

    public class UIDocument
    {
        public UIDocument(Document document) { Document = document; Selection = new Selection.Selection(document); }
        internal UIApplication Owner;
        public Document Document { get; }
        public Selection.Selection Selection { get; }

        /// <summary>Activating a view raises the application's ViewActivated, as in Revit.</summary>
        public View ActiveView
        {
            get => Document.ActiveView;
            set
            {
                var previous = Document.ActiveView;
                Document.ActiveView = value;
                if (previous != value) Owner?.RaiseViewActivated(previous, value);
            }
        }
        /// <summary>
        /// Gives at most the active view, where Revit gives a UIView for every open view window.
        /// </summary>
        public IList<UIView> GetOpenUIViews() => Document.ActiveView == null ? new List<UIView>() : new List<UIView> { new UIView(Document.ActiveView) };
    }

    public class UIView
    {
        internal UIView(View view) { ViewId = view.Id; _view = view; }
        private readonly View _view;
        public ElementId ViewId { get; }
        /// <summary>
        /// A fixed 1600 by 900 rectangle here, whatever the window, where Revit gives the view
        /// window's real rectangle on screen.
        /// </summary>
        public Rectangle GetWindowRectangle() => new Rectangle(0, 0, 1600, 900);
        /// <summary>
        /// Gives the crop box's corners in model coordinates and ignores zoom, where Revit gives
        /// the corners of the area the window currently shows.
        /// </summary>
        public IList<XYZ> GetZoomCorners()
        {
            var cb = _view.CropBox;
            return new List<XYZ> { cb.Transform.OfPoint(cb.Min), cb.Transform.OfPoint(cb.Max) };
        }
        /// <summary>
        /// Does nothing here; Revit closes the view's window.
        /// </summary>
        public void Close() { }
    }


    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }
    [Flags] public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2, CommandLink3, CommandLink4 }

    /// <summary>A dialog that nobody sees: it answers Close, as a dialog closed unread does.</summary>
    public class TaskDialog
    {
        public TaskDialog(string title) { Title = title; }
        public string Title { get; set; }
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public string ExpandedContent { get; set; }
        public bool AllowCancellation { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; }
        public TaskDialogResult DefaultButton { get; set; }
        public bool TitleAutoPrefix { get; set; }
        /// <summary>
        /// Command links are dropped here, so Show never returns a CommandLink result, unlike
        /// Revit.
        /// </summary>
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) { }
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent) { }
        public TaskDialogResult Show() => TaskDialogResult.Close;
        public static TaskDialogResult Show(string title, string mainInstruction) => TaskDialogResult.Close;
        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) => TaskDialogResult.Close;
    }
}

namespace Autodesk.Revit.UI.Selection
{
    public enum ObjectType { Nothing, Element, PointOnElement, Edge, Face, LinkedElement, Subelement }

    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>The current selection. Picking answers from <see cref="PickQueue"/>; an empty queue is a cancelled pick, as Esc is in Revit.</summary>
    public class Selection
    {
        private readonly Document _doc;
        private List<ElementId> _ids = new List<ElementId>();
        internal Selection(Document doc) { _doc = doc; }
        public Queue<Reference> PickQueue { get; } = new Queue<Reference>();
        /// <summary>Stand-in only: the next pick of a point answers this point, as a click there would.</summary>
        public void QueuePoint(XYZ point) => PickQueue.Enqueue(new Reference(ElementId.InvalidElementId, ElementId.InvalidElementId) { GlobalPoint = point });
        /// <summary>
        /// Always empty here because nothing adds to the list, unlike Revit, which gives the
        /// elements selected in the UI.
        /// </summary>
        public ICollection<ElementId> GetElementIds() => _ids.ToList();
        public Reference PickObject(ObjectType type) => PickObject(type, null, null);
        public Reference PickObject(ObjectType type, ISelectionFilter filter, string statusPrompt)
        {
            while (PickQueue.Count > 0)
            {
                var r = PickQueue.Dequeue();
                if (filter == null || filter.AllowElement(_doc.GetElement(r))) return r;
            }
            throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }
        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter, string statusPrompt)
        {
            var picked = PickQueue.Where(r => filter == null || filter.AllowElement(_doc.GetElement(r))).ToList();
            PickQueue.Clear();
            if (picked.Count == 0) throw new Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return picked;
        }
        public IList<Reference> PickObjects(ObjectType type) => PickObjects(type, null, null);
        public IList<Reference> PickObjects(ObjectType type, string statusPrompt) => PickObjects(type, null, statusPrompt);
        public IList<Reference> PickObjects(ObjectType type, ISelectionFilter filter) => PickObjects(type, filter, null);
        public XYZ PickPoint(string statusPrompt)
        {
            // A queued reference without a point gives the origin here; Revit instead waits for
            // the user to click a point on the active work plane.
            var point = PickObject(ObjectType.PointOnElement).GlobalPoint ?? XYZ.Zero;
            PointerTo(point);
            return point;
        }

        /// <summary>A click leaves the pointer where it picked: the point's pixel in the active view's window (where there is a screen).</summary>
        private void PointerTo(XYZ point)
        {
            if (_doc.ActiveView == null) return;
            var view = new UIView(_doc.ActiveView);
            var window = view.GetWindowRectangle();
            var corners = view.GetZoomCorners();
            var x = window.Left + (point.X - corners[0].X) / (corners[1].X - corners[0].X) * (window.Right - window.Left);
            var y = window.Bottom + (point.Y - corners[0].Y) / (corners[1].Y - corners[0].Y) * (window.Top - window.Bottom);
            try
            {
                System.Windows.Forms.Cursor.Position = new System.Drawing.Point((int)Math.Round(x), (int)Math.Round(y));
            }
            catch (Exception)
            {
                // no screen (no X display): the pointer stays where it was
            }
        }
    }
}
