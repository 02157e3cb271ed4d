/*
 * View model for a sheet. The name is the base ElementName, exposed as SheetName, and the number
 * is its own property, which notifies on change. ToString joins the two.
 */
using RalveZo.Glyph.UI.ViewModels.Revit.Elements;
using System;

namespace RalveZo.Glyph.UI.ViewModels.Revit.Views
{
    public class SheetViewModel : ElementViewModel
    {
        public string SheetName => ElementName;

        private string sheetNumber;
        public string SheetNumber
        {
            get { return sheetNumber; }
            set
            {
                if (string.Equals(sheetNumber, value, StringComparison.Ordinal))
                    return;
                sheetNumber = value;
                OnPropertyChanged();
            }
        }

        public SheetViewModel(string sheetName, string sheetNumber, int elementId, string uniqueId) : base(elementId, uniqueId, sheetName)
        {            
            SheetNumber = sheetNumber;
        }

        public override string ToString()
        {
            // Example: number "A101" and name "Plan" give "A101 : Plan"; a null number shows as an
            // empty string before the separator.
            return SheetNumber + " : " + SheetName;
        }
    }
}
