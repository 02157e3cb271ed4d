using System.Collections.Generic;
using RalveZo.Glyph.Model.Settings.NamingScheme;

namespace RalveZo.Glyph.Model.Models
{
    /// <summary>
    /// The schedules a view task makes for each assembly: one per category of the assembly's members.
    /// </summary>
    public class GlyphAssemblyScheduleSet
    {
        public List<GlyphAssemblySchedule> GlyphAssemblySchedules { get; set; } = new List<GlyphAssemblySchedule>();
    }

    public class GlyphAssemblySchedule
    {
        public int CategoryId { get; set; }
        /// <summary>UniqueId of the schedule view template.</summary>
        public string ViewTemplate { get; set; }
        public NamingScheme ViewNaming { get; set; }
    }
}
