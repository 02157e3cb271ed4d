/*
 * Lets the injector fill a constructor or method parameter from a named environment variable. The
 * value is the variable's string, and an unset variable reports failure so that the other sources
 * are tried.
 */
using System;
using System.Reflection;

namespace RalveZo.Common.DependencyInjection.CustomInjectables;

public class InjectFromEnvironmentVariableAttribute : Attribute, ICustomInjectable {
  public string EnvironmentVariableName { get; private set; }

  public InjectFromEnvironmentVariableAttribute(string environmentVariableName) => this.EnvironmentVariableName = environmentVariableName;

  public bool TryFillCustomParameter(out object value, ParameterInfo parameter) {
    value = (object) Environment.GetEnvironmentVariable(this.EnvironmentVariableName);
    return value != null;
  }
}
