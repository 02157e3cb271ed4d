using System;
using System.Collections.Generic;
using RalveZo.Glyph.Model.CommandSettings;
using RalveZo.Glyph.Model.Models;

namespace RalveZo.Glyph.Model.Commands
{
    /// <summary>
    /// A Glyph command: it runs on a task's settings and element units and gives back the units it made.
    /// </summary>
    public interface IGlyphExternalCommand
    {
        List<GlyphElementUnit> Execute(IGlyphTaskSettings settings, List<GlyphElementUnit> elementLists, Action<int> updateProgressBar);

        List<GlyphElementUnit> Execute(IGlyphTaskSettings settings, List<GlyphElementUnit> elementLists, GlyphGroupElementUnits groupElementUnits, Action<int> updateProgressBar);
    }
}
