using System.Collections.Generic;
using System.Linq;

namespace RalveZo.Glyph.Model.Settings.SheetSchema.Helper
{
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// The zones of a layout as fractions of the drawing area: columns side by side for a vertical layout, rows one under the
    /// other for a horizontal one, each as wide (or high) as its panel's share; with equal shares when asked.
    /// </summary>
    public class SheetPackGridData
    {
        public SheetPackGridData(SheetPackLayout layout, bool equalShares)
        {
            var panels = layout.ZonePanels.ToList();
            var count = panels.Count;
            var shares = panels.Select(p => equalShares || count == 0 ? 1.0 / count
                : (layout.Orientation == Orientation.Vertical ? p.WidthPercentageDouble : p.HeightPercentageDouble) / 100).ToList();
            var start = 0.0;
            for (var i = 0; i < count; i++)
            {
                var zone = panels[i].Zone?.Clone() ?? new Zone { Index = i };
                if (layout.Orientation == Orientation.Vertical)
                {
                    zone.LeftPercentage = start; zone.WidthPercentage = shares[i]; zone.TopPercentage = 0; zone.HeightPercentage = 1;
                }
                else
                {
                    zone.TopPercentage = start; zone.HeightPercentage = shares[i]; zone.LeftPercentage = 0; zone.WidthPercentage = 1;
                }
                Zones.Add(zone);
                start += shares[i];
                if (i < count - 1)
                    Resizers.Add(new Resizer { Orientation = layout.Orientation, Position = start });
            }
        }

        /// <summary>
        /// A line between two neighbouring zones that the editor lets the user drag.
        /// </summary>
        public class Resizer
        {
            public Orientation Orientation { get; set; }
            public double Position { get; set; }
        }

        public List<Zone> Zones { get; } = new List<Zone>();
        public List<Resizer> Resizers { get; } = new List<Resizer>();
    }
}
