using System.Runtime.CompilerServices;

namespace Galvaza.Shared.Bag;

/// <summary>
/// Provides extension methods for interacting with collections and the <see
/// cref="Bag{T}"/> structure.
/// </summary>
/// <remarks>The BagCollectionExtensions class offers methods to draw elements from a <see
/// cref="Bag{T}"/> into a new collection or to transfer all remaining elements into an existing collection.
/// These methods are useful for scenarios where elements need to be efficiently moved or copied from a bag to other
/// collections.</remarks>
public static class BagCollectionExtensions
{
    /// <summary>
    /// The receiver is a parameter, so each member checks it for null itself; calling an extension
    /// on a null reference does not throw by its own.
    /// </summary>
    extension<T>(Bag<T> bag)
    {
        public List<T> Draw(int count)
        {
            ArgumentNullException.ThrowIfNull(bag);

            // The collection expression enumerates Get(count) right away, so the items leave the
            // bag before the list is returned.
            return [.. bag.Get(count)];
        }

        public List<T> DrawAll()
        {
            ArgumentNullException.ThrowIfNull(bag);

            return [.. bag.GetAll()];
        }


        public TCollection DrainTo<TCollection>(TCollection destination)
            where TCollection : ICollection<T>
        {
            ArgumentNullException.ThrowIfNull(bag);
            ArgumentNullException.ThrowIfNull(destination);

            // TryGet ends the loop once the bag is empty, so an empty bag leaves the destination
            // unchanged and throws nothing.
            while (bag.TryGet(out var item))
            {
                destination.Add(item);
            }

            return destination;
        }

        // Returns the bag rather than the action, so calls can be chained on the emptied bag.
        public Bag<T> DrainTo(Action<T> action)
        {
            ArgumentNullException.ThrowIfNull(bag);
            ArgumentNullException.ThrowIfNull(action);

            while (bag.TryGet(out var item))
            {
                action(item);
            }

            return bag;
        }

        public async IAsyncEnumerable<T> ToAsyncEnumerable([EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            ArgumentNullException.ThrowIfNull(bag);

            var reader = bag.ToChannelReader(cancellationToken: cancellationToken);

            // The outer wait suspends until items arrive and ends when the channel completes; the
            // inner loop takes everything already buffered before waiting again.
            while (await reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
            {
                while (reader.TryRead(out var item))
                {
                    yield return item;
                }
            }
        }
    }
}
