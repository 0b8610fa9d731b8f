/*
 * Holds one process-wide Castle ProxyGenerator shared by all callers.
 */
using Castle.DynamicProxy;

namespace Lordatec.Framework.Common
{
    public static class DynamicProxy
    {
        public static readonly ProxyGenerator Generator = new ProxyGenerator();
    }
}
