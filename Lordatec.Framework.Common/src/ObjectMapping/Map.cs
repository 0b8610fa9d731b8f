using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Lordatec.Framework.Common.ObjectMapping;

public static class Map
{
  static IMapObjects? _mapper;
  static Func<IMapObjects>? _resolveObjectMapper;

  /// <summary>
  /// Setting a new resolver drops the cached mapper, so the next use resolves it again.
  /// </summary>
  public static Func<IMapObjects>? ResolveObjectMapper
  {
    private get => _resolveObjectMapper;
    set
    {
      _resolveObjectMapper = value;
      _mapper = null;
    }
  }

  /// <summary>
  /// Resolves the mapper lazily on first use and caches it; with no resolver set, every call
  /// throws.
  /// </summary>
  static IMapObjects StaticMapper
  {
    get
    {
      if (_mapper == null)
      {
        Check.State(ResolveObjectMapper != null, "ResolveObjectMapper has not been set");
        _mapper = ResolveObjectMapper!();
      }
      return _mapper;
    }
  }

  /// <summary>
  /// Converts the <see cref="source"/> object to an instance of <see cref="TTarget"/>.
  /// </summary>
  /// <param name="source">The object to convert.</param>
  /// <param name="options">Provides options that will be used for the mapping.</param>
  /// <typeparam name="TTarget">The type to which should be converted.</typeparam>
  public static TTarget ConvertTo<TTarget, TSource>(this TSource source, MappingOptions? options = null) where TSource : class => (TTarget)((IConvertObjects)StaticMapper).Convert(source, typeof(TTarget), options);

  public static TTarget ConvertTo<TTarget>(this object source, MappingOptions? options = null) => (TTarget)((IConvertObjects)StaticMapper).Convert(source, typeof(TTarget), options);

  /// <summary>
  /// Converts the <see cref="source"/> object to an instance of <see cref="targetType"/>.
  /// </summary>
  /// <param name="source">The object to convert.</param>
  /// <param name="targetType">The type to which should be converted.</param>
  /// <param name="options">Provides options that will be used for the mapping.</param>
  [return: NotNullIfNotNull("source")]
  public static object? ConvertTo(this object? source, Type targetType, MappingOptions? options = null) => ((IConvertObjects)StaticMapper).Convert(source, targetType, options);

  /// <summary>
  /// Checks whether the mapper object has been configured to map from the
  /// specified <see cref="sourceType"/> to the specified <see cref="targetType"/>.
  /// </summary>
  /// <param name="sourceType">The source type.</param>
  /// <param name="targetType">The target type.</param>
  public static bool HasConversionTo(this Type sourceType, Type targetType) => StaticMapper.HasConversion(sourceType, targetType);

  /// <summary>
  /// Clones the <see cref="toCopy"/> object by converting it to the specified mapper.
  /// </summary>
  /// <param name="toCopy">The object to copy.</param>
  [return: NotNullIfNotNull("toCopy")]
  public static T? DeepCopy<T>(this T? toCopy) where T : class
  {
    if (toCopy == null)
      return null;

    // Converting to the object's own runtime type yields the copy, so subtypes keep their type.
    var obj = ((IConvertObjects)StaticMapper).Convert(toCopy, toCopy.GetType());
    Check.State(obj is not null, "DeepCopy produced null from non-null source!");
    return (T) obj!;
  }

