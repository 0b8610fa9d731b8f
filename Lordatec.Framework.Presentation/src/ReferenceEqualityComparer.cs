using System.Runtime.CompilerServices;

namespace Lordatec.Framework.Presentation
{
    /// <summary>
    /// Compares instances by reference, ignoring any Equals and GetHashCode overrides.
    /// </summary>
    public sealed class ReferenceEqualityComparer<T> : IEqualityComparer<T> where T : class
    {
        public static readonly ReferenceEqualityComparer<T> Instance = new();

        private ReferenceEqualityComparer()
        {
        }

        public bool Equals(T? x, T? y) => ReferenceEquals(x, y);

        public int GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
