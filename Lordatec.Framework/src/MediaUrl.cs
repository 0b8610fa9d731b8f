/*
 * Identifies a medium by collection id, medium path and contract assembly name, and converts it to
 * and from the text "collection/medium @ assembly". CreateUrl takes the collection id and assembly
 * name from a collection type and joins the medium parts with "/". Equality and hashing both
 * compare the three strings ordinally, so instances can serve as dictionary keys.
 */
using System;

namespace Lordatec.Framework
{
    [Immutable]
    public sealed class MediaUrl : IEquatable<MediaUrl>
    {
        public const string PathSeparator = "/";
        public const char PathSeparatorChar = '/';

        public MediaUrl( string collection, string medium, string contractAssembly )
        {
            Collection = collection;
            Medium = medium;
            ContractAssembly = contractAssembly;
        }

        public static MediaUrl CreateUrl<TCollection>( params string[] mediumParts )
            where TCollection : MediaCollectionId
        {
            var collectionType = typeof( TCollection );
            // Uses the type name with "Media" replaced by "s" and the simple assembly name, the
            // same values MediaCollectionId exposes as Id and ContractAssembly.
            return new MediaUrl( MediaCollectionId.BuildIdFromType( collectionType ), CreateMediumIdFromParts( mediumParts ),
                                 collectionType.Assembly.GetFullNameWithoutVersion() );
        }

        public static string CreateMediumIdFromParts( params string[] mediumParts )
        {
            // With no parts the medium is empty, and a null part becomes an empty segment, so
            // ("a", null, "b") gives "a//b".
            return String.Join( PathSeparator, mediumParts );
        }

        public string Medium { get; }

        public string Collection { get; }

        public string ContractAssembly { get; }

        public override string ToString()
        {
            return $"{Collection}{PathSeparator}{Medium} @ {ContractAssembly}";
        }

        /// <summary>
        /// Splits at the first "/" and the first " @ ", so "Scans/a/b @ Contracts" gives collection
        /// "Scans", medium "a/b" and assembly "Contracts". If " @ " comes before any "/", the
        /// medium length is negative and Substring throws.
        /// </summary>
        public static MediaUrl FromString( string mediaUrlString )
        {
            if( string.IsNullOrEmpty( mediaUrlString ) || !mediaUrlString.Contains( PathSeparator ) || !mediaUrlString.Contains( " @ " ) )
                throw new ArgumentException( $"Not a valid {nameof( mediaUrlString )}", nameof( mediaUrlString ) );

            var delimiter = mediaUrlString.IndexOf( PathSeparatorChar );
            var delimiter2 = mediaUrlString.IndexOf( " @ ", StringComparison.Ordinal );

            var collection = mediaUrlString.Substring( 0, delimiter );
            var medium = mediaUrlString.Substring( delimiter + 1, delimiter2 - ( delimiter + 1 ) );
            // Skips the three characters of " @ ".
            var assembly = mediaUrlString.Substring( delimiter2 + 3 );

            return new MediaUrl( collection, medium, assembly );
        }

        public override bool Equals( object obj )
        {
            if( ReferenceEquals( null, obj ) )
                return false;
            if( ReferenceEquals( this, obj ) )
                return true;
            return obj is MediaUrl && Equals( (MediaUrl)obj );
        }

        public bool Equals( MediaUrl other )
        {
            if( ReferenceEquals( null, other ) )
                return false;
            if( ReferenceEquals( this, other ) )
                return true;
            return String.Equals( ContractAssembly, other.ContractAssembly ) &&
                   String.Equals( Collection, other.Collection ) &&
                   String.Equals( Medium, other.Medium );
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the three ordinal hashes by multiplying by 397 and XOR-ing, with unchecked
                // letting the product wrap. It uses the same fields as Equals, so equal URLs get
                // equal hashes.
                var hashCode = StringComparer.Ordinal.GetHashCode( ContractAssembly );
                hashCode = ( hashCode * 397 ) ^ StringComparer.Ordinal.GetHashCode( Collection );
                hashCode = ( hashCode * 397 ) ^ StringComparer.Ordinal.GetHashCode( Medium );
                return hashCode;
            }
        }

        public static bool operator ==( MediaUrl left, MediaUrl right )
        {
            // object.Equals returns true for two nulls and false for one null, and otherwise calls
            // the overridden Equals.
            return Equals( left, right );
        }

        public static bool operator !=( MediaUrl left, MediaUrl right )
        {
            return !Equals( left, right );
        }
    }
}
