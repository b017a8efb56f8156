/*
 * Runs a tour of the random-draw bag as top-level statements, one step after another. A bag of
 * five colours is drawn until empty, then refilled, peeked at, drawn from and cleared. A bag of
 * six numbers is drained into a set and an action, streamed through channels and enumerated
 * asynchronously. A plain array is then shuffled and picked from. The numbers bag is reset after
 * each drain, so every later step still finds items to take.
 */
using System.Threading.Channels;
using Galvaza.Shared.Bag;

// Make a bag
var bag = new Bag<string>(["red", "green"]).Add("blue").Add(["cyan", "pink"]);
// Enumerable.Range(1, 6) yields 1 to 6, so this bag holds six numbers and the colour bag holds 2 +
// 1 + 2 = 5.
var numbers = Enumerable.Range(1, 6).ToBag();
Console.WriteLine($"Made bags of {bag.TotalCount} colours and {numbers.TotalCount} numbers");

// Draw at random without replacement
Console.WriteLine($"Get: {bag.Get()}; Get(2): {string.Join(", ", bag.Get(2))}");
// Get and Get(2) have already drawn three of the five colours; TryGet reports false instead of
// throwing when nothing remains.
if (bag.TryGet(out var colour))
    Console.WriteLine($"TryGet: {colour}");
// GetAll draws whatever is left, so the Get below meets an empty bag and throws BagEmptyException.
Console.WriteLine($"GetAll: {string.Join(", ", bag.GetAll())}");
try { bag.Get(); }
catch (BagEmptyException ex) { Console.WriteLine($"Get on the emptied bag: {ex.Message}"); }

// Refill, peek, read the state and empty it
bag.Reset();
// Reset brings every drawn colour back, and Peek shows an item without drawing it, so the counts
// stay unchanged.
Console.WriteLine($"Reset: {bag.RemainingCount} left, {bag.GottenCount} drawn; Peek: {bag.Peek()}");
Console.WriteLine($"Draw(2): {string.Join(", ", bag.Draw(2))}; now {bag.RemainingCount} left, {bag.GottenCount} drawn");
// Clear removes every item, drawn or not, so TotalCount falls to 0.
bag.Clear();
Console.WriteLine($"Clear: {bag.TotalCount} in all, IsEmpty {bag.IsEmpty}");

// Move drawn items elsewhere
Console.WriteLine($"DrawAll: {string.Join(", ", numbers.DrawAll())}");
// DrawAll above left nothing remaining, so each drain starts with Reset; DrainTo(collection)
// returns the collection it was given.
var drained = numbers.Reset().DrainTo(new HashSet<int>());
Console.WriteLine($"DrainTo(collection): {drained.Count} items");
// DrainTo(action) returns the bag, and the trailing Reset refills it for the channel steps below.
numbers.Reset().DrainTo(n => Console.Write($"{n} ")).Reset();
Console.WriteLine("<- DrainTo(action)");

// Stream the bag through a channel
await foreach (var n in numbers.ToChannelReader().ReadAllAsync())
    Console.Write($"{n} ");
Console.WriteLine("<- ToChannelReader");
var channel = Channel.CreateUnbounded<int>();
// By default the writer is completed after the last item, which lets the ReadAllAsync loop end.
await numbers.WriteToChannelAsync(channel.Writer);
await foreach (var n in channel.Reader.ReadAllAsync())
    Console.Write($"{n} ");
Console.WriteLine("<- WriteToChannelAsync");
// Any sequence can be streamed this way, here the three characters of a string.
await foreach (var letter in "abc".ToBagChannelReader().ReadAllAsync())
    Console.Write($"{letter} ");
Console.WriteLine("<- ToBagChannelReader");

// Enumerate asynchronously
await foreach (var n in numbers.ToAsyncEnumerable())
    Console.Write($"{n} ");
Console.WriteLine("<- ToAsyncEnumerable");

// Shuffle or pick from any sequence
string[] names = ["Ann", "Bo", "Cy", "Di"];
// Shuffle and PickRandom work on a plain array without building a Bag first.
Console.WriteLine($"Shuffle: {string.Join(", ", names.Shuffle())}");
Console.WriteLine($"PickRandom: {names.PickRandom()}; PickRandom(2): {string.Join(", ", names.PickRandom(2))}");
