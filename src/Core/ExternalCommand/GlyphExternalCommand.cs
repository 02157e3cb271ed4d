/*
 * Defines the base for Glyph commands run inside Revit. Subclasses must implement the plain
 * Execute. The overload that also receives group element units forwards to it and drops that
 * argument unless a subclass overrides it.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.UI;
using RalveZo.Glyph.Model.Commands;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.Models;

namespace RalveZo.Glyph.Revit.Core.Commands;

/// <summary>
/// With manual transaction and regeneration modes Revit opens no transaction for the command, so
/// any model change must be wrapped by the command itself.
/// </summary>
[Transaction(TransactionMode.Manual)]
[Regeneration(RegenerationOption.Manual)]
public abstract class GlyphExternalCommand : IGlyphExternalCommand
{
    public abstract List<GlyphElementUnit>
        Execute(
        IGlyphTaskSettings settings, List<GlyphElementUnit> elementLists, Action<int> updateProgressBar);

    public virtual List<GlyphElementUnit>
        Execute(
        IGlyphTaskSettings settings, List<GlyphElementUnit> elementLists,  GlyphGroupElementUnits groupElementUnits, Action<int> updateProgressBar)
    {
        // Default behavior: Call the standard Execute method
        return Execute(settings, elementLists, updateProgressBar);
    }



}
