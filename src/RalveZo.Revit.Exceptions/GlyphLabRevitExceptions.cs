using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace RalveZo.Revit.Exceptions
{
    [Serializable]
    /// <summary>
    /// Exception for when the RalveZoExtension is unable to access a required resource or retrieve required info
    /// </summary>
    public class RalveZoRevitException : Exception
    {
    /// <summary>
    /// Set only by the constructors that take a message; otherwise it stays null.
    /// </summary>
    public override string Message { get; }

    /// <summary>
    /// Holds the inner exception's text at construction, and only the two-argument constructor sets
    /// it.
    /// </summary>
    public string InnerExceptionMessage { get; }

    public RalveZoRevitException()
        {
        }

    public RalveZoRevitException(string message)
        : base(message)
        {
        Message = message;
        }

    public RalveZoRevitException(string message, Exception innerException)
        : base(message, innerException)
        {
        Message = message;
        InnerExceptionMessage = innerException.Message;
        }

    #region Constructors For Serialization
    /// <summary>
    /// Required for passing exception to bg thread which means it needs to be serializable, and the compiler will complain without
    /// it.
    /// </summary>
    protected RalveZoRevitException(SerializationInfo info,
        StreamingContext context) : base(info, context)
    {
    }
    #endregion
    }
}
