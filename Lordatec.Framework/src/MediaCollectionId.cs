using System;

namespace Lordatec.Framework
{
    public abstract class MediaCollectionId
    {
        public string ContractAssembly => GetType().Assembly.GetFullNameWithoutVersion();

        public string Id => BuildIdFromType( GetType() );

        /// <summary>
        ///     Build id from type name where 'Media' is replaced by 's'.
        /// </summary>
        public static string BuildIdFromType( Type type )
        {
            // Rejects any type not derived from MediaCollectionId before its name is used.
            Check.Argument( typeof( MediaCollectionId ).IsAssignableFrom( type ), "Type is not a {0}", nameof( MediaCollectionId ) );

            // Every occurrence is replaced, e.g. a type named ImageMediaCollection gives
            // ImagesCollection.
            return type.Name.Replace( "Media", "s" );
        }
    }
}
