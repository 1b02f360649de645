using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using valdetor.ComponentBus;
using valdetor.ComponentBus.Extensions;
using valdetor.Shared.Events;
using valdetor.Shared.Services;
using valdetor.Shared.Services.Sortable;
using valdetor.Studio.Shared.Pages;

namespace valdetor.Tests.SharedBus;

public class SessionBusTests
{
    private static readonly ServiceProvider Services = new ServiceCollection().AddComponentBus().BuildServiceProvider();

    private static DragReorderService DragReorder(IServiceScope session) =>
        new(null, session.ServiceProvider.GetRequiredService<ISessionBus>(), NullLogger<DragReorderService>.Instance);

    [Fact]
    public void AReorderReachesItsOwnSessionOnly()
    {
        using var mine = Services.CreateScope();
        using var other = Services.CreateScope();
        var received = new List<SortableJSEvent>();
        var leaked = new List<SortableJSEvent>();
        mine.ServiceProvider.GetRequiredService<ISessionBus>().Subscribe<SortableJSEvent>(received.Add);
        other.ServiceProvider.GetRequiredService<ISessionBus>().Subscribe<SortableJSEvent>(leaked.Add);

        var move = new SortableJSEvent { ListId = "blocks", OldIndex = 0, NewIndex = 2 };
        DragReorder(mine).OnSortableListUpdated(move);

        Assert.Same(move, Assert.Single(received));
        Assert.Empty(leaked);
    }

    [Fact]
    public void ADropInPlaceIsNotPublished()
    {
        using var session = Services.CreateScope();
        var received = 0;
        session.ServiceProvider.GetRequiredService<ISessionBus>().Subscribe<SortableJSEvent>(_ => received++);

        DragReorder(session).OnSortableListUpdated(new SortableJSEvent { OldIndex = 1, NewIndex = 1 });

        Assert.Equal(0, received);
    }

    [Fact]
    public void OnlySubscribersOfTheEventTypeAreCalledUntilTheyUnsubscribe()
    {
        using var session = Services.CreateScope();
        var bus = session.ServiceProvider.GetRequiredService<ISessionBus>();
        var collapsed = new List<bool>();
        var footer = 0;
        var id = bus.Subscribe<ToggleLeftSidebarEvent>(x => collapsed.Add(x.Collapsed));
        bus.Subscribe<RefreshFooterEvent>(_ => footer++);

        bus.Publish(new ToggleLeftSidebarEvent { Collapsed = true });
        bus.Unsubscribe(id);
        bus.Publish(new ToggleLeftSidebarEvent());

        Assert.Equal(new[] { true }, collapsed);
        Assert.Equal(0, footer);
    }

    [Fact]
    public void AHandlerThatUnsubscribesItselfDoesNotStopTheOthers()
    {
        using var session = Services.CreateScope();
        var bus = session.ServiceProvider.GetRequiredService<ISessionBus>();
        var calls = new List<string>();
        Guid once = default;
        once = bus.Subscribe<RefreshFooterEvent>(_ => { calls.Add("once"); bus.Unsubscribe(once); });
        bus.Subscribe<RefreshFooterEvent>(_ => calls.Add("always"));

        bus.Publish(new RefreshFooterEvent());
        bus.Publish(new RefreshFooterEvent());

        Assert.Equal(new[] { "once", "always", "always" }, calls);
    }

    [Fact]
    public void AFailingHandlerStillLetsTheOthersReceiveAndItsErrorReachesThePublisher()
    {
        using var session = Services.CreateScope();
        var bus = session.ServiceProvider.GetRequiredService<ISessionBus>();
        var received = 0;
        bus.Subscribe<RefreshFooterEvent>(_ => throw new InvalidOperationException("broken panel"));
        bus.Subscribe<RefreshFooterEvent>(_ => received++);

        var error = Assert.Throws<InvalidOperationException>(() => bus.Publish(new RefreshFooterEvent()));

        Assert.Equal("broken panel", error.Message);
        Assert.Equal(1, received);
    }

    [Fact]
    public async Task TheHomePageLeavesNoSubscriptionOnceDisposed()
    {
        await using var browser = new BunitContext();
        var bus = new TrackingBus();
        browser.Services.AddLocalization();
        browser.Services.AddSingleton<ISessionBus>(bus);
        browser.Render<Home>();
        Assert.Single(bus.Live);

        await browser.DisposeComponentsAsync();

        Assert.Empty(bus.Live);
    }

    [Fact]
    public void TheServerBusReachesEverySession()
    {
        using var first = Services.CreateScope();
        using var second = Services.CreateScope();
        var messages = new List<string>();
        first.ServiceProvider.GetRequiredService<IServerBus>().Subscribe<UserMessageEvent>(x => messages.Add("first:" + x.Message));
        second.ServiceProvider.GetRequiredService<IServerBus>().Subscribe<UserMessageEvent>(x => messages.Add("second:" + x.Message));

        Services.GetRequiredService<IServerBus>().Publish(new UserMessageEvent { Message = "restart" });

        Assert.Equal(new[] { "first:restart", "second:restart" }, messages);
    }

    private sealed class TrackingBus : ISessionBus
    {
        public HashSet<Guid> Live { get; } = [];
        public void Publish<T>(T eventData) { }
        public Guid Subscribe<T>(Action<T> handler) { var id = Guid.NewGuid(); Live.Add(id); return id; }
        public void Unsubscribe(Guid subscriptionId) => Live.Remove(subscriptionId);
    }
}
