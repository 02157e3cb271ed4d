/*
 * A process-wide service locator that also builds objects by reflection. Registrations live in one
 * static dictionary keyed by type, holding either ready objects or LazyDependency factories that
 * run again on every lookup. A lookup checks the per-call override objects first, then the
 * dictionary, then the custom strategy list, and falls back to the type's default.
 * DynamicConstruct picks a constructor, fills each parameter through that same lookup, and then
 * runs post-construction injection. That injection calls [InjectDependency] methods and fills
 * [InjectDependency] properties and fields that still hold default values. JSON deserialization
 * ends in the same post-construction step, and its serializer settings are resolved like any other
 * dependency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RalveZo.Common.DependencyInjection.CustomInjectables;
using RalveZo.Common.Extensions;
using Newtonsoft.Json;

#nullable disable
namespace RalveZo.Common.DependencyInjection;

public class DependencyInjector {
  public static DependencyInjector Instance { get; } = new DependencyInjector();
  /// <summary>
  /// Keys are exact types, so a lookup for a base type finds nothing that was registered only under
  /// a derived type.
  /// </summary>
  private static Dictionary<Type, object> Registry { get; } = new 
    Dictionary<Type, object>();

  /// <summary>
  /// Consulted in list order, and only after the overrides and the registry miss. The first
  /// function whose tuple has true as its first item supplies the value.
  /// </summary>
  public static List<Func<DependencyInjector, Type, ValueTuple<bool, object>>> CustomDepedancyAquisitionStrategies {
    get;
    private set;
  } = new List<Func<DependencyInjector, Type, ValueTuple<bool, object>>>();

  private DependencyInjector() {
  }

  /// <summary>
  /// Reads pass no overrides. Writes replace any registration for the type.
  /// </summary>
  public object this[Type t] {
    get => this.Get(t);
    set => this.AddSet(t, value);
  }

  public void AddLazy<TGeneral, TInstance>(Func<object[], TInstance> tLazy) where TInstance : TGeneral => this.AddLazy<TGeneral>((Func<object[], TGeneral>) (tmpOverrides => (TGeneral) tLazy(tmpOverrides)));

  public void AddLazy<TGeneral, TInstance>() where TInstance : TGeneral => this.AddLazy<TGeneral>((Func<object[], TGeneral>) (tmpOverrides => (TGeneral) this.DynamicConstruct<TInstance>(tmpOverrides)));

  public void AddLazy<T>() => this.AddLazy<T>((Func<object[], T>) (tmpOverrides => this.DynamicConstruct<T>(tmpOverrides)));

  /// <summary>
  /// Each AddLazy form ends here as a LazyDependency stored in the registry, so its factory runs
  /// again on every lookup rather than once.
  /// </summary>
  public void AddLazy<T>(Func<object[], T> tLazy) => this.AddLazy(typeof (T), (LazyDependency) ((Func<object[], object>) (x => (object) tLazy.Invoke(x))));

  public void AddLazy<T>(Func<T> tLazy) => this.AddLazy(typeof (T), (LazyDependency) ((Func<object>) (() => (object) tLazy.Invoke())));

  public void AddLazy(Type t, LazyDependency tLazy) => this.AddSet(t, (object) tLazy);

  /// <summary>
  /// Registers under both the static type and the runtime type when they differ; for example
  /// AddSet&lt;IFoo&gt;(new Foo()) makes both IFoo and Foo resolve to the same object.
  /// </summary>
  public void AddSet<T>(T tInstance) {
    Type type1 = typeof (T);
    Type type2 = tInstance.GetType();
    this.AddSet(type1, (object) tInstance);
    if (!(type1 != type2))
      return;
    this.AddSet(type2, (object) tInstance);
  }

  public void AddSet(Type tType, object tInstance) {
    // Writes are serialised on the registry, and an existing key is overwritten, so the last
    // registration wins.
    lock (DependencyInjector.Registry) {
      if (DependencyInjector.Registry.ContainsKey(tType))
        DependencyInjector.Registry[tType] = tInstance;
      else
        DependencyInjector.Registry.Add(tType, tInstance);
    }
  }

  public T Get<T>(params object[] tmpOverrides) {
    object obj = this.Get(typeof (T), tmpOverrides);
    // TryGet already runs registered factories; a LazyDependency that still arrives, such as one
    // returned by a custom strategy, is run here with the same overrides.
    return !(obj is LazyDependency lazyDependency) ? (T) obj : (T) lazyDependency.Factory(tmpOverrides);
  }

  public object Get(Type type, params object[] tmpOverrides) {
    object ret;
    // Failure is not reported: an unresolvable type yields null, or a zeroed value for value
    // types.
    this.TryGet(out ret, type, tmpOverrides);
    return ret;
  }

  public bool TryGet(out object ret, Type type, params object[] tmpOverrides) {
    // Overrides win over every other source: the first non-null override assignable to the
    // requested type is returned, e.g. overrides {null, "x", 5} for type object give "x".
    if (tmpOverrides != null && ((IEnumerable<object>) tmpOverrides).Any<object>()) {
      IEnumerable<object> source = ((IEnumerable<object>) tmpOverrides).Where<object>((Func<object, bool>) (x => x != null && type.IsAssignableFrom(x.GetType())));
      if (source.Any<object>())
      {
        ret = !((IEnumerable<object>) source.Skip<object>(1)).Any<object>() ? source.Single<object>() : source.First<object>();
        return true;
      }
    }
    if (DependencyInjector.Registry.TryGetValue(type, out ret))
    {
      // Factories receive this call's overrides, so a lazily built object can use them for its own
      // dependencies.
      if (ret is LazyDependency lazyDependency)
        ret = lazyDependency.Factory(tmpOverrides);
      return true;
    }
    foreach (Func<DependencyInjector, Type, ValueTuple<bool, object>> acquisitionStrategy in DependencyInjector.CustomDepedancyAquisitionStrategies)
    {
      (bool, object) tuple = acquisitionStrategy(this, type);
      if (tuple.Item1)
      {
        ret = tuple.Item2;
        return true;
      }
    }
    // Nothing resolved, so the method returns false with the type's default.
    ret = this.GetDefault(type);
    return false;
  }

  public T DynamicDeserializeJson<T>(string json, params object[] tmpOverrides) => (T) this.DynamicDeserializeJson(json, typeof (T), tmpOverrides);

  public object DynamicDeserializeJson(string json, params object[] tmpOverrides) => this.DynamicDeserializeJson(json, (Type) null, tmpOverrides);

  public T DynamicDeserializeJson<T>(
    string json,
    Type type,
    params object[] tmpOverrides)
  {
    return (T) this.DynamicDeserializeJson(json, type, tmpOverrides);
  }

  public object DynamicDeserializeJson(string json, Type type, params object[] tmpOverrides) {
    object settings;
    // Because the settings are resolved like any dependency, an override or registration of
    // JsonSerializerSettings changes how the JSON is read.
    JsonSerializerSettings serializerSettings = this.TryGet(out settings, typeof (JsonSerializerSettings), tmpOverrides) ? (JsonSerializerSettings) settings : new JsonSerializerSettings();
    object obj = (object) null;
    try {
      // Without a target type the result is whatever JsonConvert builds untyped, and injection
      // then runs on that object.
      obj = type == (Type) null ? JsonConvert.DeserializeObject(json, serializerSettings) : JsonConvert.DeserializeObject(json, type, serializerSettings);
      if (type == (Type) null)
        type = obj.GetType();
      this.RunPostConstructionInjection(ref obj, tmpOverrides);
    }
    catch (Exception ex) {
      throw ex;
    }
    return obj;
  }

  public T DynamicConstruct<T>(params object[] tmpOverrides) => (T) this.DynamicConstruct(typeof (T), tmpOverrides);

  public object DynamicConstruct(Type type, params object[] tmpOverrides) {
    object ret;
    this.TryDynamicConstruct(out ret, type, tmpOverrides);
    return ret;
  }

  public bool TryDynamicConstruct(out object ret, Type type, params object[] tmpOverrides)
  {
    ret = (object) null;
    // IsConcrete decides whether construction is tried at all; a rejected type returns false with
    // null.
    if (!type.IsConcrete())
      return false;
    // Constructors are ordered with [InjectDependency] ones first, then public before non-public,
    // then more parameters first. For example, public (IFoo, IBar), public () and a private
    // attributed (IFoo) are tried as the private one, then (IFoo, IBar), then ().
    foreach (ConstructorInfo ctor in ((IEnumerable<ConstructorInfo>) ((IEnumerable<ConstructorInfo>) type.GetConstructors(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)).OrderByDescending<ConstructorInfo, bool>((Func<ConstructorInfo, bool>) (x => ((IEnumerable<Attribute>) CustomAttributeExtensions.GetCustomAttributes((MemberInfo) x)).Any<Attribute>((Func<Attribute, bool>) (y => y is InjectDependencyAttribute)))).ThenBy<ConstructorInfo, int>((Func<ConstructorInfo, int>) (x => !x.IsPublic ? 1 : 0)).ThenByDescending<ConstructorInfo, int>((Func<ConstructorInfo, int>) (x => x.GetParameters().Length))).ToArray<ConstructorInfo>())
    {
      object constructed;
      // The first constructor whose parameters can all be filled is invoked, and the rest are
      // ignored.
      if (this.TryDynamicConstruct(out constructed, ctor, tmpOverrides))
      {
        ret = constructed;
        break;
      }
    }
    if (ret == null) {
      try {
        // This fallback runs only when no constructor could be filled. If Activator finds no
        // usable parameterless constructor, the MissingMethodException is swallowed and the result
        // stays null.
        ret = Activator.CreateInstance(type);
      }
      catch (MissingMethodException) {
      }
    }
    if (ret != null) {
      // The new object joins the overrides, so its own members asking for its type, or a type it
      // implements, receive the object itself during injection.
      tmpOverrides = EnumerableExtensions.Append<object>(tmpOverrides, new object[] { ret }).ToArray<object>();
      this.RunPostConstructionInjection(ref ret, tmpOverrides);
    }
    return ret != null;
  }

  private bool TryDynamicConstruct(
    out object ret,
    ConstructorInfo ctor,
    params object[] tmpOverrides)
  {
    ParameterInfo[] parameters = ctor.GetParameters();
    object[] values;
    if (this.TryFillParameters(out values, parameters, tmpOverrides))
    {
      ret = ctor.Invoke((object[]) values);
      return true;
    }
    ret = (object) null;
    return false;
  }

  public void PostConstructionInjection<T>(T on, params object[] tmpOverrides) where T : class
  {
    object on1 = (object) on;
    this.RunPostConstructionInjection(ref on1, tmpOverrides);
  }

  private void RunPostConstructionInjection(ref object on, params object[] tmpOverrides) {
    if (on == null)
      return;
    Type type = on.GetType();
    // Marked methods on the type and on each type WithBaseTypes yields are taken declared-only per
    // level and invoked with more parameters first. A method whose parameters cannot be filled is
    // skipped silently, and properties and fields are handled after all methods.
    foreach (MethodInfo method in type.WithBaseTypes().SelectMany<Type, MethodInfo>((Func<Type, IEnumerable<MethodInfo>>) (x => (IEnumerable<MethodInfo>) x.GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public | BindingFlags.DeclaredOnly))).Where<MethodInfo>((Func<MethodInfo, bool>) (x => ((IEnumerable<object>) ((MemberInfo) x).GetCustomAttributes(true)).Any<object>((Func<object, bool>) (a => a is InjectDependencyAttribute)))).OrderByDescending<MethodInfo, int>((Func<MethodInfo, int>) (x => x.GetParameters().Length)).ToArray<MethodInfo>())
      this.TryDynamicInvokeVoid(ref on, method, tmpOverrides);
    foreach (PropertyInfo property in type.WithBaseTypes().SelectMany<Type, PropertyInfo>((Func<Type, IEnumerable<PropertyInfo>>) (x => (IEnumerable<PropertyInfo>) x.GetProperties(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public))).Where<PropertyInfo>((Func<PropertyInfo, bool>) (x => x.CanWrite && ((IEnumerable<object>) ((MemberInfo) x).GetCustomAttributes(true)).Any<object>((Func<object, bool>) (a => a is InjectDependencyAttribute)))).ToArray<PropertyInfo>())
    {
      object value;
      // A property is filled only while it still holds its type's default, so values already set
      // by a constructor or an injected method are kept.
      if (object.Equals(property.GetValue(on), this.GetDefault(property.PropertyType)) && this.TryGet(out value, property.PropertyType, tmpOverrides))
        property.SetValue(on, value);
    }
    foreach (FieldInfo field in type.WithBaseTypes().SelectMany<Type, FieldInfo>((Func<Type, IEnumerable<FieldInfo>>) (x => (IEnumerable<FieldInfo>) x.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Public))).Where<FieldInfo>((Func<FieldInfo, bool>) (x => ((IEnumerable<object>) ((MemberInfo) x).GetCustomAttributes(true)).Any<object>((Func<object, bool>) (a => a is InjectDependencyAttribute)))).ToArray<FieldInfo>())
    {
      object value;
      // Fields follow the same rule as properties: one that already holds a non-default value is
      // left untouched.
      if (object.Equals(field.GetValue(on), this.GetDefault(field.FieldType)) && this.TryGet(out value, field.FieldType, tmpOverrides))
        field.SetValue(on, value);
    }
  }

  public bool TryDynamicInvokeVoid(
    ref object invokeOn,
    MethodInfo methodInfo,
    params object[] tmpOverrides)
  {
    ParameterInfo[] parameters = methodInfo.GetParameters();
    object[] values;
    if (this.TryFillParameters(out values, parameters, tmpOverrides))
    {
      // Any return value of the method is discarded.
      methodInfo.Invoke(invokeOn, (object[]) values);
      return true;
    }
    return false;
  }

  private bool TryFillCustomParameter(out object value, ParameterInfo parameter)
  {
    // Only attributes on the parameter that implement ICustomInjectable are asked, and the first
    // that succeeds supplies the value.
    foreach (ICustomInjectable customInjectable in ((IEnumerable<Attribute>) CustomAttributeExtensions.GetCustomAttributes(parameter)).Where<Attribute>((Func<Attribute, bool>) (x => x is ICustomInjectable)).Cast<ICustomInjectable>())
    {
      if (customInjectable.TryFillCustomParameter(out value, parameter))
        return true;
    }
    value = (object) null;
    return false;
  }

  private bool TryFillParameters(
    out object[] values,
    ParameterInfo[] parameters,
    params object[] tmpOverrides)
  {
    values = new object[((IEnumerable<ParameterInfo>) parameters).Count<ParameterInfo>()];
    for (int index = 0; index < ((IEnumerable<ParameterInfo>) parameters).Count<ParameterInfo>(); ++index)
    {
      object value;
      // Each parameter tries a custom attribute, then TryGet, then its declared default, then the
      // type default if it is optional; if none works, the whole fill fails. For example, (IFoo
      // foo, int retries = 3) fails with IFoo unregistered, and gives [foo, 3] with IFoo
      // registered and nothing resolving int.
      if (this.TryFillCustomParameter(out value, parameters[index]))
        values[index] = value;
      else if (this.TryGet(out value, parameters[index].ParameterType, tmpOverrides))
        values[index] = value;
      else if (parameters[index].HasDefaultValue)
        values[index] = parameters[index].DefaultValue;
      else if (parameters[index].IsOptional)
        values[index] = this.GetDefault(parameters[index].ParameterType);
      else
        return false;
    }
    return true;
  }

  public object GetDefault<T>() => this.GetDefault(typeof (T));

  /// <summary>
  /// Value types get a zeroed instance, e.g. int gives 0 and bool gives false; reference types get
  /// null.
  /// </summary>
  public object GetDefault(Type type) => type.IsValueType ? Activator.CreateInstance(type) : (object) null;
}
