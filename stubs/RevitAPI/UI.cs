// Stand-in for Revit's API (RevitAPIUI.dll, RevitAPI.dll): external applications, UI events, external events,
// the ribbon (kept in the Autodesk.Windows ribbon, where a click runs the button's external command) and the updater registry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI.Events
{
    public class ViewActivatedEventArgs : EventArgs
    {
        internal ViewActivatedEventArgs(View previous, View current) { PreviousActiveView = previous; CurrentActiveView = current; }
        public View PreviousActiveView { get; }
        public View CurrentActiveView { get; }
        public Document Document => CurrentActiveView?.Document;
    }

    public class IdlingEventArgs : EventArgs { }
}

namespace Autodesk.Revit.DB.Events
{
    public class DocumentClosingEventArgs : EventArgs
    {
        internal DocumentClosingEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document _document;
        private readonly DocumentChanges _changes;
        internal DocumentChangedEventArgs(Document document, DocumentChanges changes) { _document = document; _changes = changes; }
        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _changes.Added.Select(e => e.Id).ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _changes.Modified.Select(e => e.Id).ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _changes.Deleted.Select(e => e.Id).ToList();
    }

    /// <summary>The elements a transaction added, changed (not added or deleted) and deleted.</summary>
    internal class DocumentChanges
    {
        public readonly List<Element> Added = new List<Element>(), Modified = new List<Element>(), Deleted = new List<Element>();
        public bool Any => Added.Count + Modified.Count + Deleted.Count > 0;
        public void Touch(Element element, int kind)
        {
            if (kind == 0) Added.Add(element);
            else if (kind == 2) { Deleted.Add(element); Added.Remove(element); Modified.Remove(element); }
            else if (!Added.Contains(element) && !Modified.Contains(element) && !Deleted.Contains(element)) Modified.Add(element);
        }
    }
}

namespace Autodesk.Revit.UI
{
    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalEventHandler
    {
        void Execute(UIApplication app);
        string GetName();
    }

    public enum ExternalEventRequest { Accepted, Pending, Denied, TimedOut }

    /// <summary>A request to run a handler in Revit's API context: raised handlers run when Revit is idle (<see cref="UIApplication.DoIdle"/>).</summary>
    public class ExternalEvent : IDisposable
    {
        private static readonly List<ExternalEvent> Raised = new List<ExternalEvent>();
        private readonly IExternalEventHandler _handler;
        private ExternalEvent(IExternalEventHandler handler) { _handler = handler; }
        public static ExternalEvent Create(IExternalEventHandler handler) => new ExternalEvent(handler);

        public ExternalEventRequest Raise()
        {
            lock (Raised)
            {
                if (Raised.Contains(this)) return ExternalEventRequest.Pending;
                Raised.Add(this);
                return ExternalEventRequest.Accepted;
            }
        }

        internal static void RunRaised(UIApplication app)
        {
            while (true)
            {
                ExternalEvent next;
                lock (Raised)
                {
                    if (Raised.Count == 0) return;
                    next = Raised[0];
                    Raised.RemoveAt(0);
                }
                try
                {
                    next._handler.Execute(app);
                }
                catch (Exception)
                {
                    // Revit catches what a handler throws and goes on with the next raised event
                }
            }
        }

        public void Dispose() { lock (Raised) Raised.Remove(this); }
    }

