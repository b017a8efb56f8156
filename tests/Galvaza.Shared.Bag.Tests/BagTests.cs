/*
 * Tests Bag<T> itself: filling, drawing without replacement, peeking, Reset, Clear and the
 * empty-bag errors. Most results are sorted before comparing because the draw order is not fixed.
 * One test injects LastRandom so that exact sequences can be asserted.
 */
using Galvaza.Shared.Bag;
using Xunit;

namespace Galvaza.Shared.Bag.Tests;

public class BagTests
{
    // Always picks the last remaining item, so the order of draws shows the order inside the bag.
    private sealed class LastRandom : Random
    {
        /// <summary>
        /// With four items remaining this returns 3; with three remaining, 2; and so on.
        /// </summary>
        public override int Next(int maxValue) => maxValue - 1;
    }

    [Fact]
    public void MakeBag_HoldsEveryItemAdded()
    {
        // The constructor and both Add overloads all contribute items, and Add returns the bag so
        // calls chain.
        var bag = new Bag<int>([1, 2]).Add(3).Add([4, 5]);

        Assert.Equal([1, 2, 3, 4, 5], bag.GetAll().Order());
        Assert.Equal([6, 7], new[] { 6, 7 }.ToBag().GetAll().Order());
    }

    [Fact]
    public void Draw_GivesEveryItemOnce_ThenEmpty()
    {
        var bag = new Bag<int>([1, 2, 3, 4, 5]);

        var drawn = new List<int> { bag.Get() };
        Assert.True(bag.TryGet(out var item));
        drawn.Add(item);
        drawn.AddRange(bag.Get(2));
        drawn.AddRange(bag.GetAll());

        Assert.Equal([1, 2, 3, 4, 5], drawn.Order());
        // Five items, five draws: Get then throws while TryGet returns false.
        Assert.Throws<BagEmptyException>(() => bag.Get());
        Assert.False(bag.TryGet(out _));
    }

    [Fact]
    public void Peek_LeavesCountsUnchanged()
    {
        var bag = new Bag<int>([1, 2, 3]);

        Assert.InRange(bag.Peek(), 1, 3);
        Assert.True(bag.TryPeek(out var peeked));
        Assert.InRange(peeked, 1, 3);
        Assert.Equal((3, 0), (bag.RemainingCount, bag.GottenCount));
    }

    [Fact]
    public void ResetAndClear_RefillAndEmptyTheBag()
    {
        var bag = new Bag<int>([1, 2, 3, 4], new LastRandom());

        // LastRandom takes the last item each time, so from [1, 2, 3, 4] it draws 4, then 3.
        Assert.Equal([4, 3], bag.Get(2));
        Assert.Equal((2, 2, 4), (bag.RemainingCount, bag.GottenCount, bag.TotalCount));
        Assert.True(bag.CanReset);
        Assert.False(bag.IsFullyDrawn);

        // The undrawn [1, 2] stay first and the drawn 4, 3 go after them; a second Reset adds nothing.
        bag.Reset().Reset();
        // Nothing is drawn right after Reset, so CanReset is false until the next draw.
        Assert.False(bag.CanReset);
        // The order inside is [1, 2, 4, 3]; taking the last each time gives 3, then 4, then 2,
        // then 1.
        Assert.Equal([3, 4, 2, 1], bag.GetAll());
        Assert.True(bag.IsFullyDrawn);

        bag.Clear();
        Assert.Equal(0, bag.TotalCount);
        Assert.True(bag.IsEmpty);
        Assert.False(bag.CanReset);
    }

    [Fact]
    public void GetCount_StopsWhenDry_AndRejectsNegativeOnEnumeration()
    {
        var bag = new Bag<int>([1, 2]);

        // Asking for more items than remain yields only the two left, without throwing.
        Assert.Equal(2, bag.Get(5).Count());

        var negative = bag.Get(-1);
        // Get(count) is deferred, so the negative count is rejected only when ToList enumerates
        // it.
        Assert.Throws<ArgumentOutOfRangeException>(() => negative.ToList());
    }

    [Fact]
    public void EmptyBag_PeekThrows_TryPeekFails()
    {
        var bag = new Bag<int>();

        // A bag built with no items is empty from the start, so Peek throws and TryPeek returns
        // false.
        Assert.Throws<BagEmptyException>(() => bag.Peek());
        Assert.False(bag.TryPeek(out _));
    }
}