  /// <summary>
  /// Populates the specified preexisting <see cref="target"/> object with values from the specified
  /// <see cref="source"/> object. NOTE: Does nothing if the <see cref="source"/> object is <c>null.</c>.
  ///
  /// This overload requires a populate method that indicates the source and target types explicitly because
  /// the method does NOT consider polymorphism (i.e. it doesn't call .GetType() on the objects).
  ///
  /// WARNING:
  /// This method doesn't override settings that have already been set, which is slightly different than the
  /// first-level member population of <see cref="Populate{TTarget, TSource}(TSource, TTarget, MappingOptions)"/>!
  /// </summary>
  /// <param name="source">The source object.</param>
  /// <param name="target">The target object.</param>
  /// <param name="options">Optional options for mapping.</param>
  public static TTarget PopulateWithoutPolymorphism<TTarget, TSource>(this TSource source, TTarget target, MappingOptions? options = null) where TTarget : class where TSource : class
  {
    ((IPopulateObjects)StaticMapper).Populate(source, target, typeof(TSource), typeof(TTarget), options);
    return target;
  }

  /// <summary>
  /// Populates the specified preexisting <see cref="target"/> object with values from the specified
  /// <see cref="source"/> object.
  /// </summary>
  /// <param name="source">The source object.</param>
  /// <param name="target">The target object.</param>
  /// <param name="options">Optional options for mapping.</param>
  public static void Populate<TTarget, TSource>(this TSource? source, TTarget target, MappingOptions? options = null) where TTarget : class where TSource : class
  {
    Check.ArgumentNotNull(target, nameof(target));
    // A null source leaves the target untouched.
    if (source == null)
      return;

    ((IPopulateObjects)StaticMapper).Populate(source, target, source.GetType(), target.GetType(), options);
  }

  /// <summary>
  /// No null check on target: a null target with a non-null source fails on target.GetType().
  /// </summary>
  public static void PopulateX<TTarget, TSource>(this TSource? source, TTarget? target, MappingOptions? options = null)
  {
    if (source == null)
      return;

    ((IPopulateObjects)StaticMapper).Populate(source, target, source.GetType(), target.GetType(), options);
  }

  /// <summary>
  /// Syntactic sugar for <see cref="Populate{TTarget, TSource}"/>
  /// </summary>
  /// <param name="target">The preexisting target object.</param>
  /// <param name="source">The source objet.</param>
  /// <param name="options">Optional mapping options.</param>
  public static TTarget PopulateFrom<TTarget, TSource>(this TTarget target, TSource? source, MappingOptions? options = null) where TTarget : class where TSource : class
  {
    Check.ArgumentNotNull(target, nameof(target));

    if (source == null)
      return target;

    ((IPopulateObjects)StaticMapper).Populate(source, target, source.GetType(), target.GetType(), options);
    return target;
  }

  /// <summary>
  /// Selects and converts all objects of the <see cref="source"/> from <see cref="TSource"/> to <see cref="TTarget"/>.
  /// </summary>
  /// <typeparam name="TTarget">Type to which the elements should be converted.</typeparam>
  /// <typeparam name="TSource">Type from which the elements should be converted.</typeparam>
  public static IEnumerable<TTarget> SelectConverted<TTarget, TSource>(this IEnumerable<TSource> source)
  {
    Check.ArgumentNotNull(source, nameof(source));
    var targetType = typeof(TTarget);
    // Elements convert lazily, once per enumeration; the null-forgiving cast lets a null result
    // pass through.
    return source.Select(o => ((IConvertObjects)StaticMapper).Convert(o, targetType)!).Cast<TTarget>();
  }

  /// <summary>
  /// Selects and converts all objects of the <see cref="source"/> to the specified targetType.
  /// </summary>
  /// <typeparam name="TTarget">Type to which the elements should be converted.</typeparam>
  public static IEnumerable<TTarget> SelectConverted<TTarget>(this IEnumerable<object> source)
  {
    Check.ArgumentNotNull(source, nameof(source));
    return source.Select(o => ((IConvertObjects)StaticMapper).Convert(o, typeof(TTarget))!).Cast<TTarget>();
  }

  public static TSource ProxyTo<TSource>(this TSource source, Type proxyType) where TSource : class
  {
    // A null source returns null instead of calling the mapper.
    if (source is not null)
      return (TSource)StaticMapper.ProxyTo(source, proxyType);
    return null!;
  }
}
