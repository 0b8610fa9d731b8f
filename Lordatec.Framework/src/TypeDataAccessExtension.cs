namespace Lordatec.Framework;

public static class TypeDataAccessExtension
{
    /// <summary>
    /// Versucht, innerhalb eines <see cref="ITypedDataAccess"/>-Objekts auf die
    /// zugrundeliegende <see cref="IData"/>-Struktur zuzugreifen.
    /// </summary>
    /// <param name="dataAccess">Datenzugriff.</param>
    /// <returns>Das zugrundeliegende <see cref="IData"/>-Objekt oder <see langword="null"/>.</returns>
    /// <exception cref="ArgumentNullException">Das Argument <paramref name="dataAccess"/> ist <see langword="null"/>.</exception>
    public static IData RevealData(this ITypedDataAccess dataAccess)
    {
        Check.ArgumentNotNull(dataAccess, nameof(dataAccess));

        return (dataAccess as IRevealData)?.RevealData();
    }
}
