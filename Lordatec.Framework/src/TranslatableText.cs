/*
 * Stores a message with its translation context and format arguments, and renders the untranslated
 * message through string.Format only when arguments are present.
 */
using System.Linq;

namespace Lordatec.Framework
{
    [Immutable]
    public class TranslatableText : ITranslatableText
    {
        public TranslatableText( string nlsContext, string nlsMessage, params object[] nlsParameters )
        {
            NlsContext = nlsContext;
            NlsMessage = nlsMessage;
            NlsParameters = nlsParameters;
        }

        public string NlsContext { get; }

        public string NlsMessage { get; }

        public object[] NlsParameters { get; }

        public static TranslatableText Create<TContext>( string nlsMessage, params object[] nlsParameters )
        {
            return new TranslatableText( typeof(TContext).FullName, nlsMessage, nlsParameters );
        }

        public override string ToString()
        {
            try
            {
                // With no arguments the message is returned as is, so literal braces in it need no
                // escaping. A FormatException is rethrown with the format string and the argument
                // count added to its message.
                if( NlsParameters.Any() )
                    return string.Format(NlsMessage, NlsParameters);

                return NlsMessage;
            }
            catch (System.FormatException e)
            {
                throw new System.FormatException($"{e.Message} Format = \"{NlsMessage}\" {NlsParameters.Length} params");
            }
        }
    }
}
