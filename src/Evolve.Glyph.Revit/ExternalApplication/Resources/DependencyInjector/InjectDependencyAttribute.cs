/*
 * A marker the injector looks for to prefer a constructor and to pick the methods, properties and
 * fields it fills after construction.
 */
using System;
using System.Runtime.CompilerServices;

#nullable disable
namespace RalveZo.Common.DependencyInjection;

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Parameter)]
public class InjectDependencyAttribute : Attribute {
}
