using RalveZo.Common.Utils;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    /// <summary>
    /// Error with something in the sheet pack.
    /// </summary>
    public class InvalidElementListException : GlyphException
    {
		/// <summary>
		///     Initializes an instance of the <see cref="InvalidElementListException" /> class.
		/// </summary>
		/// <param name="status">The status that has a message for the exception.</param>
		public InvalidElementListException(Model.Logger.Status status)
            : base(status, SheetPackError.InvalidElementList.GetDescription()) { }
    }
}
