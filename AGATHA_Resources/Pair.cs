using System.Collections.Generic;

namespace AGATHA_Resources
{
    /// <summary>
    /// Two values, the second replaceable. Two pairs are equal when both their items are, so a
    /// list selector finds a listed pair from an equal one.
    /// </summary>
    public class Pair<T1, T2>
    {
        /// <summary>
        /// Initializes a pair of the given items.
        /// </summary>
        public Pair(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        /// <summary>
        /// Gets the first item.
        /// </summary>
        public T1 Item1 { get; }

        /// <summary>
        /// Gets or sets the second item.
        /// </summary>
        public T2 Item2 { get; set; }

        /// <summary>
        /// Gets whether the other object is a pair with equal items.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Pair<T1, T2> other &&
                   EqualityComparer<T1>.Default.Equals(Item1, other.Item1) &&
                   EqualityComparer<T2>.Default.Equals(Item2, other.Item2);
        }

        /// <summary>
        /// Gets a hash of the first item, which is never replaced.
        /// </summary>
        public override int GetHashCode()
        {
            return Item1 == null ? 0 : EqualityComparer<T1>.Default.GetHashCode(Item1);
        }
    }
}
