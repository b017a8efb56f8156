namespace Galvaza.Shared.Bag;

/// <summary>
/// The exception that is thrown when a <see cref="Bag{T}"/> has no items.
/// </summary>
/// <param name="message">The message that describes the error.</param>
public class BagEmptyException(string message) : Exception(message)
{
}
