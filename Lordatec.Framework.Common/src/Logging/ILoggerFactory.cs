/*
 * Creates loggers either for a given type or for a name.
 */
using System;

namespace Lordatec.Framework.Common.Logging
{
    public interface ILoggerFactory
    {
        ILogger Create(Type type);
        ILogger Create(string name);
    }
}
