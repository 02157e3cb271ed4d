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
using RalveZo.Glyph.Revit.Core.Commands;
using RalveZo.Revit.Views;
using ViewType = RalveZo.Glyph.Model.Enums.ViewType;

namespace RalveZo.Glyph.Revit.Commands.Views
{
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
            var settings = (taskSettings as ViewCreationSettings)?.AllViewCreationSettings
                .Where(s => s.MakeView && (s.ViewType == ViewType.AssemblyView || s.ViewType == ViewType.Assembly3DView)).ToList();
            if (settings == null || !settings.Any())
                throw new GlyphException(Status.Failed, "No assembly views were chosen.");
            var assemblies = (glyphElementUnits ?? new List<GlyphElementUnit>()).SelectMany(u => u.InputUniqueIds).Distinct()
                .Select(doc.GetElement).OfType<AssemblyInstance>().ToList();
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
                        View view = setting.ViewType == ViewType.Assembly3DView
                            ? (View)AssemblyViewUtils.Create3DOrthographic(doc, assembly.Id)
                            : AssemblyViewUtils.CreateDetailSection(doc, assembly.Id, AssemblyDetailViewOrientation.ElevationFront);
                        var name = setting.ViewNaming?.GetSettingString(assembly);
                        if (string.IsNullOrEmpty(name))
                            name = NamingScheme.MakeDefaultNaming(TaskObject.Assembly, setting.ViewType.ToString()).GetSettingString(assembly);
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
                    }
                    results.Add(new GlyphElementUnit { InputUniqueIds = new List<string> { assembly.UniqueId }, OutputUniqueIds = views.Select(v => v.UniqueId).ToList() });
                    updateProgressBar?.Invoke(results.Count * 100 / assemblies.Count);
                }
                transaction.Commit();
            }
            return results;
        }
    }
}
