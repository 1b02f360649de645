using System.Runtime.ExceptionServices;

namespace valdetor.ComponentBus;

/// <summary>
/// Delivers published events to the handlers subscribed on the same instance. One instance is one
/// bus: scoped per session as <see cref="ISessionBus"/>, a single one as <see cref="IServerBus"/>.
/// </summary>
public class ComponentBus : ISessionBus, IServerBus
{
    private readonly object sync = new();
    private readonly List<(Guid Id, Type EventType, Action<object> Handler)> subscriptions = new();

    public void Publish<T>(T eventData)
    {
        if (eventData == null)
            return;

        var eventType = eventData.GetType();
        List<Action<object>> handlers;
        lock (sync)
        {
            // A copy, so handlers can subscribe or unsubscribe while the event is handed out.
            handlers = subscriptions.Where(s => s.EventType.IsAssignableFrom(eventType)).Select(s => s.Handler).ToList();
        }

        List<Exception> errors = null;
        foreach (var handler in handlers)
        {
            try
            {
                handler(eventData);
            }
            catch (Exception ex)
            {
                // One failing subscriber does not keep the event from the others.
                (errors ??= new List<Exception>()).Add(ex);
            }
        }

        if (errors?.Count == 1)
            ExceptionDispatchInfo.Capture(errors[0]).Throw();
        if (errors != null)
            throw new AggregateException(errors);
    }

    public Guid Subscribe<T>(Action<T> handler)
    {
        ArgumentNullException.ThrowIfNull(handler);
        var id = Guid.NewGuid();
        lock (sync)
        {
            subscriptions.Add((id, typeof(T), e => handler((T)e)));
        }
        return id;
    }

    public void Unsubscribe(Guid subscriptionId)
    {
        lock (sync)
        {
            subscriptions.RemoveAll(s => s.Id == subscriptionId);
        }
    }
}
