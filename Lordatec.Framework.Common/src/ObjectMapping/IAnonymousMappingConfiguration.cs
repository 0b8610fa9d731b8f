/*
 * Last fluent mapping step: populate the target, run a custom delegate that gets source and target
 * and returns the target, or both.
 */
using System;

namespace Lordatec.Framework.Common.ObjectMapping
{
    public interface IAnonymousMappingConfiguration<out TSource, TTarget>
    {
        void PopulateAndDo(Func<TSource, TTarget, TTarget> map);

        void Do(Func<TSource, TTarget, TTarget> map);

        void Populate();
    }
}
