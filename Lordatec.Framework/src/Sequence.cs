/*
 * Keeps a list that grows on demand. Reading or writing an index past the end, or calling Append,
 * first fills every missing position with a new element from CreateElement, which by default calls
 * the factory.
 */
namespace Lordatec.Framework;

using System.Collections;

/// <summary>
/// Liste von Elementen, die in Abhängigkeit des Index bei Bedarf dynamisch erstellt  werden.
/// </summary>
/// <typeparam name="TElement">Elementtyp</typeparam>
public class Sequence<TElement>: IEnumerable<TElement>
{
    private readonly Func<TElement> _elementFactory;

    protected readonly List<TElement> Elements = new();

    protected Sequence()
    {
        // Subclasses using this constructor must override CreateElement, because the default
        // factory throws NotSupportedException.
        this._elementFactory = () => throw new NotSupportedException();
    }

    public Sequence(Func<TElement> elementFactory)
    {
        Check.ArgumentNotNull(elementFactory, nameof(elementFactory));

        this._elementFactory = elementFactory;
    }

    public IEnumerator<TElement> GetEnumerator()
    {
        return this.Elements.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return this.GetEnumerator();
    }

    public virtual int Count => this.Elements.Count;

    public virtual void Clear()
    {
        this.Elements.Clear();
    }

    public virtual TElement this[int index]
    {
        get
        {
            // With Count 2, reading index 4 creates three elements (2, 3, 4) before returning the
            // last one; a negative index adds nothing and the list indexer throws.
            this.EnsureSize(index + 1);

            return this.Elements[index];
        }
        set
        {
            // The setter also creates the gap elements first, then overwrites the one at index.
            this.EnsureSize(index + 1);

            this.Elements[index] = value;
        }
    }

    public virtual TElement Append()
    {
        this.EnsureSize(this.Elements.Count + 1);

        return this.Elements[^1];
    }

    protected virtual TElement CreateElement()
    {
        Check.State(this._elementFactory != null, "Override CreateElement or pass a factory function to the constructor");

        return this._elementFactory() ;
    }

    private void EnsureSize(int size)
    {
        for (var index = this.Elements.Count; index < size; index += 1)
        {
            this.Elements.Add(this.CreateElement());
        }
    }
}
