/*
 * Chooses how a mapping's target is obtained: a factory delegate, a constructor type, either
 * deep-copy variant, or WithTarget. Every choice returns the anonymous configuration that finishes
 * the mapping.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IMappingConfiguration<out TSource, TTarget>
    {
        IAnonymousMappingConfiguration<TSource, TTarget> WithFactory(Func<TSource, TTarget> factory);

        /// <summary>
        /// TCtor must derive from TTarget and have a parameterless constructor.
        /// </summary>
        IAnonymousMappingConfiguration<TSource, TTarget> WithDefaultCtor<TCtor>()
            where TCtor : TTarget, new();

        IAnonymousMappingConfiguration<TSource, TTarget> WithDeepCopy<TDeepCopyTarget>()
            where TDeepCopyTarget : TTarget, new();

        IAnonymousMappingConfiguration<TSource, TTarget> WithDeepCopy(
            Func<TSource, TTarget> factoryMethod);

        IAnonymousMappingConfiguration<TSource, TTarget> WithTarget();
    }
}
