using System;
using RalveZo.Glyph.Model.Logger;

namespace RalveZo.Glyph.Model.Exceptions
{
    /// <summary>
    /// A failure that a command reports to the user, with the status the task ends in.
    /// </summary>
    public class GlyphException : Exception
    {
        public GlyphException(string message) : this(Status.Failed, message)
        {
        }

        public GlyphException(Status status, string message) : base(message)
        {
            Status = status;
        }

        public GlyphException(string message, Exception innerException) : base(message, innerException)
        {
            Status = Status.Failed;
        }

        public Status Status { get; }
    }
}
