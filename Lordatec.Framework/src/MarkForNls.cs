/*
 * Returns the given text unchanged through an indexer on one shared instance.
 */
namespace Lordatec.Framework
{
    public sealed class MarkForNls
    {
        static public readonly MarkForNls Nls = new MarkForNls();
        private MarkForNls() {}

        public string this[ string text ] => text;
    }
}
