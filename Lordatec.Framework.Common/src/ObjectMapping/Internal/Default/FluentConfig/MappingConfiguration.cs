/*
 * A fluent chain of readonly structs collects the settings for one mapping from TSource to
 * TTarget. MappingConfiguration starts the chain, Map and To fix the two types, and a With* method
 * picks the creator delegate that builds a new target from a source. The mapping is handed to
 * AnonymousSelector.AddMapping only when Do, Populate or PopulateAndDo is called; the steps before
 * that only carry values. The same AnonymousSelector is passed along every step. Each finished
 * mapping is a MappingOperation made of two delegates: one fills a target it is given, and one
 * builds its own target from the source alone.
 */
using System;
using Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.FluentConfig;

public readonly struct MappingConfiguration : IMappingConfiguration
{
    public MappingConfiguration(AnonymousSelector anonymousSelector)
    {
        AnonymousSelector = anonymousSelector;
    }

    private AnonymousSelector AnonymousSelector { get; }

    public IMappingConfiguration<TSource> Map<TSource>()
    {
        return new MappingConfiguration<TSource>(AnonymousSelector);
    }

    public IMappingConfiguration<TSource, TTarget> Map<TSource, TTarget>()
    {
        return new MappingConfiguration<TSource, TTarget>(AnonymousSelector);
    }
}

internal readonly struct MappingConfiguration<TSource> : IMappingConfiguration<TSource>
{
    internal MappingConfiguration(AnonymousSelector anonymousSelector)
    {
        AnonymousSelector = anonymousSelector;
    }

    private AnonymousSelector AnonymousSelector { get; }

    public IMappingConfiguration<TSource, TTarget> To<TTarget>()
    {
        return new MappingConfiguration<TSource, TTarget>(AnonymousSelector);
    }
}

internal readonly struct MappingConfiguration<TSource, TTarget> : IMappingConfiguration<TSource, TTarget>
{
    internal MappingConfiguration(AnonymousSelector anonymousSelector)
    {
        AnonymousSelector = anonymousSelector;
    }

    private AnonymousSelector AnonymousSelector { get; }

    public IAnonymousMappingConfiguration<TSource, TTarget> WithFactory(Func<TSource, TTarget> factory)
    {
        Check.ArgumentNotNull(factory, nameof(factory));

        return new AnonymousMappingConfiguration<TSource, TTarget>(AnonymousSelector, factory);
    }

    public IAnonymousMappingConfiguration<TSource, TTarget> WithTarget()
    {
        // The creator throws whenever it runs. Only the source-only delegate built by Do, Populate
        // or PopulateAndDo calls it, so a mapping built this way works only when a target is
        // supplied.
        return new AnonymousMappingConfiguration<TSource, TTarget>(AnonymousSelector, s =>
            throw new InvalidOperationException(
                $"Conversion from {typeof(TSource).FullName} to {typeof(TTarget).FullName} not supported"));
    }

    public IAnonymousMappingConfiguration<TSource, TTarget> WithDefaultCtor<TCtor>() where TCtor : TTarget, new()
    {
        // The source is ignored. Every call builds a fresh TCtor, which the constraint makes
        // assignable to TTarget.
        return new AnonymousMappingConfiguration<TSource, TTarget>(AnonymousSelector, _ => new TCtor());
    }

    public IAnonymousMappingConfiguration<TSource, TTarget> WithDeepCopy<TDeepCopyTarget>() where TDeepCopyTarget : TTarget, new()
    {
        // The converted value is cast through object before it becomes a TTarget.
        return new AnonymousMappingConfiguration<TSource, TTarget>(AnonymousSelector,
            s => (TTarget)(object)DeepCopySelector.Convert<TDeepCopyTarget>(s));
    }

    public IAnonymousMappingConfiguration<TSource, TTarget> WithDeepCopy(Func<TSource, TTarget> factoryMethod)
    {
        Check.ArgumentNotNull(factoryMethod, nameof(factoryMethod));
        return new AnonymousMappingConfiguration<TSource, TTarget>(AnonymousSelector, s =>
        {
            var converted = factoryMethod(s);
            // A null from the factory is returned as it is, and the deep-copy populate step is
            // skipped.
            if (converted == null) return converted;

            DeepCopySelector.Populate(s, converted);
            return converted;
        });
    }
}

internal readonly struct AnonymousMappingConfiguration<TSource, TTarget> : IAnonymousMappingConfiguration<TSource, TTarget>
{
    /// <summary>
    /// Builds a new target from a source. Only the source-only delegate of each MappingOperation
    /// uses it.
    /// </summary>
    private readonly Func<TSource, TTarget> _creator;

    internal AnonymousMappingConfiguration(AnonymousSelector anonymousSelector, Func<TSource, TTarget> creator)
    {
        AnonymousSelector = anonymousSelector;
        _creator = creator;
    }

    private AnonymousSelector AnonymousSelector { get; }

    public void Do(Func<TSource, TTarget, TTarget> map)
    {
        Check.ArgumentNotNull(map, nameof(map));

        // Lambdas inside a struct cannot capture this, so the field is copied into a local that
        // the closure can capture.
        var tmpCreator = _creator;
        // When a target is given, a null target comes back unchanged and map is not called. When
        // no target is given, the creator's result goes straight to map, with no null check on
        // this path.
        AnonymousSelector.AddMapping<TSource, TTarget>(new Extensions.MappingOperation(
            (s, t) => t == null ? t : map((TSource)s, (TTarget)t),
            s => map((TSource)s, tmpCreator((TSource)s))));
    }

    public void Populate()
    {
        var tmpCreator = _creator;
        AnonymousSelector.AddMapping<TSource, TTarget>(new Extensions.MappingOperation(
            (s, t) =>
            {
                // A null target is returned without populating.
                if (t == null) return t;

                DeepCopySelector.Populate(s, t);
                return t;
            },
            s =>
            {
                var converted = tmpCreator((TSource)s);
                // A null from the creator skips populating. For example, with WithFactory(s =>
                // null) this delegate returns null.
                if (converted == null) return converted;

                DeepCopySelector.Populate(s, converted);
                return converted;
            }));
    }

    public void PopulateAndDo(Func<TSource, TTarget, TTarget> map)
    {
        Check.ArgumentNotNull(map, nameof(map));

        var tmpCreator = _creator;
        AnonymousSelector.AddMapping<TSource, TTarget>(new Extensions.MappingOperation(
            (s, t) =>
            {
                var source = (TSource)s;
                var target = (TTarget)t;

                // A null target is returned before both the populate step and map run.
                if (target == null) return target;

                // Populate runs before map, so map sees the copied values and can overwrite them.
                DeepCopySelector.Populate(source, target);

                return map(source, target);
            },
            s =>
            {
                var source = (TSource)s;
                var converted = tmpCreator(source);
                // A null created target is returned without calling Populate or map.
                if (converted == null) return converted;

                DeepCopySelector.Populate(source, converted);
                return map(source, converted);
            }));
    }
}
