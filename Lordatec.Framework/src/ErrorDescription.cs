/*
 * Represents an error as translatable text, puts a fixed fallback in place of a null message, and
 * offers a factory that uses the context type's full name as the context.
 */
namespace Lordatec.Framework
{
    [Immutable]
    public class ErrorDescription : TranslatableText, IDescribeError
    {
        public ErrorDescription( string nlsContext, string nlsMessage, params object[] nlsParameters )
            : base( nlsContext, nlsMessage ?? MarkForNls.Nls[ "Empty error message!" ], nlsParameters ) {}

        public static ErrorDescription For<TContext>( string message, params object[] parameters )
        {
            return new ErrorDescription( typeof( TContext ).FullName, message, parameters );
        }
    }
}