    public enum ContextualHelpType { None, Url, ContextId, ChmFile, HelpFile }

    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType helpType, string helpPath) { HelpType = helpType; HelpPath = helpPath; }
        public ContextualHelpType HelpType { get; }
        public string HelpPath { get; }
    }

    /// <summary>Images are kept untyped, so that the classes load where WPF does not.</summary>
    public abstract class RibbonItemData
    {
        internal readonly Dictionary<string, object> Images = new Dictionary<string, object>();
        internal ContextualHelp Help;
        protected RibbonItemData(string name) { Name = name; }
        public string Name { get; }
        public string Text { get; set; }
        public string ToolTip { get; set; }
        public string LongDescription { get; set; }
        public ImageSource ToolTipImage { get => Images.TryGetValue("ToolTip", out var i) ? (ImageSource)i : null; set => Images["ToolTip"] = value; }
        public void SetContextualHelp(ContextualHelp contextualHelp) => Help = contextualHelp;
    }

    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { Text = text; }
        public ImageSource Image { get => Images.TryGetValue("Image", out var i) ? (ImageSource)i : null; set => Images["Image"] = value; }
        public ImageSource LargeImage { get => Images.TryGetValue("Large", out var i) ? (ImageSource)i : null; set => Images["Large"] = value; }
    }

    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
            AssemblyName = assemblyName;
            ClassName = className;
        }
        public string AssemblyName { get; set; }
        public string ClassName { get; set; }
        public string AvailabilityClassName { get; set; }
    }

    /// <summary>A ribbon item; what it shows is the Autodesk.Windows ribbon item it stands for.</summary>
    public class RibbonItem
    {
        internal readonly Dictionary<string, object> Images = new Dictionary<string, object>();
        internal RibbonItem(string name, Autodesk.Windows.RibbonItem item) { Name = name; Item = item; }
        internal Autodesk.Windows.RibbonItem Item { get; }
        public string Name { get; }
        public string ItemText { get => Item.Text; set => Item.Text = value; }
        public string ToolTip { get => Item.ToolTip as string; set => Item.ToolTip = value; }
        public bool Visible { get => Item.IsVisible; set => Item.IsVisible = value; }
        public bool Enabled { get => Item.IsEnabled; set => Item.IsEnabled = value; }
        internal ContextualHelp Help;
    }

    public class RibbonButton : RibbonItem
    {
        internal RibbonButton(string name, Autodesk.Windows.RibbonItem item) : base(name, item) { }
        /// <summary>
        /// The image is only kept in the Images dictionary and never reaches the Autodesk.Windows
        /// item, whereas in Revit setting it changes what the button shows.
        /// </summary>
        public ImageSource Image { get => Images.TryGetValue("Image", out var i) ? (ImageSource)i : null; set => Images["Image"] = value; }
        public ImageSource LargeImage { get => Images.TryGetValue("Large", out var i) ? (ImageSource)i : null; set => Images["Large"] = value; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(string name, Autodesk.Windows.RibbonItem item) : base(name, item) { }
        public string ClassName { get; internal set; }
        public string AssemblyName { get; internal set; }
        public string AvailabilityClassName { get; set; }
    }

    /// <summary>A panel of a ribbon tab; its items are kept in the Autodesk.Windows ribbon.</summary>
    public class RibbonPanel
    {
        private readonly UIApplication _application;
        private readonly Autodesk.Windows.RibbonTab _tab;
        private readonly Autodesk.Windows.RibbonPanel _panel;
        private readonly List<RibbonItem> _items = new List<RibbonItem>();
        private static readonly List<RibbonPanel> All = new List<RibbonPanel>();

        private RibbonPanel(UIApplication application, Autodesk.Windows.RibbonTab tab, Autodesk.Windows.RibbonPanel panel)
        {
            _application = application; _tab = tab; _panel = panel;
        }

        public string Name => _panel.Source.Title;
        public string Title { get => _panel.Source.Title; set => _panel.Source.Title = value; }
        /// <summary>
        /// This value is only stored and does not reach the Autodesk.Windows panel, unlike Revit,
        /// where hiding or disabling a panel hides or disables it on the ribbon.
        /// </summary>
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public IList<RibbonItem> GetItems() => _items.ToList();

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (_items.Any(i => i.Name == itemData.Name)) throw new Exceptions.ArgumentException("An item of that name is already in the panel.");
            var data = (PushButtonData)itemData;
            var adItem = new Autodesk.Windows.RibbonButton($"CustomCtrl_%CustomCtrl_%{_tab.Title}%{Name}%{data.Name}")
            {
                Text = data.Text, ToolTip = data.ToolTip, CommandHandler = new ExternalCommandHandler(_application, data.AssemblyName, data.ClassName)
            };
            _panel.Source.Items.Add(adItem);
            var item = new PushButton(data.Name, adItem) { ClassName = data.ClassName, AssemblyName = data.AssemblyName, AvailabilityClassName = data.AvailabilityClassName, Help = data.Help };
            foreach (var image in data.Images) item.Images[image.Key] = image.Value;
            _items.Add(item);
            return item;
        }

        internal static void CreateTab(string tabName)
        {
            var tabs = Autodesk.Windows.ComponentManager.Ribbon.Tabs;
            if (tabs.Any(t => t.Title == tabName)) throw new Exceptions.ArgumentException("A tab of that name already exists.");
            tabs.Add(new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
        }

        internal static RibbonPanel Create(UIApplication application, string tabName, string panelName)
        {
            var tab = Autodesk.Windows.ComponentManager.Ribbon.Tabs.FirstOrDefault(t => t.Title == tabName);
            if (tab == null && tabName != "Add-Ins") throw new Exceptions.ArgumentException("There is no tab of that name.");
            if (tab == null) Autodesk.Windows.ComponentManager.Ribbon.Tabs.Add(tab = new Autodesk.Windows.RibbonTab { Id = tabName, Title = tabName });
            if (tab.Panels.Any(p => p.Source.Title == panelName)) throw new Exceptions.ArgumentException("The tab already has a panel of that name.");
            var adPanel = new Autodesk.Windows.RibbonPanel { Source = { Id = panelName, Title = panelName } };
            tab.Panels.Add(adPanel);
            var panel = new RibbonPanel(application, tab, adPanel);
            lock (All) All.Add(panel);
            return panel;
        }

        internal static List<RibbonPanel> GetPanels(UIApplication application, string tabName)
        {
            lock (All) return All.Where(p => p._tab.Title == tabName && p._application == application).ToList();
        }

        /// <summary>What Revit runs when the button is clicked: the external command class from its assembly.</summary>
        private class ExternalCommandHandler : System.Windows.Input.ICommand
        {
            private readonly UIApplication _application;
            private readonly string _assemblyName;
            private readonly string _className;
            public ExternalCommandHandler(UIApplication application, string assemblyName, string className)
            {
                _application = application; _assemblyName = assemblyName; _className = className;
            }
            public event EventHandler CanExecuteChanged { add { } remove { } }
            /// <summary>
            /// The button is always runnable in this stub, and AvailabilityClassName is never read,
            /// whereas Revit asks the availability class whether the button is enabled in the
            /// current context.
            /// </summary>
            public bool CanExecute(object parameter) => true;
            /// <summary>
            /// An exception from loading or running the command reaches the caller of Click, and
            /// the message is dropped; Revit catches such exceptions and reports them to the user,
            /// and it shows the message when a command returns Failed.
            /// </summary>
            public void Execute(object parameter)
            {
                var type = Assembly.LoadFrom(_assemblyName).GetType(_className, true);
                var message = string.Empty;
                var command = (IExternalCommand)Activator.CreateInstance(type);
                LastResult = command.Execute(new ExternalCommandData(_application), ref message, new ElementSet());
            }
        }

        /// <summary>Stand-in only: what the last external command run from a ribbon button returned.</summary>
        public static Result? LastResult { get; private set; }
    }
}

