using System.Reflection;

namespace RalveZo.Common.DependencyInjection
{
    /// <summary>
    /// An attribute on a constructor or method parameter that can supply the parameter's value itself.
    /// </summary>
    public interface ICustomInjectable
    {
        bool TryFillCustomParameter(out object value, ParameterInfo parameter);
    }
}
