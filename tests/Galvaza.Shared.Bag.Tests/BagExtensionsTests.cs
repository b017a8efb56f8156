/*
 * Tests the extension methods that move a bag's items out, into channels, collections, actions and
 * async sequences, and those that shuffle or pick from plain sequences. Each test builds its bags
 * from the same five distinct integers and sorts results with Order, so no assertion depends on
 * draw order. After streaming, the tests check RemainingCount and GottenCount to show the bag
 * stays whole, while Draw and DrainTo are shown to consume it. The last test calls each method
 * with a null receiver or argument and expects ArgumentNullException.
 */
using System.Threading.Channels;
using Galvaza.Shared.Bag;
using Xunit;

namespace Galvaza.Shared.Bag.Tests;

public class BagExtensionsTests
{
    private static readonly int[] Items = [1, 2, 3, 4, 5];

    [Fact]
    public async Task Channels_DeliverEveryItemOnce_AndLeaveTheBagWhole()
    {
        var bag = Items.ToBag();

        var reader = bag.ToChannelReader();
        Assert.Equal(Items, (await reader.ReadAllAsync().ToListAsync()).Order());
        // (5, 0) means all five items were streamed, yet every item still counts as remaining and
        // none as drawn.
        Assert.Equal((5, 0), (bag.RemainingCount, bag.GottenCount));

        var channel = Channel.CreateUnbounded<int>();
        await bag.WriteToChannelAsync(channel.Writer);
        // TryWrite failing shows the writer was completed after the last item by default.
        Assert.False(channel.Writer.TryWrite(0));
        Assert.Equal(Items, (await channel.Reader.ReadAllAsync().ToListAsync()).Order());
        Assert.Equal((5, 0), (bag.RemainingCount, bag.GottenCount));

        Assert.Equal(Items, (await Items.ToBagChannelReader().ReadAllAsync().ToListAsync()).Order());

        // A token cancelled before the call still completes the channel, with nothing written.
        var cancelled = bag.ToChannelReader(cancellationToken: new CancellationToken(true));
        // WaitAsync bounds the read to five seconds, so a channel that was never completed fails
        // the test instead of hanging it.
        Assert.Empty(await cancelled.ReadAllAsync().ToListAsync().AsTask().WaitAsync(TimeSpan.FromSeconds(5)));
        Assert.Equal((5, 0), (bag.RemainingCount, bag.GottenCount));
    }

    [Fact]
    public void DrawAndDrain_MoveTheDrawnItems()
    {
        var bag = Items.ToBag();

        var drawn = bag.Draw(2);
        Assert.Equal(2, drawn.Count);
        // Two drawn plus the remaining three, sorted, equal Items, so no item was drawn twice or
        // lost.
        Assert.Equal(Items, drawn.Concat(bag.DrawAll()).Order());

        var list = new List<int>();
        // Assert.Same checks that the very list instance passed in comes back, not a copy.
        Assert.Same(list, bag.Reset().DrainTo(list));
        Assert.Equal(Items, list.Order());

        var seen = new List<int>();
        // The action overload returns the bag itself; once every item has gone through the action
        // the bag must report IsEmpty.
        Assert.Same(bag, bag.Reset().DrainTo(seen.Add));
        Assert.Equal(Items, seen.Order());
        Assert.True(bag.IsEmpty);
    }

    [Fact]
    public async Task ToAsyncEnumerable_YieldsEveryItem()
    {
        var items = await Items.ToBag().ToAsyncEnumerable().ToListAsync();

        Assert.Equal(Items, items.Order());
    }

    [Fact]
    public void ShuffleAndPick_TakeFromTheSequence()
    {
        // Sorting the shuffled output gives back Items, so each element appears exactly once.
        Assert.Equal(Items, Items.Shuffle().Order());
        Assert.Contains(Items.PickRandom(), Items);

        var picked = Items.PickRandom(3).ToList();
        // Three distinct values drawn from five distinct items show PickRandom(count) never
        // repeats an item.
        Assert.Equal(3, picked.Distinct().Count());
        Assert.All(picked, item => Assert.Contains(item, Items));
    }

    [Fact]
    public void PickRandom_RejectsNegativeCountBeforeReading_AndThrowsOnEmpty()
    {
        // The selector throws on any element read, so an ArgumentOutOfRangeException for -1 proves
        // the count is checked before the source is enumerated, and at the call itself.
        var unreadable = Items.Select<int, int>(_ => throw new InvalidOperationException());

        Assert.Throws<ArgumentOutOfRangeException>(() => unreadable.PickRandom(-1));
        // An empty source gives the same BagEmptyException that drawing from an empty Bag gives.
        Assert.Throws<BagEmptyException>(() => Array.Empty<int>().PickRandom());
    }

    [Fact]
    public async Task WriteToChannelAsync_KeepsWriterOpen_AndSwallowsCancellation()
    {
        var bag = Items.ToBag();

        var open = Channel.CreateUnbounded<int>();
        // With autoComplete false the writer stays open after the five items, so a further write
        // still succeeds.
        await bag.WriteToChannelAsync(open.Writer, autoComplete: false);
        Assert.True(open.Writer.TryWrite(6));

        // A channel of one slot makes the second write wait, and the cancellation lands there.
        var full = Channel.CreateBounded<int>(1);
        using var cts = new CancellationTokenSource();
        var writing = bag.WriteToChannelAsync(full.Writer, cancellationToken: cts.Token);
        cts.Cancel();
        // Awaiting completes without an exception, so WriteToChannelAsync absorbs the
        // cancellation, and the counts below show the bag was not consumed.
        await writing;

        Assert.Equal((5, 0), (bag.RemainingCount, bag.GottenCount));
        Assert.False(full.Writer.TryWrite(6));
    }

    [Fact]
    public async Task NullReceiversAndArguments_Throw()
    {
        // Extension methods can be called on a null reference, so each method must do its own null
        // check.
        Bag<int> noBag = null!;
        int[] noItems = null!;
        var bag = Items.ToBag();

        // Draw throws on the call itself, whereas Bag.Get(count) throws only when its result is
        // enumerated.
        Assert.Throws<ArgumentNullException>(() => noBag.Draw(1));
        Assert.Throws<ArgumentNullException>(() => noBag.DrawAll());
        Assert.Throws<ArgumentNullException>(() => noBag.DrainTo(new List<int>()));
        Assert.Throws<ArgumentNullException>(() => noBag.DrainTo(_ => { }));
        Assert.Throws<ArgumentNullException>(() => bag.DrainTo((List<int>)null!));
        Assert.Throws<ArgumentNullException>(() => bag.DrainTo((Action<int>)null!));
        Assert.Throws<ArgumentNullException>(() => noBag.ToChannelReader());
        // ThrowsAsync catches the exception whether it comes from the call or from the returned
        // task.
        await Assert.ThrowsAsync<ArgumentNullException>(() => noBag.WriteToChannelAsync(Channel.CreateUnbounded<int>().Writer));
        await Assert.ThrowsAsync<ArgumentNullException>(() => bag.WriteToChannelAsync(null!));
        Assert.Throws<ArgumentNullException>(() => noItems.ToBagChannelReader());
        Assert.Throws<ArgumentNullException>(() => noItems.ToBag());
        Assert.Throws<ArgumentNullException>(() => noItems.Shuffle());
        Assert.Throws<ArgumentNullException>(() => noItems.PickRandom());
        Assert.Throws<ArgumentNullException>(() => noItems.PickRandom(1));
    }
}
