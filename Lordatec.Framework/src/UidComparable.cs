/*
 * Bases equality and hash code on the value returned by UidForEquals. An object is equal only to
 * instances of TComparable whose identifiers are equal.
 */
using Lordatec.Framework;

namespace Lordatec.Framework;

public abstract class UidComparable<TUid, TComparable>
    where TComparable : UidComparable<TUid, TComparable>
{
    protected abstract TUid UidForEquals();

    public override int GetHashCode()
    {
        TUid tag = UidForEquals();

        // A default identifier, such as null or 0, hashes to 0.
        if (!Equals(default(TUid), tag))
            return tag.GetHashCode() * 7;

        return 0;
    }

    public override bool Equals(object obj)
    {
        return obj is TComparable comparable && Equals(UidForEquals(), comparable.UidForEquals());
    }
}
