/*
 * Exception whose text comes from an ErrorDescription. Message formats the description's
 * NlsMessage with its NlsParameters, while the ITranslatableText members expose context, message
 * and parameters separately.
 */
using System;
using System.Linq;
using Lordatec.Framework;
using Lordatec.Framework.Attributes;

namespace Lordatec.Framework;

public class TranslatableException : Exception, ITranslatableText
{
    /// <summary>
    /// The base Exception is constructed without a message, so all text comes from the overridden
    /// Message.
    /// </summary>
    protected TranslatableException(string context,
                                    string message,
                                    params object[] parameters)
    {
        ErrorDescription = new ErrorDescription(context, message, parameters);
    }

    protected TranslatableException(ErrorDescription errorDescription)
    {
        ErrorDescription = errorDescription;
    }

    /// <summary>
    /// The constructors are protected, so this is the public way to create a plain instance from a
    /// description.
    /// </summary>
    public static TranslatableException FromErrorDescription(ErrorDescription errorDescription)
    {
        return new TranslatableException(errorDescription);
    }

    public override string Message
    {
        get
        {
            try
            {
                // string.Format is used only when there are parameters, so a message with literal
                // braces and no parameters is returned unchanged. A format error is rethrown with
                // the format string and parameter count added.
                ITranslatableText instance = ErrorDescription;
                if (instance != null)
                    return instance.NlsParameters.Any() ? string.Format(instance.NlsMessage, instance.NlsParameters) : instance.NlsMessage;

                return ErrorDescription.ToString();
            }
            catch (FormatException fe)
            {
                //This is here to help find formatting problems. Make sure that the NlsMessage is formatted correctly.
                throw new FormatException($"{fe.Message} Format = \"{ErrorDescription.NlsMessage}\" {ErrorDescription.NlsParameters.Length} params");
            }
        }
    }

    public ErrorDescription ErrorDescription { get; }

    public string NlsContext => ErrorDescription is ITranslatableText text ? text.NlsContext : string.Empty;

    public string NlsMessage => ErrorDescription is ITranslatableText text ? text.NlsMessage : ErrorDescription.ToString();

    public object[] NlsParameters => ErrorDescription.NlsParameters;
}
