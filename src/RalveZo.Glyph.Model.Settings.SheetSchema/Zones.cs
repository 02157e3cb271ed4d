using System.Collections.Generic;
using System.Linq;
using RalveZo.Glyph.Model.Enums;
using RalveZo.Glyph.Model.Models;

namespace RalveZo.Glyph.Model.Settings.SheetSchema
{
    /// <summary>
    /// A rectangle of a sheet layout: in editor pixels, and as fractions (0..1) of the title block's drawing area.
    /// Fractions left unset follow from the pixels and the editor's size.
    /// </summary>
    public class Zone
    {
        private double? _widthPercentage, _heightPercentage, _leftPercentage, _topPercentage;

        public int Index { get; set; }
        public int Left { get; set; }
        public int Right { get; set; }
        public int Top { get; set; }
        public int Bottom { get; set; }
        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public double WidthPercentage { get => _widthPercentage ?? Fraction(Width, SheetPackLayout.SheetPackEditorWidth); set => _widthPercentage = value; }
        public double HeightPercentage { get => _heightPercentage ?? Fraction(Height, SheetPackLayout.SheetPackEditorHeight); set => _heightPercentage = value; }
        public double LeftPercentage { get => _leftPercentage ?? Fraction(Left, SheetPackLayout.SheetPackEditorWidth); set => _leftPercentage = value; }
        public double TopPercentage { get => _topPercentage ?? Fraction(Top, SheetPackLayout.SheetPackEditorHeight); set => _topPercentage = value; }

        private static double Fraction(int pixels, int editorSize) => editorSize > 0 ? (double)pixels / editorSize : 0;

        public Zone Clone() => (Zone)MemberwiseClone();
    }

    /// <summary>
    /// A zone of a layout as the editor shows it, with the panels split inside it.
    /// </summary>
    public class ZonePanel
    {
        public int Index { get; set; }
        public Zone Zone { get; set; }
        public List<ZonePanel> ZonePanelsInside { get; set; } = new List<ZonePanel>();
        public double HeightPercentageDouble { get; set; }
        public double WidthPercentageDouble { get; set; }
        public AnchorPoint AnchorPoint { get; set; }
    }

    /// <summary>
    /// What goes into a zone and how it is laid out there.
    /// </summary>
    public class ZoneSettings
    {
        public ViewSortingOption ViewSortingOptionsSelected { get; set; }
        public ZoneArrangeOrientation ArrangeOrientation { get; set; }
        public double HorizontalSpacing { get; set; }
        public double VerticalSpacing { get; set; }
        public AnchorPoint AnchorPoint { get; set; }
        public string IndexOrderSelected { get; set; }
        public string ViewportTypeId { get; set; }
        public List<(ZoneViewItemType ViewItemType, ViewType ViewType, string ItemUniqueId, GlyphFilterSet FilterSet)> ZonePackItemSettings { get; set; } =
            new List<(ZoneViewItemType ViewItemType, ViewType ViewType, string ItemUniqueId, GlyphFilterSet FilterSet)>();
    }

    public partial class SheetPackLayout
    {
        private Helper.Orientation _orientation;
        private System.Collections.ObjectModel.ObservableCollection<ZonePanel> _zonePanels = new System.Collections.ObjectModel.ObservableCollection<ZonePanel>();

        public SheetPackLayout(string name)
        {
            Name = name;
            Guid = System.Guid.NewGuid();
        }

        public double Spacing { get; set; }

        private List<(ZonePanel zonePanel, ZoneSettings zoneSettings)> _newZonesAndSettings;

        /// <summary>A layout made the older way (zones in ZonesAndSettings) as zone panels, so that it packs.</summary>
        private List<(ZonePanel zonePanel, ZoneSettings zoneSettings)> ZonePanelsOfOlderZones()
        {
#pragma warning disable CS0612 // the older zones are read only to join them to the panels
            return ZonesAndSettings?.Select(z => (new ZonePanel
            {
                Index = z.zone.Index, Zone = z.zone, AnchorPoint = z.zoneSettings.AnchorPoint,
                WidthPercentageDouble = z.zone.WidthPercentage * 100, HeightPercentageDouble = z.zone.HeightPercentage * 100
            }, z.zoneSettings)).ToList();
#pragma warning restore CS0612
        }
    }
}
