/*
 * Bag<T> keeps undrawn items in Items and drawn ones in Gotten, and every member locks on Items so
 * both lists change together under one lock. TryGet moves a randomly chosen item from Items to
 * Gotten, and Reset moves everything from Gotten back. Get, Peek, Get(count) and GetAll all build
 * on TryGet or TryPeek. The channel extensions reset the bag, drain it through TryGet into a
 * channel writer, and reset it again, so the bag ends up holding all of its items once the writer
 * stops.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Galvaza.Shared.Bag;

/// <summary>
/// A collection of items that can be drawn randomly without replacement until empty.
/// </summary>
public class Bag<T>
{
    public Bag(Random? rnd = null)
    {
        // When no Random is given, the bag falls back to the process-wide shared instance.
        Rnd = rnd ?? Random.Shared;
        Items = new List<T>();
        Gotten = new List<T>();
    }
    
    public Bag(IEnumerable<T> data, Random? rnd = null) : this(rnd) => Add(data);

    private Random Rnd { get; }

    /// <summary>
    /// Items also serves as the lock object for both lists.
    /// </summary>
    private List<T> Items { get; }

    /// <summary>
    /// Gotten holds drawn items so that Reset can put them back.
    /// </summary>
    private List<T> Gotten { get; }

    /// <summary>
    /// Like RemainingCount, Count covers only undrawn items, so it drops with each draw.
    /// </summary>
    public int Count { get { lock (Items) return Items.Count; } }

    public int RemainingCount { get { lock (Items) return Items.Count; } }

    public int GottenCount { get { lock (Items) return Gotten.Count; } }

    public int TotalCount { get { lock (Items) return Items.Count + Gotten.Count; } }

    public bool IsEmpty { get { lock (Items) return Items.Count == 0; } }

    public bool IsFullyDrawn { get { lock (Items) return Items.Count == 0; } }

    public bool CanReset { get { lock (Items) return Gotten.Count > 0; } }

    public Bag<T> Add(T item)
    {
        lock (Items)
            Items.Add(item);

        return this;
    }

    public Bag<T> Add(IEnumerable<T> items)
    {
        lock (Items)
            Items.AddRange(items);

        return this;
    }

    public Bag<T> Reset()
    {
        lock (Items)
            ResetInternal();

        return this;
    }

    /// <summary>
    /// The caller must already hold the lock on Items.
    /// </summary>
    private void ResetInternal()
    {
        Items.AddRange(Gotten);
        Gotten.Clear();
    }

    public Bag<T> Clear()
    {
        lock (Items)
        {
            Items.Clear();
            Gotten.Clear();
        }

        return this;
    }

    public T Get()
    {
        if (!TryGet(out var result))
            throw new BagEmptyException("Bag is empty");

        return result;
    }

    /// <summary>
    /// Because this is an iterator, the negative-count check runs only when enumeration starts. It
    /// stops early if the bag runs out, so it may yield fewer than count items.
    /// </summary>
    public IEnumerable<T> Get(int count)
    {
        if (count < 0)
            throw new ArgumentOutOfRangeException(nameof(count), "Count cannot be negative.");

        for (int i = 0; i < count; i++)
        {
            if (!TryGet(out var item))
                yield break;

            yield return item;
        }
    }

    public bool TryGet(out T? result)
    {
        lock (Items)
        {
            if (Items.Count == 0)
            {
                result = default;
                return false;
            }

            // Swapping the chosen item with the last one makes removal O(1) but changes the order.
            // For example, with [a,b,c,d] and index 1, the result is b, slot 1 becomes d, and
            // Items ends as [a,d,c].
            var index = Rnd.Next(Items.Count);
            result = Items[index];

            var lastIndex = Items.Count - 1;
            Items[index] = Items[lastIndex];
            Items.RemoveAt(lastIndex);

            Gotten.Add(result!);
            return true;
        }
    }

    public bool TryPeek(out T result)
    {
        lock (Items)
        {
            if (Items.Count == 0)
            {
                result = default!;
                return false;
            }

            // This advances Rnd, so the next TryGet may pick a different item than the one peeked.
            var index = Rnd.Next(Items.Count);
            result = Items[index];

            return true;
        }
    }

    public T Peek()
    {
        if (!TryPeek(out var result))
            throw new BagEmptyException("Bag is empty");

        return result;
    }

    public IEnumerable<T> GetAll()
    {
        // Drains the bag, so afterwards every item sits in Gotten until Reset is called.
        while (TryGet(out var item))
            yield return item;
    }
}

public static class BagChannelExtensions
{
    public static ChannelReader<T> ToChannelReader<T>(this Bag<T> bag, ChannelOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(bag);

        // A null options value, or one that is neither subtype, gives an unbounded channel with a
        // single writer.
        Channel<T> channel = options switch
        {
            UnboundedChannelOptions unboundedOptions => Channel.CreateUnbounded<T>(unboundedOptions),
            BoundedChannelOptions boundedOptions => Channel.CreateBounded<T>(boundedOptions),
            _ => Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleWriter = true })
        };

        // The writer loop runs in the background and this method returns the reader at once. The
        // task is not given the token, so it starts even when the token is already cancelled, and
        // the loop then completes the channel.
        _ = Task.Run(async () =>
        {
            try
            {
                // Start from a clean state
                bag.Reset();

                // When cancelled, WriteAsync throws OperationCanceledException, which the handler
                // below treats as a normal completion of the channel.
                while (!cancellationToken.IsCancellationRequested && bag.TryGet(out var item))
                    await channel.Writer.WriteAsync(item!, cancellationToken).ConfigureAwait(false);

                bag.Reset();

                channel.Writer.TryComplete();
            }
            catch (OperationCanceledException)
            {
                bag.Reset();

                channel.Writer.TryComplete();
            }
            catch (Exception ex)
            {
                bag.Reset();

                // Completing with the exception lets the reader observe the failure.
                channel.Writer.TryComplete(ex);
            }
        });

        return channel.Reader;
    }

    public static async Task WriteToChannelAsync<T>(this Bag<T> bag, ChannelWriter<T> writer, bool autoComplete = true, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(bag);
        ArgumentNullException.ThrowIfNull(writer);

        try
        {
            // Start from a clean state
            bag.Reset();

            while (!cancellationToken.IsCancellationRequested && bag.TryGet(out var item))
                await writer.WriteAsync(item!, cancellationToken).ConfigureAwait(false);

            bag.Reset();

            // With autoComplete false, the writer stays open so the caller can keep writing or
            // complete it.
            if (autoComplete)
                writer.TryComplete();
        }
        catch (OperationCanceledException)
        {
            bag.Reset();

            if (autoComplete)
                writer.TryComplete();

            // Do not rethrow cancellation exceptions
        }
        catch (Exception ex)
        {
            bag.Reset();

            if (autoComplete)
                writer.TryComplete(ex);

            // Other failures propagate to the caller, unlike cancellation.
            throw;
        }
    }

    public static ChannelReader<T> ToBagChannelReader<T>(this IEnumerable<T> source, Random? rnd = null, ChannelOptions? options = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(source);

        // The channel streams a fresh random draw of source, using rnd for the order.
        var bag = source.ToBag(rnd);
        return bag.ToChannelReader(options, cancellationToken);
    }
}
