/*
 * Describes a title block type with its sheet width, height and four border margins. The private
 * constructor leaves all six at zero, and the static factory fills them from a SheetSizeData built
 * from the figures 36, 24 and four 1s, each passed through Math.InToFt. Every instance therefore
 * gets the same fixed size, whatever element id is given. The setters are private, so the sizes
 * cannot change after the factory returns.
 */
using RalveZo.Common.Math;
using RalveZo.Glyph.Revit.Commands.Sheets.Helpers;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Elements
{
    public class TitleBlockTypeViewModel : ElementTypeViewModel
    {
        #region Fields

        private double _width;
        private double _height;
        private double _borderTop;
        private double _borderLeft;
        private double _borderBottom;
        private double _borderRight;

        #endregion Fields

        #region Properties, Indexers

        /// <summary>
        /// Mirrors the base ElementName, which ToString also shows.
        /// </summary>
        public string TitleBlockTypeName { get { return ElementName; } }
        public double Width
        {
            get { return _width; }
            // Private, so only the factory's object initializer sets the size.
            private set
            {
                if (_width == value) return;
                _width = value;
                OnPropertyChanged();
            }
        }

        public double Height
        {
            get { return _height; }
            private set
            {
                if (_height == value) return;
                _height = value;
                OnPropertyChanged();
            }
        }

        public double BorderTop
        {
            get { return _borderTop; }
            private set
            {
                if (_borderTop == value) return;
                _borderTop = value;
                OnPropertyChanged();
            }
        }

        public double BorderLeft
        {
            get { return _borderLeft; }
            private set
            {
                if (_borderLeft == value) return;
                _borderLeft = value;
                OnPropertyChanged();
            }
        }

        public double BorderBottom
        {
            get { return _borderBottom; }
            private set
            {
                if (_borderBottom == value) return;
                _borderBottom = value;
                OnPropertyChanged();
            }
        }

        public double BorderRight
        {
            get { return _borderRight; }
            private set
            {
                if (_borderRight == value) return;
                _borderRight = value;
                OnPropertyChanged();
            }
        }

        #endregion Properties, Indexers

        #region Constructors

        private TitleBlockTypeViewModel(string elementFamilyName, string elementTypeName, int elementId, string uniqueId) : base(elementFamilyName, elementTypeName, elementId, uniqueId)
        {
        }

        #endregion Constructors

        #region Factory Methods

        public static TitleBlockTypeViewModel CreateTitleBlockTypeViewModel(int elementId, string familyName, string typeName, string uniqueId)
        {
            // The six figures go to SheetSizeData in constructor order and are read back below
            // through its named properties, so that constructor's parameter order decides which
            // figure becomes which size.
            var sizeData = new SheetSizeData(Math.InToFt(36),
                Math.InToFt(24),
                Math.InToFt(1),
                Math.InToFt(1),
                Math.InToFt(1),
                Math.InToFt(1));
            // The initializer runs the private setters after the constructor; any nonzero value
            // raises a notice, but no handler can be attached yet.
            var shello = new TitleBlockTypeViewModel(familyName, typeName, elementId, uniqueId)
            {
                Width = sizeData.Width,
                Height = sizeData.Height,
                BorderBottom = sizeData.BorderBottom,
                BorderRight = sizeData.BorderRight,
                BorderTop = sizeData.BorderTop,
                BorderLeft = sizeData.BorderLeft
            };
            return shello;
        }

        #endregion Factory Methods

        #region Overridden Methods

        public override string ToString()
        {
            return TitleBlockTypeName;
        }

        #endregion Overridden Methods
    }
}
