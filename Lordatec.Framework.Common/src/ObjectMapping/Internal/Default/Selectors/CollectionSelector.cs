namespace Lordatec.Framework.Common.ObjectMapping.Internal.Default.Selectors;

using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Lordatec.Framework.Common.ObjectMapping.Internal.Extensions;

/// <summary>
/// Chooses element-by-element convert and populate operations between enumerables and generic lists
/// or collections; array sources and targets are left to other selectors.
/// </summary>
public class CollectionSelector: ISelectConvertOperation, ISelectMappingOperation, ISelectPopulateOperation
{
    Selection<ConvertOperation>? ISelectConvertOperation.Select(Type sourceType, Type targetType)
    {
        //if we convert to or from an array we can not use this type!
        if (sourceType.IsArray || targetType.IsArray)
            return null;

        // if source is not an IEnumerable or target is not an IList: no need to select this type
        if (!typeof(IEnumerable).IsAssignableFrom(sourceType) || !targetType.IsGenericIList())
            return null;

        //create a delegate that can convert between the corresponding types
        var innerType = targetType.GetGenericIListElementType();

        // GetMethod finds ConvertCollection by name, so it must stay public and keep this name, or
        // the lookup fails at runtime.
        var collectionConverter = GetType().GetMethod("ConvertCollection")!.MakeGenericMethod(innerType);

        return new Selection<ConvertOperation>(
            (ConvertOperation)Delegate.CreateDelegate(typeof(ConvertOperation), this, collectionConverter),
            ExactTypesUsed.None);
    }

    public object ConvertCollection<TInner>(object source)
    {
        // Always builds a new List<TInner> with each element converted separately; an empty source
        // yields an empty list.
        return ((IEnumerable)source).Cast<object>().Select(sourceElement => sourceElement.ConvertTo<TInner>()).ToList();
    }

    Selection<PopulateOperation>? ISelectPopulateOperation.Select(Type sourceType, Type targetType)
    {
        // if we map to or from an array: use no populate
        if (sourceType.IsArray || targetType.IsArray)
            return null;

        // if source is not an IEnumerable or target is not an IEnumerable: no need to select this type
        if (!typeof(IEnumerable).IsAssignableFrom(sourceType) || !typeof(IEnumerable).IsAssignableFrom(targetType))
            return null;

        // if the target does not provide an ICollection<> interface, we can not work with it
        if (!targetType.ProvidesGenericCollectionInterface())
            return null;

        // get inner type of ICollection<> interface that an target must provide for us to work
        var innerType = targetType.GetGenericCollectionInnerType();
        // Rejects targets that are not assignable to ICollection<> of the found inner type, so the
        // cast in the populate method holds.
        if (!typeof(ICollection<>).MakeGenericType(innerType).IsAssignableFrom(targetType))
            return null;

        if (targetType.IsImmutableType())
        {
            var populateImmutableMethod = GetType().GetMethod("PopulateImmutableCollection")!.MakeGenericMethod(innerType);
            return new Selection<PopulateOperation>((PopulateOperation)Delegate.CreateDelegate(typeof(PopulateOperation), this, populateImmutableMethod), ExactTypesUsed.None);
        }
        else
        {
            var populateMethod = GetType().GetMethod("PopulateImmutableCollection")!.MakeGenericMethod(innerType);
            return new Selection<PopulateOperation>((PopulateOperation)Delegate.CreateDelegate(typeof(PopulateOperation), this, populateMethod), ExactTypesUsed.None);
        }
    }

    /// <summary>
    /// Replaces the target's contents with the converted source elements; a read-only target is
    /// left untouched and no error is raised.
    /// </summary>
    public void PopulateImmutableCollection<TInner>(object source, object target)
    {
        var sourceList = (IEnumerable)source;
        var targetList = (ICollection<TInner>)target;

        if (targetList.IsReadOnly)
            return;

        // Clearing first makes the target equal to the source instead of having the source
        // appended to it.
        targetList.Clear();
        foreach (var element in sourceList.Cast<object>().Select(sourceElement => sourceElement.ConvertTo<TInner>()))
            targetList.Add(element);
    }
}
