/*
 * Wraps a factory that the injector stores in place of an instance. Each lookup calls Factory with
 * that call's override objects, and the implicit conversions let plain delegates, with or without
 * overrides, be registered directly.
 */
using System;

#nullable disable
namespace RalveZo.Common.DependencyInjection;

public readonly struct LazyDependency {
  private readonly Func<object[], object> _Factory;

  public Func<object[], object> Factory => this._Factory;

  public LazyDependency(Func<object> factory)
    : this((Func<object[], object>) (x => factory())) {
  }

  public LazyDependency(Func<object[], object> factory) => this._Factory = factory;

  public static implicit operator LazyDependency(Func<object> fnc) => new LazyDependency(fnc);

  public static implicit operator LazyDependency(Func<object[], object> fnc) => new LazyDependency(fnc);
}
