namespace valdetor.ComponentBus;

/// <summary>
/// The bus of the whole server: an event published on it reaches the subscribers of every session
/// (sign-out, messages to users, dashboard changes).
/// </summary>
public interface IServerBus
{
    /// <inheritdoc cref="ISessionBus.Publish{T}"/>
    void Publish<T>(T eventData);

    /// <inheritdoc cref="ISessionBus.Subscribe{T}"/>
    Guid Subscribe<T>(Action<T> handler);

    /// <inheritdoc cref="ISessionBus.Unsubscribe"/>
    void Unsubscribe(Guid subscriptionId);
}
