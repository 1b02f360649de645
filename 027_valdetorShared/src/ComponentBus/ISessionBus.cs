namespace valdetor.ComponentBus;

/// <summary>
/// The bus of one user session: components of that session publish the events of
/// valdetor.Shared.Events on it and subscribe to them; other sessions never see them.
/// </summary>
public interface ISessionBus
{
    /// <summary>
    /// Hands the event to every handler of this bus subscribed to its type (or a base type of it).
    /// </summary>
    void Publish<T>(T eventData);

    /// <summary>
    /// Calls the handler for each event of type T published on this bus, until unsubscribed.
    /// </summary>
    /// <returns>The id to unsubscribe with.</returns>
    Guid Subscribe<T>(Action<T> handler);

    /// <summary>
    /// Removes the subscription with this id; an unknown id is ignored.
    /// </summary>
    void Unsubscribe(Guid subscriptionId);
}