namespace Autodesk.Revit.DB
{
    public enum ChangePriority { Annotations, DetailComponents, DoorsOpeningsWindows, FloorsRoofsStructuralWalls, FreeFormElements, GridsLevelsReferencePlanes, InteriorWalls, MEPAccessoriesFittingsSegmentsWires, MEPFixtures, MEPSystems, Massing, Rebar, RoomsSpacesZones, Structure, Topography, Views }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        public AddInId AddInId { get; }
        public Guid Guid { get; }
        public Guid GetGUID() => Guid;
    }

    public class ChangeType
    {
        internal ChangeType(string kind) { Kind = kind; }
        internal string Kind { get; }
    }

    public class UpdaterData
    {
        private readonly Document _document;
        private readonly List<ElementId> _added, _modified, _deleted;
        internal UpdaterData(Document document, List<ElementId> added, List<ElementId> modified, List<ElementId> deleted)
        {
            _document = document; _added = added; _modified = modified; _deleted = deleted;
        }
        public Document GetDocument() => _document;
        public ICollection<ElementId> GetAddedElementIds() => _added.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => _modified.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => _deleted.ToList();
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        ChangePriority GetChangePriority();
        string GetUpdaterName();
        string GetAdditionalInformation();
    }

    /// <summary>The registered updaters, their triggers and whether each is enabled; a commit runs each enabled one on the changes its triggers take.</summary>
    public static class UpdaterRegistry
    {
        private static readonly Dictionary<Guid, (IUpdater Updater, bool Enabled, List<(ElementFilter, ChangeType)> Triggers)> Updaters =
            new Dictionary<Guid, (IUpdater, bool, List<(ElementFilter, ChangeType)>)>();

        /// <summary>
        /// isOptional is ignored in this stub; Revit uses it to decide whether to warn when a
        /// document changed by this updater is opened without it.
        /// </summary>
        public static void RegisterUpdater(IUpdater updater, bool isOptional)
        {
            var id = updater.GetUpdaterId().Guid;
            if (Updaters.ContainsKey(id)) throw new Exceptions.ArgumentException("The updater is already registered.");
            Updaters[id] = (updater, true, new List<(ElementFilter, ChangeType)>());
        }
        public static bool IsUpdaterRegistered(UpdaterId id) => Updaters.ContainsKey(id.Guid);
        public static bool IsUpdaterEnabled(UpdaterId id) => Updaters.TryGetValue(id.Guid, out var u) && u.Enabled;
        public static void EnableUpdater(UpdaterId id) => SetEnabled(id, true);
        public static void DisableUpdater(UpdaterId id) => SetEnabled(id, false);
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change) => Get(id).Triggers.Add((filter, change));

        private static void SetEnabled(UpdaterId id, bool enabled)
        {
            var u = Get(id);
            Updaters[id.Guid] = (u.Updater, enabled, u.Triggers);
        }

        /// <summary>Runs each enabled updater on the elements of the changes that one of its triggers (filter and kind of change) takes.</summary>
        internal static void Run(Document document, Events.DocumentChanges changes)
        {
            // Updaters run in the dictionary's order and GetChangePriority is never read, whereas
            // Revit orders the updaters it runs by their change priority.
            foreach (var (updater, enabled, triggers) in Updaters.Values.ToList())
            {
                if (!enabled) continue;
                List<ElementId> Taken(List<Element> elements, string kind) =>
                    elements.Where(e => triggers.Any(t => (t.Item2.Kind == kind || t.Item2.Kind == "Any") && t.Item1.PassesFilter(e))).Select(e => e.Id).ToList();
                var data = new UpdaterData(document, Taken(changes.Added, "Addition"), Taken(changes.Modified, "Modification"), Taken(changes.Deleted, "Deletion"));
                if (data.GetAddedElementIds().Count + data.GetModifiedElementIds().Count + data.GetDeletedElementIds().Count > 0) updater.Execute(data);
            }
        }

        private static (IUpdater Updater, bool Enabled, List<(ElementFilter, ChangeType)> Triggers) Get(UpdaterId id) =>
            Updaters.TryGetValue(id.Guid, out var u) ? u : throw new Exceptions.ArgumentException("The updater is not registered.");
    }
}
