/*
 * Exception types for the sheet-pack command's failure cases. Each one derives from GlyphException
 * and passes on the status the caller gives. The message is fixed per type: it is the description
 * of the matching SheetPackError value, read through GetDescription. Callers therefore choose how
 * serious a failure is, but never its wording.
 */
using RalveZo.Common.Utils;
using RalveZo.Glyph.Model.Exceptions;
using RalveZo.Glyph.Model.Logger;

namespace RalveZo.Glyph.Revit.Commands.Sheets
{
    public class NoSheetPackLayoutSelectedException : GlyphException
    {
        public NoSheetPackLayoutSelectedException(Status status) : base(status, SheetPackError.NoSelectedSheetPackLayout.GetDescription()) { }
    }

    public class InvalidHorizontalSpacingException : GlyphException
    {
        public InvalidHorizontalSpacingException(Status status) : base(status, SheetPackError.InvalidHorizontalSpacing.GetDescription()) { }
    }

    public class InvalidVerticalSpacingException : GlyphException
    {
        public InvalidVerticalSpacingException(Status status) : base(status, SheetPackError.InvalidVerticalSpacing.GetDescription()) { }
    }

    public class UnsupportedZoneAnchordPointException : GlyphException
    {
        public UnsupportedZoneAnchordPointException(Status status) : base(status, SheetPackError.UnsupportedZoneAnchordPoint.GetDescription()) { }
    }

    /// <summary>
    /// Three separate cases are kept apart, each with its own message: neither sheets nor views are
    /// valid, no sheets are valid, or no views are valid.
    /// </summary>
    public class NoValidSheetsOrViewsException : GlyphException
    {
        public NoValidSheetsOrViewsException(Status status) : base(status, SheetPackError.NoValidSheetsOrViews.GetDescription()) { }
    }

    public class NoValidSheetsException : GlyphException
    {
        public NoValidSheetsException(Status status) : base(status, SheetPackError.NoValidSheets.GetDescription()) { }
    }

    public class NoValidViewsException : GlyphException
    {
        public NoValidViewsException(Status status) : base(status, SheetPackError.NoValidViews.GetDescription()) { }
    }
}
