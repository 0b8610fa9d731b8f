using System.Diagnostics.CodeAnalysis;

namespace Lordatec.Framework.Presentation.Razor;

/// <summary>
/// Helper for building CSS class names for an element.<br/>
/// This struct be passed on the stack without copying because it is just a reference type in disguise.
/// </summary>
public struct ClassBuilder
{
    /// <summary>
    /// This is null only for a default-constructed builder, and every member dereferences it, so
    /// builders must come from Create. Copies of the struct share this set, so calling a method on
    /// any copy changes all of them.
    /// </summary>
    private HashSet<string>? _classNames;

    /// <summary>
    /// Creates a class builder.
    /// </summary>
    /// <returns></returns>
    public static ClassBuilder Create()
    {
        return new ClassBuilder { _classNames = [] };
    }

    /// <summary>
    /// Adds a class (can be seen as method chaining).
    /// </summary>
    /// <param name="className"></param>
    /// <returns></returns>
    public ClassBuilder Set(string? className)
    {
        if (!string.IsNullOrWhiteSpace(className))
        {
            // The set drops duplicates, so setting the same class twice renders it once.
            _classNames!.Add(className);
        }

        return this;
    }

    /// <summary>
    /// Conditionally sets a class name.
    /// </summary>
    /// <param name="className">The class name to set.</param>
    /// <param name="doAdd">The condition.</param>
    /// <returns></returns>
    public ClassBuilder SetIf(string? className, bool doAdd)
    {
        if (!doAdd)
        {
            return this;
        }

        if (string.IsNullOrWhiteSpace(className))
        {
            return this;
        }

        _classNames!.Add(className);
        return this;
    }

    /// <summary>
    /// Adds a space separated list of classes.
    /// </summary>
    /// <param name="classNames">The class names where the classes are separated by a single space.</param>
    /// <returns></returns>
    public ClassBuilder SetMany(string? classNames)
    {
        if (!string.IsNullOrWhiteSpace(classNames))
        {
            // Split() with no arguments splits on every whitespace character, not only single
            // spaces.
            _classNames!.UnionWith(classNames.Split());
        }

        return this;
    }

    /// <summary>
    /// Adds a list of classes.
    /// </summary>
    /// <param name="classNames">The class names to add..</param>
    /// <returns></returns>
    public ClassBuilder SetMany(IEnumerable<string> classNames)
    {
        _classNames!.UnionWith(classNames);
        return this;
    }

    /// <summary>
    /// Builds a string containing the class names of the element.
    /// </summary>
    /// <returns>Space separated class names or null if no classes are set.</returns>
    public override string? ToString()
    {
        // HashSet gives no ordering guarantee, so the output may not follow insertion order. An
        // empty set yields null, and Blazor then omits the attribute.
        return _classNames!.Count > 0
            ? string.Join(' ', _classNames)
            : null;
    }
}
