using System;
using System.Collections.Generic;

namespace Galvaza.Shared.Bag;

/// <summary>
/// Provides extension methods for working with sequences to create bags or
/// otherwise iterate through them in a random fashion.
/// </summary>
public static class BagEnumerableExtensions
{
    extension<T>(IEnumerable<T> source)
    {
        /// <summary>
        /// Creates a new <see cref="Bag{T}"/> containing the elements of the
        /// specified sequence.
        /// </summary>
        /// <remarks>If no random number generator is provided, a default
        /// instance is used. The returned bag contains the same elements as the
        /// input sequence, but their order may be randomized depending on the
        /// generator.</remarks>
        /// <param name="source">The sequence of elements to include in the new
        /// bag.</param>
        /// <param name="rnd">An optional pseudo-random number generator used
        /// to randomize the order of elements in the bag. If null, a default
        /// generator is used.</param>
        /// <returns>A new instance of <see cref="Bag{T}"/> containing the
        /// elements from the specified sequence.</returns>
        public Bag<T> ToBag(Random? rnd = null)
        {
            ArgumentNullException.ThrowIfNull(source);
            return new Bag<T>(source, rnd);
        }

        public IEnumerable<T> Shuffle(Random? rnd = null)
        {
            // Shuffle is not an iterator, so a null source throws here at the call rather than on
            // first enumeration.
            ArgumentNullException.ThrowIfNull(source);
            return source.ToBag(rnd).GetAll();
        }

        public T PickRandom(Random? rnd = null)
        {
            ArgumentNullException.ThrowIfNull(source);
            // Builds a whole bag to take one item, so every call walks the full source.
            return source.ToBag(rnd).Get();
        }

        public IEnumerable<T> PickRandom(int count, Random? rnd = null)
        {
            ArgumentNullException.ThrowIfNull(source);
            // The check runs before the bag is built, so a negative count never enumerates the
            // source.
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be negative.");
            }

            // The result comes from Get(count) and may be deferred; only the bag created for this
            // call backs it.
            return source.ToBag(rnd).Get(count);
        }
    }
}
