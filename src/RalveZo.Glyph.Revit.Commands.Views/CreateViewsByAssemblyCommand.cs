/*
 * Creates assembly views for the assemblies given as task input, all inside one transaction. It
 * keeps the enabled settings for assembly section views and assembly 3D views, then resolves the
 * inputs to assemblies. For each assembly it makes one view per setting and gives each view a
 * unique name, an optional template and parameter values. It records the assembly's UniqueId
 * against the new views' UniqueIds. GetSelectedAssemblies and SetParameters are internal static,
 * so they can be called from elsewhere in the assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RalveZo.Glyph.Core.State;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.CommandSettings.Views;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;
using RalveZo.Glyph.Model.Models;
using RalveZo.Glyph.Model.Settings.NamingScheme;
using RalveZo.Glyph.Revit.Commands.General.ParameterSetter;
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Views;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Views
{
    /// <summary>
    /// Manual transaction mode lets Execute open and commit its own transaction.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class CreateViewsByAssemblyCommand : GlyphExternalCommand
    {
        /// <summary>
        /// For each assembly among the inputs, the assembly views the enabled settings ask for: a detail section of its front
        /// (AssemblyView) or a 3D view (Assembly3DView), named by the setting's naming scheme or "assembly name - view type".
        /// </summary>
        public override List<GlyphElementUnit> Execute(IGlyphTaskSettings taskSettings, List<GlyphElementUnit> glyphElementUnits, Action<int> updateProgressBar)
        {
            var doc = RevitState.Document;
            // Settings of another type give null, and no enabled assembly setting gives an empty
            // list; either case stops the task below.
            var settings = (taskSettings as ViewCreationSettings)?.AllViewCreationSettings
                .Where(s => s.MakeView && (s.ViewType == ViewType.AssemblyView || s.ViewType == ViewType.Assembly3DView)).ToList();
            if (settings == null || !settings.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.SuccessSeeNotes, Notes = "No assembly views were chosen." });
                throw new GlyphException(Status.SuccessSeeNotes, "No assembly views were chosen.");
            }
            var assemblies = GetSelectedAssemblies(doc, glyphElementUnits);
            // This holds the names of all views now in the document. It grows as views are named,
            // so names also stay unique among the views made in this run.
            var existingNames = new FilteredElementCollector(doc).OfClass(typeof(View)).Select(v => v.Name).ToList();

            var results = new List<GlyphElementUnit>();
            using (var transaction = TransactionUtilities.SetFailureHandling(new Transaction(doc, "Create Assembly Views")))
            {
                transaction.Start();
                foreach (var assembly in assemblies)
                {
                    var views = new List<View>();
                    foreach (var setting in settings)
                    {
                        // Only the two assembly view types survive the filter above, so anything
                        // other than the 3D type is made as a front elevation detail section.
                        View view = setting.ViewType == ViewType.Assembly3DView
                            ? (View)AssemblyViewUtils.Create3DOrthographic(doc, assembly.Id)
                            : AssemblyViewUtils.CreateDetailSection(doc, assembly.Id, AssemblyDetailViewOrientation.ElevationFront);
                        // When the naming scheme is missing or yields an empty name, the default
                        // assembly scheme is used, keyed by the view type's enum name.
                        var name = setting.ViewNaming?.GetSettingString(assembly);
                        if (string.IsNullOrEmpty(name))
                            name = NamingScheme.MakeDefaultNaming(TaskObject.Assembly, setting.ViewType.ToString()).GetSettingString(assembly);
                        // The flag for removed prohibited characters is discarded here, so such
                        // renames are not logged.
                        view.Name = ViewUtil.GetUniqueViewName(name, existingNames, out _);
                        existingNames.Add(view.Name);
                        views.Add(view);
                        GlyphLogger.Log(new TaskLog
                        {
                            ElementId = view.Id.ToString(),
                            ElementName = view.Name,
                            ElementAction = setting.ViewType == ViewType.Assembly3DView ? ElementAction.Create3DView : ElementAction.CreateSectionView,
                            Status = Status.Success
                        });
                        // A template is applied only when the stored UniqueId resolves to a view
                        // marked as a template; otherwise the view keeps none.
                        if (doc.GetElement(setting.ViewTemplate ?? string.Empty) is View template && template.IsTemplate)
                            view.ViewTemplateId = template.Id;
                        SetParameters(view, view.Name, setting.ParameterSetter);
                    }
                    // One unit is added per assembly, in input order, even when it got no views.
                    results.Add(new GlyphElementUnit { InputUniqueIds = new List<string> { assembly.UniqueId }, OutputUniqueIds = views.Select(v => v.UniqueId).ToList() });
                    // Progress is a whole percentage of assemblies done. With 3 assemblies it
                    // reports 33, 66 and 100, since integer division drops the fractions. With no
                    // assemblies the loop never runs, so nothing is divided.
                    updateProgressBar?.Invoke(results.Count * 100 / assemblies.Count);
                }
                // If an exception is thrown before this point, the transaction is disposed
                // uncommitted, and Revit rolls it back.
                transaction.Commit();
            }
            return results;
        }

        /// <summary>Sets the parameters the setter names on the view (or sheet), each logged under the name given.</summary>
        internal static void SetParameters(View view, string name, GlyphFilterSet parameterSetter)
        {
            // A null setter means no parameter is set.
            foreach (var filter in parameterSetter?.Filters ?? new List<GlyphFilter>())
            {
                // The view is changed without a transaction of its own, so callers must hold one
                // open, as Execute does. A failed filter is logged and the remaining filters still
                // run.
                var successful = ParameterSetterUtil.SetParameter(view, filter.ParameterName, filter.Input, out var log);
                GlyphLogger.Log(new TaskLog { ElementId = view.Id.ToString(), ElementName = name, ElementAction = ElementAction.SetParameter,
                    Status = successful ? Status.Success : Status.Failed, Notes = log });
            }
        }

        /// <summary>
        /// The assemblies among the inputs; an input that is no assembly of the document is logged as invalid. With no input at all
        /// the task stops, as the other commands do.
        /// </summary>
        internal static List<AssemblyInstance> GetSelectedAssemblies(Document doc, List<GlyphElementUnit> glyphElementUnits)
        {
            // Ids repeated across units collapse into one, so an assembly named twice gets one set
            // of views.
            var inputIds = (glyphElementUnits ?? new List<GlyphElementUnit>()).SelectMany(u => u.InputUniqueIds).Distinct().ToList();
            if (!inputIds.Any())
            {
                GlyphLogger.Log(new TaskLog { Status = Status.SuccessSeeNotes, Notes = "No elements were selected." });
                throw new GlyphException(Status.SuccessSeeNotes, "No elements were selected.");
            }
            var assemblies = new List<AssemblyInstance>();
            foreach (var inputId in inputIds)
            {
                // A failed input is logged with an empty element name.
                if (doc.GetElement(inputId) is AssemblyInstance assembly) assemblies.Add(assembly);
                else GlyphLogger.Log(new TaskLog { ElementId = inputId, ElementName = "", Status = Status.Failed, Notes = "Element Invalid." });
            }
            // The list may be empty when no input is an assembly. Execute then commits an empty
            // transaction and returns no units.
            return assemblies;
        }
    }
}
