/*
 * Formats unsigned integers either with the integer format and IFormatProvider of an
 * IProvideStringFormat or with the invariant culture.
 */
using System;
using System.Globalization;

namespace Lordatec.Framework
{
    public static class UIntExtension
    {
        public static string ToString( this ulong value, IProvideStringFormat formatProvider )
        {
            Check.ArgumentNotNull( formatProvider, nameof( formatProvider ) );

            // Chooses one of four paths: with no format and no provider it uses the current
            // culture, and a provider alone is used by itself. A format such as "N0" without a
            // provider is applied in the current culture, and a format with a provider uses both.
            // An empty format counts as none.
            return String.IsNullOrEmpty( formatProvider.IntegerFormat )
                ? (formatProvider.FormatProvider == null ?
                       Convert.ToString( value ) :
                       Convert.ToString( value, formatProvider.FormatProvider ))
                : (formatProvider.FormatProvider == null ?
                       value.ToString( formatProvider.IntegerFormat ) :
                       value.ToString( formatProvider.IntegerFormat, formatProvider.FormatProvider ));
        }

        public static string ToInvariantString( this ulong value )
        {
            // The invariant culture keeps the output free of culture-specific characters, so 1234
            // is always "1234".
            return value.ToString( CultureInfo.InvariantCulture );
        }

        public static string ToInvariantString( this uint value )
        {
            return value.ToString( CultureInfo.InvariantCulture );
        }

        public static string ToInvariantString( this ushort value )
        {
            return value.ToString( CultureInfo.InvariantCulture );
        }
    }
}
